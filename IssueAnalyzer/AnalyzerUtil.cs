/*
 * Gathers diagnostic facts about scheduled power-on and prints them to the console: boot schedule
 * values from a registry key, the RTC enable flag and stored time, the standby power supply state
 * fetched by an MDA request, and BIOS identification from the registry. The four static methods
 * share no state. RtcRelated and PowerRelated catch their own exceptions and print them. The two
 * registry methods have no handler, so their exceptions reach the caller.
 */
using System;
using System.Threading.Tasks;
using SOLLEVO.MDA.Communication.MdaClient;
using SOLLEVO.MDA.Communication.MdaMessage;
using SOLLEVO.MDA.Communication.Utils;
using SOLLEVO.RTC;

namespace IssueAnalyzer
{
    class AnalyzerUtil
    {
        private const string BootRegPath = @"SOFTWARE\WOW6432Node\SOLLEVO\Settings\TimingPower\Boot";
        private const string BiosRegPath = @"HARDWARE\DESCRIPTION\System\BIOS";

        /// <summary>
        /// 注册表相关
        /// </summary>
        public static void RegRelated()
        {
            // The key is opened read-only, and null means it does not exist.
            using var bootKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(BootRegPath);
            if (bootKey == null)
            {
                Console.WriteLine("该工具打开注册表失败");
                return;
            }

            var valueNames = bootKey.GetValueNames();
            // Each value under the key is one schedule entry, so an empty key means nothing is
            // scheduled.
            if (valueNames.Length < 1)
            {
                Console.WriteLine("当前没有设置定时开机");
                return;
            }
            
            Console.WriteLine("注册表中的定时开机项: 示例 1;1,2;22:00 表示开关状态为开，星期一、二 22:00 定时开机");
            foreach (var valueName in valueNames)
            {
                Console.WriteLine("  " + bootKey.GetValue(valueName).ToString());
            }
        }

        public static void RtcRelated()
        {
            try
            {
                // When the RTC is disabled, the stored time is never read.
                if (!RTCOperator.IsEnable())
                {
                    Console.WriteLine("RTC isEnable 值为 false, (为 true 定时开机才正常)");
                    return;
                }

                var rtcTime = RTCOperator.GetRTC();
                // GetRTC returns a three-item tuple, printed in order with colons between the
                // items.
                Console.WriteLine($"写入 RTC 的开机时间 {rtcTime.Item1} : {rtcTime.Item2} : {rtcTime.Item3}");
            }
            catch (Exception e)
            {
                Console.WriteLine("获取 Rtc 相关信息出现异常, " + e.Message);
            }
        }

        public static async Task PowerRelated()
        {
            try
            {
                // The request carries no arguments and awaits a bool reply.
                bool standbyPowerState = await MdaRequestExtension.Request<bool>(
                    new MdaRequest("PowerManagerMdaService", "GetStandbyPowerSupplyState", null));
                Console.WriteLine($"供电状态 ：{standbyPowerState}   注意: true 定时开机才正常");
            }
            catch (Exception e)
            {
                Console.WriteLine($"获取电源状态发生异常：{e}");
            }
        }

        public static void BiosRelated()
        {
            using var biosKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(BiosRegPath);
            if (biosKey == null)
            {
                Console.WriteLine("该工具打开注册表失败");
                return;
            }

            // A missing value falls back to an empty string, so the line still prints.
            object biosVendor = biosKey.GetValue("BIOSVendor", string.Empty);
            object biosVersion = biosKey.GetValue("BIOSVersion", string.Empty);
            object biosReleaseDate = biosKey.GetValue("BIOSReleaseDate", string.Empty);

            Console.WriteLine($"Bios 版本: {biosVendor} {biosVersion}, {biosReleaseDate}");
        }
    }
}
