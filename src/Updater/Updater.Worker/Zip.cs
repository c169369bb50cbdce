/*
 * Extracts every entry of a zip archive into a folder with DotNetZip, and the caller chooses
 * whether existing files are overwritten.
 */
using Ionic.Zip;

namespace SYMETRO.Updater.Worker
{
    internal class Zip
    {
        /// <summary>
        /// 解压.zip文件
        /// </summary>
        /// <param name="zipFile">要解压的.zip文件</param>
        /// <param name="targetDirectory">解压后存放的目录（文件夹可以是不存在的）</param>
        /// <param name="overwrite">解压出的文件是否替换已存在的同名文件</param>
        public void Unzip(string zipFile, string targetDirectory, bool overwrite)
        {
            // The using block disposes the archive, which releases its file once extraction ends.
            using (var zip = ZipFile.Read(zipFile))
            {
                foreach (var entry in zip)
                {
                    if (overwrite)
                    {
                        entry.Extract(targetDirectory, ExtractExistingFileAction.OverwriteSilently);
                    }
                    else
                    {
                        // With no action given, the archive's own setting applies, and by default
                        // that throws when a file already exists.
                        entry.Extract(targetDirectory);
                    }
                }
            }
        }
    }
}
