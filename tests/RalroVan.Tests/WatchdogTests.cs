using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace RalroVan.Tests
{
    // Each test runs the built watchdog from a fresh lower-case folder, on a script of its own
    // unique name that records the argument it got and keeps running.
    public class WatchdogTests : IDisposable
    {
        string dir = Path.GetTempPath() + "rv" + Guid.NewGuid().ToString("n") + "/";
        string program = "rv" + Guid.NewGuid().ToString("n").Substring(0, 10);
        Process watchdog;

        public WatchdogTests()
        {
            Directory.CreateDirectory(dir);
            foreach (string file in new[] { "RalroVan.dll", "RalroVan.runtimeconfig.json" })
            {
                File.Copy(AppContext.BaseDirectory + file, dir + file);
            }
            File.WriteAllText(dir + program, "#!/bin/sh\necho \"$1\" >> \"$0.arg\"\nwhile :; do sleep 1; done\n");
            File.SetUnixFileMode(dir + program, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }

        public void Dispose()
        {
            watchdog.Kill();
            foreach (Process copy in Copies())
            {
                copy.Kill();
            }
            Directory.Delete(dir, true);
        }

        void Start(params string[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet");
            startInfo.ArgumentList.Add(dir + "RalroVan.dll");
            foreach (string arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            watchdog = Process.Start(startInfo);
        }

        Process[] Copies()
        {
            return Process.GetProcessesByName(program);
        }

        string[] Starts()
        {
            return File.Exists(dir + program + ".arg") ? File.ReadAllLines(dir + program + ".arg") : new string[0];
        }

        static bool Until(Func<bool> condition, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        [Fact]
        public void StartsTheProgramWithItsArgumentWhenNoneRuns()
        {
            Start(program, "hello");
            Assert.True(Until(() => Starts().Length == 1));
            Assert.Equal("hello", Starts()[0]);
        }

        [Fact]
        public void KillsEveryCopyButOne()
        {
            Start(program, "first");
            Assert.True(Until(() => Copies().Length == 1));
            Process.Start(dir + program, "second");
            Assert.True(Until(() => Starts().Length == 2 && Copies().Length == 1));
        }

        [Fact]
        public void RestoresBothDataFilesTrimmedWhenItRestartsTheProgram()
        {
            File.WriteAllText(dir + "MonitorKeyList.odydata", "  keys \n");
            File.WriteAllText(dir + "SystemSetting.odydata", "\n setting  ");
            Start(program, "a");
            Assert.True(Until(() => Copies().Length == 1));
            // The next check, five seconds on, backs the files up while the one copy runs.
            Thread.Sleep(6000);
            Copies()[0].Kill();
            Assert.True(Until(() => Starts().Length == 2));
            Assert.Equal("keys", File.ReadAllText(dir + "MonitorKeyList.odydata"));
            Assert.Equal("setting", File.ReadAllText(dir + "SystemSetting.odydata"));
        }

        [Fact]
        public void RecreatesADeletedDataFileAtOnceFromMemory()
        {
            Start(program, "a");
            Assert.True(Until(() => Copies().Length == 1));
            File.WriteAllText(dir + "SystemSetting.odydata", "setting");
            Thread.Sleep(500);
            File.Delete(dir + "SystemSetting.odydata");
            Assert.True(Until(() => File.Exists(dir + "SystemSetting.odydata") && File.ReadAllText(dir + "SystemSetting.odydata") == "setting", 2));
        }

        [Fact]
        public void ExitsAtOnceWithOneArgument()
        {
            Start(program);
            Assert.True(watchdog.WaitForExit(10000));
            Assert.Empty(Copies());
            Assert.Empty(Starts());
        }

        [Fact]
        public void LogsTheExceptionAndEndsWhenTheProgramHasNoFile()
        {
            File.Delete(dir + program);
            Start(program, "a");
            Assert.True(watchdog.WaitForExit(10000));
            Assert.Contains("Win32Exception", File.ReadAllText(dir + "RalroVan.log"));
        }
    }
}
