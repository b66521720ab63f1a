/*
 * Keeps a TimerBootShutdown executable running in the current user's session. A per-user named
 * mutex allows one watchdog per user. An endless loop then looks up processes by name and starts
 * the executable from the startup folder when none belongs to this session; otherwise it blocks
 * until that session's instance exits. The static constructor sets the paths and initialises
 * logging, which Main's log calls rely on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cvte.IO;

namespace TimerBootShutdown.Defender
{
    class Program
    {
        private static readonly string TimerBootShutdownName;

        private static readonly string TimerBootShutdownPath;

        private static readonly string MutexFlag;

        private static readonly string LogFolder;

        static Program()
        {
            TimerBootShutdownName = "TimerBootShutdown";
            MutexFlag = "T_i_m_e_r_B_o_o_t_S_h_u_t_d_o_w_n";
            LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                TimerBootShutdownName, "DefenderLog");
            TimerBootShutdownPath = Path.Combine(Application.StartupPath, TimerBootShutdownName + ".exe");
            Log.Init(new LogInitInfo
            {
                LogFolder = LogFolder
            });
        }

        static void Main(string[] args)
        {
            // Appending the user name gives each account its own mutex, so watchdogs of different
            // users don't block each other.
            var flag = MutexFlag + Environment.UserName;
            using (new Mutex(true, flag, out var createdNew))
            {
                // A second watchdog for the same user logs and exits with code 1.
                if (!createdNew)
                {
                    Log.Error("[TimerBootShutdown.Defender]已经有一个守护实例在运行了");
                    Environment.Exit(1);
                }

                Log.Info("[TimerBootShutdown.Defender]守护进程启动");
                while (true)
                {
                    var processes = Process.GetProcessesByName(TimerBootShutdownName);
                    if (!processes.Any())
                    {
                        Log.Info("[TimerBootShutdown.Defender]未找到任何用户下的TimerBootShutdown进程，开始重启TimerBootShutdown");
                        Restart();
                        // The process array is empty here, so skipping the dispose loop leaks
                        // nothing.
                        continue;
                    }

                    var userSessionId = Process.GetCurrentProcess().SessionId;
                    // Instances in other sessions don't count; only one in this session suppresses
                    // a restart.
                    if (processes.All(t => t.SessionId != userSessionId))
                    {
                        Log.Info($"未找到{userSessionId}用户下的TimerBootShutdown");
                        Restart();
                    }
                    else
                    {
                        Log.Info($"找到{userSessionId}用户下的TimerBootShutdown，等待其退出");
                        // Only the first matching instance is waited on; any others are found
                        // again on the next pass.
                        processes.FirstOrDefault(p => p.SessionId == userSessionId)?.WaitForExit();
                        Log.Info("被找到已经存在的TimerBootShutdown退出");
                    }

                    foreach (var process in processes)
                    {
                        process.Dispose();
                    }
                }
            }
        }

        private static void Restart()
        {
            if (!File.Exists(TimerBootShutdownPath))
            {
                Log.Error("[TimerBootShutdown.Defender]找不到TimerBootShutdown的执行文件");
                // The 2-second pause keeps the loop from spinning and flooding the log while the
                // executable is missing.
                Thread.Sleep(2000);
                return;
            }

            using var process = Process.Start(TimerBootShutdownPath);
            // Waiting here means the next check happens only after the started instance ends.
            process?.WaitForExit();
            Log.Info("[TimerBootShutdown.Defender]被守护启动的TimerBootShutdown进程退出");
        }
    }
}
