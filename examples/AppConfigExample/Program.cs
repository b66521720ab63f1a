/*
 * Sets up AppConfig with a module name, a custom config file under the executable's
 * Resources/Config folder and a per-user local config under ApplicationData, both defaulting to
 * the TimerBootShutdown section. It then optionally writes one local setting and prints the
 * setting and resource values for the key given as the first argument.
 */
using System;
using System.IO;
using Win.AppConfig;

namespace AppConfigExample
{
    /// <summary>
    /// Win.AppConfig 示例，配置与 TimerBootShutdown 相同：mono bin/AppConfigExample.exe 键 [写入本地配置的值]
    /// </summary>
    internal class Program
    {
        private const string Section = "TimerBootShutdown";

        private static void Main(string[] args)
        {
            AppConfig.Init(new ConfigInfo
            {
                ModuleName = "com.cvte.sollevo.timerbootshutdown",
                CustomConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Config", "custom.config"),
                DefaultCustomConfigSection = Section,
                LocalConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TimerBootShutdown", "Config", "app.config"),
                DefaultLocalConfigSection = Section
            });

            // A value is written only when both a key and a value are passed; with just a key the
            // program only reads.
            if (args.Length > 1)
            {
                AppConfig.SetSettingValue(AppConfig.ConfigGuid.LocalConfigGuid, args[0], args[1]);
            }

            Console.WriteLine($"设置 {args[0]} = {AppConfig.GetSettingValue(args[0], "(无)")}");
            Console.WriteLine($"资源 {args[0]} = {AppConfig.GetResourceValue(args[0])}");
        }
    }
}
