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
            using var bReg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(BootRegPath);
            if (bReg == null)
            {
                Console.WriteLine("该工具打开注册表失败");
                return;
            }

            var valueNames = bReg.GetValueNames();
            if (valueNames.Length < 1)
            {
                Console.WriteLine("当前没有设置定时开机");
                return;
            }
            
            Console.WriteLine("注册表中的定时开机项: 示例 1;1,2;22:00 表示开关状态为开，星期一、二 22:00 定时开机");
            foreach (var vn in valueNames)
            {
                var tmpValue = bReg.GetValue(vn).ToString();
                Console.WriteLine("  " + tmpValue);
            }
        }

        public static void RtcRelated()
        {
            try
            {
                if (!RTCOperator.IsEnable())
                {
                    Console.WriteLine("RTC isEnable 值为 false, (为 true 定时开机才正常)");
                    return;
                }

                var tp = RTCOperator.GetRTC();
                Console.WriteLine($"写入 RTC 的开机时间 {tp.Item1} : {tp.Item2} : {tp.Item3}");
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
                bool r = await MdaRequestExtension.Request<bool>(
                    new MdaRequest("PowerManagerMdaService", "GetStandbyPowerSupplyState", null));
                Console.WriteLine($"供电状态 ：{r}   注意: true 定时开机才正常");
            }
            catch (Exception e)
            {
                Console.WriteLine($"获取电源状态发生异常：{e}");
            }
        }

        public static void BiosRelated()
        {
            using var br = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(BiosRegPath);
            if (br == null)
            {
                Console.WriteLine("该工具打开注册表失败");
                return;
            }

            object bv = br.GetValue("BIOSVendor", string.Empty);
            object bsv = br.GetValue("BIOSVersion", string.Empty);
            object bt = br.GetValue("BIOSReleaseDate", string.Empty);

            Console.WriteLine($"Bios 版本: {bv} {bsv}, {bt}");
        }
    }
}
