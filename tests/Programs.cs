/*
 * Helpers that run programs from the test output folder under Mono, copy that folder elsewhere
 * with files left out, run code in a fresh AppDomain, find free ports and rewrite the timed-power
 * registry keys. Start underlies both Run, which feeds input and collects all output, and
 * StartServer, which waits for the first line and then drains the rest.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Win32;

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

        /// <summary>
        /// 把 bin/ 复制到给出的文件夹，略去给出的文件，像另一处的安装那样
        /// </summary>
        public static string CopyBin(string folder, params string[] except)
        {
            foreach (var file in Directory.GetFiles(Bin, "*", SearchOption.AllDirectories))
            {
                // The path relative to Bin is kept, with any leading slash trimmed, so
                // Bin/sub/a.dll lands in folder/sub/a.dll. Exclusions match on file name alone, in
                // any subfolder.
                var target = Path.Combine(folder, file.Substring(Bin.Length).TrimStart('/'));
                if (Array.IndexOf(except, Path.GetFileName(file)) < 0)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
            }

            return folder;
        }

        /// <summary>
        /// 在新的 AppDomain 里运行，静态状态与本机库都从头加载；返回那里 SetData("result") 的值
        /// </summary>
        public static object InDomain(string baseDirectory, CrossAppDomainDelegate action)
        {
            var domain = AppDomain.CreateDomain("isolated", null, new AppDomainSetup { ApplicationBase = baseDirectory });
            try
            {
                domain.DoCallBack(action);
                return domain.GetData("result");
            }
            finally
            {
                // Unloading runs in finally, so the domain and everything it loaded are released
                // even if the action throws.
                AppDomain.Unload(domain);
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read back and released for the
            // caller.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static Process Start(string exe, string arguments)
        {
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(Bin, exe)}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true
            };
            var process = Process.Start(info);
            // Standard error is read asynchronously with no handler attached, so the child cannot
            // block on a full error pipe.
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// 启动替身服务，等它报出正在监听，之后的输出读掉丢弃
        /// </summary>
        public static Process StartServer(string exe, string arguments)
        {
            var server = Start(exe, arguments);
            // Blocks until the server prints its first line, which it does once it is listening.
            server.StandardOutput.ReadLine();
            // Keeps reading standard output in the background so the server never blocks while
            // writing to it.
            Task.Run(() => server.StandardOutput.ReadToEnd());
            return server;
        }

        /// <summary>
        /// 把定时开关机的注册表键换成给出的值，格式如 1;0,1,2;12:31
        /// </summary>
        public static void SetTimes(string regPath, params string[] values)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(regPath))
            {
                // All existing values are deleted first, so the key holds exactly Time0 to
                // TimeN-1; no arguments leave it empty.
                foreach (var name in key.GetValueNames())
                {
                    key.DeleteValue(name);
                }

                for (var i = 0; i < values.Length; i++)
                {
                    key.SetValue("Time" + i, values[i]);
                }
            }
        }

        public static string WeekTime(DateTime time)
        {
            // The enabled flag 1, then the DayOfWeek number with Sunday as 0, then the hour
            // without a leading zero and the minute with one. For example, Monday 7:05 gives
            // "1;1;7:05".
            return $"1;{(int)time.DayOfWeek};{time:H:mm}";
        }

        public static string Run(string exe, string arguments = "", string input = "")
        {
            using (var process = Start(exe, arguments))
            {
                process.StandardInput.Write(input);
                // Closing standard input signals end of input. Output is read to its end before
                // waiting for exit so that a full pipe cannot stall the child.
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
