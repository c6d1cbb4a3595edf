using System.Diagnostics;

namespace Utility
{
    static class ProcessHelper
    {
        // Starts fileName with arguments; windowStyle is a ProcessWindowStyle value (1 is Hidden).
        // A start that fails throws, as Process.Start does.
        public static void Execute(string fileName, string arguments, int windowStyle, bool useShellExecute, bool createNoWindow, bool redirectStandardOutput, bool waitForExit)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.WindowStyle = (ProcessWindowStyle)windowStyle;
            startInfo.UseShellExecute = useShellExecute;
            startInfo.CreateNoWindow = createNoWindow;
            startInfo.RedirectStandardOutput = redirectStandardOutput;
            Process process = Process.Start(startInfo);
            if (waitForExit)
            {
                process.WaitForExit();
            }
        }
    }
}
