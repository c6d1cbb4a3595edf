using Utility;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace RalroVan
{
    class Program
    {
        static string monitorKeyListFile = "MonitorKeyList.odydata";
        static string systemSettingFile = "SystemSetting.odydata";

        static string monitorKeyListContent = "";
        static string systemSettingContent = "";

        static FileSystemWatcher fileSystemWatcher;

        static void Main(string[] args)
        {
            try
            {
                // Both the executable name and the argument to pass it are required; with any
                // other count the watchdog exits at once.
                if (args.Length != 2) { return; }
                string processName = args[0];
                string monitorProcessName = args[1];
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                // Lower-casing the whole path before the replace lets "miniMonitorDir\" match in
                // any case, so the watched files resolve to the parent directory of this program's
                // folder.
                string monitorFileDir = dir.ToLower().Replace("minimonitordir\\", "");
                fileSystemWatcher = new FileSystemWatcher(monitorFileDir);
                fileSystemWatcher.Changed += fileSystemWatcher_EventHandle;
                fileSystemWatcher.Created += fileSystemWatcher_EventHandle;
                fileSystemWatcher.Deleted += fileSystemWatcher_EventHandle;
                fileSystemWatcher.Renamed += fileSystemWatcher_Renamed;
                fileSystemWatcher.EnableRaisingEvents = true;

                //循环检查被监控的程序是否在运行
                while (true)
                {
                    // GetProcessesByName takes the name without extension, so "App.exe" is looked
                    // up as "App".
                    Process[] processes = Process.GetProcessesByName(processName.Replace(".exe", ""));
                    if (processes.Length == 0)
                    {
                        //恢复文件
                        if (!String.IsNullOrEmpty(systemSettingContent.Trim()))
                        {
                            File.WriteAllText(monitorFileDir + systemSettingFile, systemSettingContent);
                        }
                        if (!String.IsNullOrEmpty(monitorKeyListContent.Trim()))
                        {
                            File.WriteAllText(monitorFileDir + monitorKeyListFile, monitorKeyListContent);
                        }
                        ProcessHelper.Execute(monitorFileDir + processName, monitorProcessName, 1, false, false, false, false);
                    }
                    else if (processes.Length > 1)
                    {
                        // Index 0 is kept and every later copy is killed, leaving exactly one;
                        // which copy survives depends only on the order the array comes back in.
                        for (int i = 1; i < processes.Length; i++)
                        {
                            processes[i].Kill();
                        }
                    }
                    else
                    {
                        //备份文件
                        if (File.Exists(monitorFileDir + monitorKeyListFile))
                        {
                            // Backups are refreshed only while exactly one copy runs, so a restore
                            // writes the last content seen in that state, trimmed.
                            monitorKeyListContent = File.ReadAllText(monitorFileDir + monitorKeyListFile).Trim();
                        }
                        if (File.Exists(monitorFileDir + systemSettingFile))
                        {
                            systemSettingContent = File.ReadAllText(monitorFileDir + systemSettingFile).Trim();
                        }
                    }
                    // Checks run every five seconds; any exception escapes the loop to the catch
                    // below and ends the watchdog for good.
                    System.Threading.Thread.Sleep(5000);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, ex);
            }
        }

        private static void fileSystemWatcher_EventHandle(object sender, FileSystemEventArgs e)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Unlike Main, this replace is case-sensitive, so it matches only the exact spelling
            // "miniMonitorDir\".
            string monitorFileDir = dir.Replace("miniMonitorDir\\", "");
            //修改
            if (e.ChangeType == WatcherChangeTypes.Changed || e.ChangeType == WatcherChangeTypes.Created)
            {
                if (e.Name == monitorKeyListFile)
                {
                    monitorKeyListContent = File.ReadAllText(monitorFileDir + monitorKeyListFile);
                }
                else if (e.Name == systemSettingFile)
                {
                    systemSettingContent = File.ReadAllText(monitorFileDir + systemSettingFile);
                }
            }//删除的时候，再重新备份到文件
            else if (e.ChangeType == WatcherChangeTypes.Deleted)
            {
                // A deleted file is recreated at once from the last copy held in memory.
                if (e.Name == monitorKeyListFile)
                {
                    File.WriteAllText(monitorFileDir + monitorKeyListFile, monitorKeyListContent);
                }
                else if (e.Name == systemSettingFile)
                {
                    File.WriteAllText(monitorFileDir + systemSettingFile, systemSettingContent);
                }
            }
        }

        private static void fileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            //什么也不做
        }
    }
}
