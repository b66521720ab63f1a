using System;
using System.Diagnostics;
using System.IO;

namespace TimerBootShutdown.Tests
{
    /// <summary>
    /// 像用户一样运行 bin/ 下的程序
    /// </summary>
    internal static class Programs
    {
        public static string Bin => AppDomain.CurrentDomain.BaseDirectory;

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "tbs-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static Process Start(string exe, string arguments)
        {
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(Bin, exe)}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };
            return Process.Start(info);
        }

        public static string Run(string exe, string arguments = "", string input = "")
        {
            using (var process = Start(exe, arguments))
            {
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
