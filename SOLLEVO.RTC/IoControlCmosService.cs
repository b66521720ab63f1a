/*
 * Reaches the same register numbers as the port-based path, but does it by running a bundled
 * command-line tool once for each single read or write and parsing the tool's text output. The
 * public methods build tool arguments that name a bank (b0 or b1), a register and, for writes, a
 * value. IsSendCommandSuccess checks a write's output for SUCCESS, and GetCommandValue extracts
 * the number after the last '='. SendCommand is the only place a process is started, and it never
 * throws; it returns "fail" instead, so a failed tool run shows up as InvalidOperationException in
 * the calling method.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace SOLLEVO.RTC
{
    internal class IoControlCmosService : IRtcService
    {
        /// <summary>
        /// Resolved against the application base directory, so the tool must sit in a tools folder
        /// next to the program, whatever the working directory is.
        /// </summary>
        private readonly string _ioControlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools", "iocontrolcmos.exe");

        public void SetTime(int hour, int minute, int second)
        {
            // Every field is range-checked before the tool runs, and an out-of-range field throws
            // ArgumentOutOfRangeException with no parameter name.
            if (hour < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (hour > 23)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (minute < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (minute > 59)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (second < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (second > 59)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Each value keeps its decimal digits but is sent with a 0x prefix and padded to two
            // digits, so hour 7 gives "0x07" and hour 15 gives "0x15". This is the encoding that
            // GetTime undoes.
            var hourArg = hour < 10 ? $"0x0{hour}" : $"0x{hour}";
            var minuteArg = minute < 10 ? $"0x0{minute}" : $"0x{minute}";
            var secondArg = second < 10 ? $"0x0{second}" : $"0x{second}";

            // The writes go hour, minute, second, and && stops at the first write whose output
            // lacks SUCCESS. Earlier writes are not undone, so a failure can change the hour but
            // not the minute.
            if (!(IsSendCommandSuccess($"-w b0 0x05 {hourArg}") &&
                  IsSendCommandSuccess($"-w b0 0x03 {minuteArg}") &&
                  IsSendCommandSuccess($"-w b0 0x01 {secondArg}")))
            {
                throw new InvalidOperationException();
            }
        }

        public Tuple<int, int, int> GetTime()
        {
            // Each raw value is later read through its hex text, so 0x15 (21) becomes "15" and
            // then 15. A value with a hex letter, e.g. 0x1A, makes Convert.ToInt32 throw
            // FormatException, which is not caught here.
            var hour = GetCommandValue("-r b0 0x05");
            
            var minute = GetCommandValue("-r b0 0x03");
            
            var second = GetCommandValue("-r b0 0x01");

            // convert hex to decimal
            var realHour = Convert.ToInt32(hour.ToString("X"));
            var realMinute = Convert.ToInt32(minute.ToString("X"));
            var realSecond = Convert.ToInt32(second.ToString("X"));
            return new Tuple<int, int, int>(realHour, realMinute, realSecond);
        }

        public void SetRtcState(bool state)
        {
            if (state)
            {
                EnableRtc();
                return;
            }

            DisableRtc();
        }

        public bool GetRtcState()
        {
            // The state counts as on only if bit 0x20 is set in bank 0 register 0x0B and the
            // marker 0x66 (102) is in both bank 0 register 0x5F and bank 1 register 0x04. Any
            // failed read throws instead of returning false.
            var rtcContentValue = GetCommandValue("-r b0 0x0B");
            
            var username = GetCommandValue("-r b0 0x5F");

            var tmpRamAdd04 = GetCommandValue("-r b1 0x04");
            
            return (rtcContentValue & Constant.EnableValue) == Constant.EnableValue && username == 0x66 && tmpRamAdd04 == 0x66;
        }

        private void EnableRtc()
        {
            // This is a read-modify-write that sets only bit 0x20 and keeps the other bits, so
            // 0x02 becomes 0x22.
            var newRtcContentValue = GetCommandValue("-r b0 0x0B") | Constant.EnableValue;

            var rtcContentArg = newRtcContentValue.ToString("X");

            // After the register update, 0x66 is written to both marker locations that GetRtcState
            // checks. The writes stop at the first failure.
            if (!(IsSendCommandSuccess($"-w b0 0x0B 0x{rtcContentArg}") &&
                  IsSendCommandSuccess("-w b0 0x5F 0x66") &&
                  IsSendCommandSuccess("-w b1 0x04 0x66")))
            {
                throw new InvalidOperationException();
            }
        }

        private void DisableRtc()
        {
            // 设置禁用值
            var newRtcContentValue = GetCommandValue("-r b0 0x0B") & Constant.DisableValue;

            // There is no zero padding, so a result below 0x10, such as 0x02, is sent as "0x2".
            var rtcContentArg = newRtcContentValue.ToString("X");

            // Zeroing both markers is enough to make GetRtcState report off, because it needs all
            // three conditions.
            if (!(IsSendCommandSuccess($"-w b0 0x0B 0x{rtcContentArg}") &&
                  IsSendCommandSuccess("-w b0 0x5F 0x00") &&
                  IsSendCommandSuccess("-w b1 0x04 0x00")))
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        ///     发送操作CMOS的指令
        /// </summary>
        /// <param name="command"></param>
        /// <returns>
        ///     true 成功 
        ///     false 失败
        /// </returns>
        private bool IsSendCommandSuccess(string command)
        {
            // This is a case-insensitive substring test on the whole output. The "fail" that
            // SendCommand returns never matches, so a missing tool or an exception reads as a
            // failed write.
            var outputMsg = SendCommand(command);

            //if the result of command contains tihs mean you are success
            if (outputMsg.ToUpper().Contains("SUCCESS"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        ///     根据命令获取命令返回的值
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private int GetCommandValue(string command)
        {
            char[] chars = { ' ' };

            // Takes the text after the last '=', so output ending in "= 21" yields "21". Output
            // with no '=', including "FAIL", passes through whole and then fails to parse.
            var valueText = SendCommand(command)
                                .ToUpper()
                                .Split('=')
                                .LastOrDefault()?
                                .Trim(chars);

            // int.TryParse accepts decimal text only, so empty output or hex text such as "0X15"
            // or "1A" throws InvalidOperationException.
            if (string.IsNullOrEmpty(valueText) || !int.TryParse(valueText, out var value))
            {
                throw new InvalidOperationException();
            }

            return value;
        }

        /// <summary>
        /// Returns the tool output with spaces and line breaks trimmed from both ends and
        /// upper-cased. It returns "fail" if the tool file is missing or if starting or reading the
        /// process throws.
        /// </summary>
        private string SendCommand(string command)
        {
            var defaultValue = "fail";

            if (!File.Exists(_ioControlPath))
            {
                return defaultValue;
            }

            char[] trimChars = {' ', '\n', '\r'};

            try
            {
                using var process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        CreateNoWindow = true,
                        FileName = _ioControlPath,
                        Arguments = command,
                        RedirectStandardOutput = true,
                        UseShellExecute = false
                    }
                };
                process.Start();

                // All output is read before waiting, so the child cannot block on a full output
                // pipe while this side waits for it to exit.
                var outputMsg = process.StandardOutput.ReadToEnd().Trim(trimChars).ToUpper();

                process.WaitForExit();

                return outputMsg;
            }
            catch (Exception)
            {
                // ignored
            }

            return defaultValue;
        }
    }
}
