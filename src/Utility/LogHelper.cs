using System;
using System.IO;

namespace Utility
{
    static class LogHelper
    {
        static string logFile = "RalroVan.log";

        // Appends the time, the type's full name and the exception with its stack to the log
        // file in the program's own folder.
        public static void WriteLog(Type type, Exception ex)
        {
            string entry = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + type.FullName + Environment.NewLine + ex + Environment.NewLine;
            File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + logFile, entry);
        }
    }
}
