/*
 * Entry point that, when its first argument is AutoBoot, connects to MDA and then sets the standby
 * power state and the RTC boot time, writing True or False to the console as the result.
 */
using System;
using System.IO;
using Cvte.IO;

namespace AdminFlows64
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            InitLog();
            foreach (var arg in args)
            {
                Log.Info("进程传递参数:" + arg);
            }

            try
            {
                // With no arguments args[0] throws IndexOutOfRangeException, which the catch below
                // turns into False like any other unsupported argument.
                if (args[0] == "AutoBoot")
                {
                    MdaClient.Start();
                    TimingPower.SetBootTime();
                }
                else
                {
                    throw new ArgumentOutOfRangeException($"{args}");
                }
            }
            catch (Exception e)
            {
                Log.Error($"[Exception]:{e}");
                Console.WriteLine(false);
                return;
            }

            Console.WriteLine(true);
        }

        private static void InitLog()
        {
            string commonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Logs go under the machine-wide application data folder, in
            // TimerBootShutdown\AdminFlows64.
            string timingPowerLogFolder = Path.Combine(commonApplicationData, "TimerBootShutdown", "AdminFlows64");
            Log.Init(new LogInitInfo { LogFolder = timingPowerLogFolder });
        }
    }
}
