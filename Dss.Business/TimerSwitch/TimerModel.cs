/*
 * Holds one weekly time point, used both for JSON exchanged with the boot-task service and for
 * times parsed from the registry. Times convert to seconds since Sunday 00:00, so subtracting two
 * models gives the forward distance from one to the other, wrapping around the end of the week.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Dss.Business.TimerSwitch
{
    public class TimerModel
    {
        public TimerModel() { }

        /// <summary>
        /// Copies only the clock time and the weekday; ExecuteDay, IsEnabled and Id keep their
        /// defaults.
        /// </summary>
        public TimerModel(DateTime time)
        {
            Hour = time.Hour;
            Minute = time.Minute;
            Second = time.Second;
            DayOfWeek = (int) time.DayOfWeek;
        }
        [JsonProperty("hour")]
        public int Hour { set; get; }

        [JsonProperty("minute")]
        public int Minute { set; get; }

        [JsonProperty("second")]
        public int Second { set; get; }

        [JsonProperty("executeDay")]
        public byte ExecuteDay { set; get; }

        [JsonProperty("isEnabled")]
        public bool IsEnabled { set; get; }

        [JsonProperty("id")]
        public string Id { set; get; }

        /// <summary>
        /// This property has no JsonProperty name, so Json.NET maps it under its own name
        /// "DayOfWeek". A value of 0 is Sunday, matching DateTime.DayOfWeek.
        /// </summary>
        public int DayOfWeek { get; set; }

        public static long SecondOnOneDay = 24 * 60 * 60;

        public override string ToString()
        {
            return $"{Hour}:{Minute}:{Second} -- {DayOfWeek} of Week.";
        }

        public long ConvertToStandSecond()
        {
            // Example: Tuesday (2) at 08:30:15 gives 15 + 1800 + 28800 + 172800 = 203415.
            return Second + Minute * 60 + Hour * 60L * 60L + DayOfWeek * 24L * 60L * 60L;
        }

        /// <summary>
        /// 计算两个时间相差几秒
        /// 最多相差7*24*60*60-1;  604799
        /// </summary>
        /// <param name="timerModelA"></param>
        /// <param name="timerModelB"></param>
        /// <returns></returns>
        public static long operator -(TimerModel timerModelA, TimerModel timerModelB)
        {
            // Returns the seconds going forward from B to A. Example: A = Monday 00:00 (86400) and
            // B = Saturday 23:00 (601200) give 604800 - 601200 + 86400 = 90000, which is 25 hours.
            // Equal times give 0.
            if (timerModelA.ConvertToStandSecond() >= timerModelB.ConvertToStandSecond())
            {
                return timerModelA.ConvertToStandSecond() - timerModelB.ConvertToStandSecond();
            }
            else
            {
                return 7 * 24 * 60 * 60 - timerModelB.ConvertToStandSecond() + timerModelA.ConvertToStandSecond();
            }
        }

        /// <summary>
        /// 转换为注册表需要的格式
        /// </summary>
        /// <returns></returns>
        public string ConvertToSaveString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(IsEnabled ? "1;" : "0;");  // 是否启用
            // Bit 6 of ExecuteDay stands for day 0 and bit 0 for day 6. Example: enabled,
            // ExecuteDay 0x41 and 8:05 give "1;0,6;8:5". Second is not written, and the numbers
            // are not zero-padded.
            for (int i = 0; i < 7; i++)   //星期
            {
                if ((ExecuteDay & (1 << (7 - i - 1))) > 0)
                {
                    stringBuilder.Append(i);
                    stringBuilder.Append(',');
                }
            }
            //移除最后一个逗号
            if (stringBuilder[stringBuilder.Length - 1] == ',')
            {
                stringBuilder.Remove(stringBuilder.Length - 1, 1);
            }
            // With no day bits set, the last character was the ';' after the flag, so no comma was
            // removed and the day field stays empty, as in "1;;8:5".
            stringBuilder.Append(";");      // 设置时间
            stringBuilder.Append($"{Hour}:{Minute}");  //时间
            return stringBuilder.ToString();
        }
    }
}
