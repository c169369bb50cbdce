/*
 * Runs the updater worker as a separate mono process against a throwaway folder and checks that
 * folder's files afterward. The constructor builds the folder under a random temp path: an app
 * directory holding the worker, its zip library and old files, plus a shell script used as the new
 * executable and an update archive. Dispose deletes it all. The tests need a Unix host with mono,
 * sh and chmod.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ionic.Zip;
using Xunit;

namespace SYMETRO.Updater.Worker.Tests
{
    public class WorkerTests : IDisposable
    {
        /// <summary>
        /// A random name for each test instance keeps repeated or parallel runs from sharing files.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _appDir;
        private readonly string _newExe;
        private readonly string _zipPath;
        private readonly string _mark;
        private readonly string _script;

        public WorkerTests()
        {
            // 应用程序目录：工作程序、旧的 App.exe 和一个将被替换的旧文件
            _appDir = Path.Combine(_root, "app");
            Directory.CreateDirectory(_appDir);
            var output = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var name in new[] { "Updater.Worker.exe", "DotNetZip.dll" })
            {
                File.Copy(Path.Combine(output, name), Path.Combine(_appDir, name));
            }
            File.WriteAllText(Path.Combine(_appDir, "App.exe"), "old exe");
            File.WriteAllText(Path.Combine(_appDir, "data.txt"), "old data");

            // 新程序：启动时留下标记
            _mark = Path.Combine(_root, "started");
            _newExe = Path.Combine(_root, "new.exe");
            // The script writes the mark file, so the file's appearance shows that the worker
            // actually launched the new program.
            _script = "#!/bin/sh\necho started > \"" + _mark + "\"\n";
            File.WriteAllText(_newExe, _script);
            // Without the execute bit the script could not be started.
            Process.Start("chmod", "+x \"" + _newExe + "\"").WaitForExit();

            // 更新包：替换 data.txt，并带一个子目录中的文件
            _zipPath = Path.Combine(_root, "update.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("data.txt", "new data");
                zip.AddEntry("sub/more.txt", "more");
                zip.Save(_zipPath);
            }
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private void RunWorker(params string[] args)
        {
            var worker = Path.Combine(_appDir, "Updater.Worker.exe");
            // Each argument is wrapped in quotes so that paths with spaces stay single arguments;
            // for example, args a and b give "a" "b".
            using (var process = Process.Start("mono", "\"" + worker + "\" \"" + string.Join("\" \"", args) + "\""))
            {
                // The test fails if the worker runs longer than 60 seconds.
                Assert.True(process.WaitForExit(60000));
            }
        }

        [Fact]
        public void UpdateReplacesExeUnpacksZipAndStartsExe()
        {
            RunWorker(_zipPath, _newExe, "App.exe");

            // App.exe must now hold the script text and new.exe must be gone, meaning the new file
            // was moved over the old one.
            Assert.Equal(_script, File.ReadAllText(Path.Combine(_appDir, "App.exe")));
            Assert.False(File.Exists(_newExe));
            Assert.Equal("new data", File.ReadAllText(Path.Combine(_appDir, "data.txt")));
            Assert.Equal("more", File.ReadAllText(Path.Combine(_appDir, "sub", "more.txt")));
            // The launched program runs on its own, so wait up to 50 × 100 ms = 5 s for its mark.
            for (var i = 0; i < 50 && !File.Exists(_mark); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(_mark));
        }

        [Fact]
        public void WrongArgumentCountLeavesFolderAsItWas()
        {
            // Four arguments instead of three; the worker must leave every file unchanged.
            RunWorker(_zipPath, _newExe, "App.exe", "extra");

            Assert.Equal("old exe", File.ReadAllText(Path.Combine(_appDir, "App.exe")));
            Assert.Equal("old data", File.ReadAllText(Path.Combine(_appDir, "data.txt")));
        }
    }
}
