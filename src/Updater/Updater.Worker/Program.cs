/*
 * Replaces a program file in the startup folder with a new copy, extracts an update archive over
 * that folder, and relaunches the program elevated. Main needs exactly three arguments: the
 * archive path, the path of the new executable, and the program's file name relative to the
 * startup folder. The steps run in a fixed order with pauses: delete the old file, move the new
 * one into place, unzip, then start the program. Delete and move swallow every exception, so a
 * failed step leaves the old file or no file and the run goes on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace SYMETRO.Updater.Worker
{
    internal class Program
    {
        /// <summary>
        /// Set once from the arguments in Main and read only there.
        /// </summary>
        private static string _updateTempPath;
        private static string _exeTempPath;
        private static string _fileName;

        private static void Main(string[] args)
        {
            // Any other argument count ends the process without touching files.
            if (args.Length != 3)
            {
                return;
            }

            _updateTempPath = args[0];
            _exeTempPath = args[1];
            _fileName = args[2];

            var currentDir = Application.StartupPath;

            // With "App.exe" and startup folder C:\App, this gives C:\App\App.exe.
            var filePath = Path.Combine(currentDir, _fileName);

            // 等两秒钟，保证原始文件从内存中释放
            Thread.Sleep(2000);
            TryDelete(filePath);
            Thread.Sleep(3000);

            // 用新的程序文件替换原始文件
            TryMove(_exeTempPath, filePath);

            // Unzip exceptions aren't caught, so a bad archive ends Main before the relaunch.
            UnzipPack(_updateTempPath, currentDir);

            // 等待一秒后启动
            Thread.Sleep(1000);

            var startInfo = new ProcessStartInfo
            {
                FileName = filePath,
                Verb = "runas",
                UseShellExecute = true
            };

            Process.Start(startInfo);
        }

        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    // File.Delete throws on read-only files, so attributes are cleared first.
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
            }
            catch (Exception)
            {
            }
        }

        private static void TryMove(string source, string target)
        {
            try
            {
                if (File.Exists(target))
                {
                    File.SetAttributes(target, FileAttributes.Normal);
                    File.Delete(target);
                }
                // File.Move throws when the target exists, so the target is deleted just before.
                File.Move(source, target);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 解压Zip文件包
        /// </summary>
        /// <param name="unpackFile">Zip文件</param>
        /// <param name="targetDirectory">解压文件存放路径</param>
        private static void UnzipPack(string unpackFile, string targetDirectory)
        {
            var zipHelper = new Zip();
            zipHelper.Unzip(unpackFile, targetDirectory, true);
        }
    }
}
