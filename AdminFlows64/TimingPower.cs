/*
 * Prepares the machine for the next scheduled boot using the boot timers from
 * Dss.Business.TimerSwitch. SetBootTime runs two jobs in parallel and blocks until both end. One
 * tells MDA to switch the standby power supply on when at least one boot timer exists and off
 * otherwise, retrying up to 15 times. The other picks the nearest boot time within the next day
 * and writes it to the RTC, or disables the RTC when there is none, then reads it back to verify.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cvte.IO;
using Dss.Business.TimerSwitch;
using SOLLEVO.RTC;

namespace AdminFlows64
{
    public class TimingPower
    {
        private static readonly string WinIoSysPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WinIo64.sys");
        private static readonly string WinIoDllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WinIo64.dll");

        /// <summary>
        /// RetryTime bounds the RTC attempts; RetryCount bounds the MDA power attempts.
        /// </summary>
        private const int RetryTime = 3;
        private const int RetryCount = 15;

        public static void SetBootTime()
        {
            Task.WhenAll(SetPowerStateAsync(), SetRtcAsync()).Wait();
            Log.Info("设置电源状态和 RTC 执行完毕");
        }

        private static async Task SetPowerStateAsync()
        {
            await Task.Run(SetPowerState);
        }

        /// <summary>
        /// 设置 RTC 定时开机
        /// </summary>
        private static async Task SetRtcAsync()
        {
            await Task.Run(() =>
            {
                int retryTime = 0;
                // At most 3 calls: after the third failure retryTime is 3 and the loop ends, so
                // the log shows retry 3 although no fourth attempt is made.
                while (retryTime < RetryTime && !IsRtcOperateSucceed())
                {
                    retryTime++;
                    Log.Info($"第 {retryTime} 次重试 RTC 操作");
                }
            });
        }
        private static bool IsRtcOperateSucceed()
        {
            try
            {
                TimerModel timerModel = GetLastTimeIn24();
                if (timerModel == null)
                {
                    Log.Info("24小时内没有合适的开机时间.将关闭定时开机.");
                    RTCOperator.DisableRTC();
                    // Having no boot time in the next day still counts as success, because
                    // disabling the RTC is the intended outcome.
                    return true;
                }

                RTCOperator.EnableRTC();
                RTCOperator.SetRTC(timerModel.Hour, timerModel.Minute, timerModel.Second);
                Log.Info($"SetRTC 写的开机时间 {timerModel.Hour} : {timerModel.Minute} : {timerModel.Second}");

                // Waits a second before reading back, then success needs the RTC enabled and the
                // hour, minute and second read equal to those written; otherwise false lets the
                // caller retry.
                Thread.Sleep(1000);

                Tuple<int, int, int> rtc = RTCOperator.GetRTC();
                Log.Info($"GetRTC 读的开机时间 {rtc.Item1} : {rtc.Item2} : {rtc.Item3}");

                if (RTCOperator.IsEnable() && rtc.Item1 == timerModel.Hour && rtc.Item2 == timerModel.Minute && rtc.Item3 == timerModel.Second)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                // Exceptions from RTC access are logged together with any missing WinIo files in
                // the program's base directory.
                RtcRelatedFileIsExistRecord();
                Log.Info(e);
            }
            return false;
        }

        /// <summary>
        /// Rtc相关的文件确认是否存在并记录日志
        /// </summary>
        private static void RtcRelatedFileIsExistRecord()
        {
            if (!File.Exists(WinIoDllPath))
            {
                Log.Info($"不存在该文件 {WinIoDllPath}");
            }

            if (!File.Exists(WinIoSysPath))
            {
                Log.Info($"不存在该文件 {WinIoSysPath}");
            }
        }

        /// <summary>
        /// 获取24小时内将要开机的时间
        /// </summary>
        private static TimerModel GetLastTimeIn24()
        {
            List<TimerModel> timerModelList = Dss.Business.TimerSwitch.TimingPower.GetAllBootTimer();
            // Clears cached time zone data so DateTime.Now reflects the current system time zone
            // setting.
            TimeZoneInfo.ClearCachedData();
            TimerModel currentTime = new TimerModel(DateTime.Now);
            // Keeps timers strictly after now and at most TimerModel.SecondOnOneDay ahead; a timer
            // equal to now is dropped.
            List<TimerModel> timerListIn24 = timerModelList.Where(p => (p - currentTime) <= TimerModel.SecondOnOneDay && (p - currentTime) > 0).ToList();

            if (!timerListIn24.Any())
            {
                return null;
            }

            TimerModel closestTime = timerListIn24[0];
            foreach (var item in timerListIn24)
            {
                // Strict less-than keeps the first of several timers at the same distance.
                if ((item - currentTime) < (closestTime - currentTime))
                {
                    closestTime = item;
                }
            }
            return closestTime;
        }

        /// <summary>
        /// 设置电源状态
        /// </summary>
        private static void SetPowerState()
        {
            List<TimerModel> timerModelList = Dss.Business.TimerSwitch.TimingPower.GetAllBootTimer();
            int retryTime = 0;
            while (retryTime < RetryCount)
            {
                // True when at least one boot timer exists; a null list counts as none.
                if (MdaClient.SetStandbyPowerSupplyState(timerModelList != null && timerModelList.Count >= 1))
                {
                    break;
                }
                retryTime++;
                // Also sleeps after the last failure, so 15 failures take about 75 seconds of
                // waiting.
                Thread.Sleep(5000);
            }

            if (retryTime >= RetryCount)
            {
                Log.Error("设置电源超过次数，请检查MDA！");
            }
        }
    }
}
