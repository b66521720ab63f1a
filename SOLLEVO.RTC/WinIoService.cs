/*
 * Reads and writes the registers directly through x86 I/O ports with the native WinIo64 library.
 * Each access writes a register number to an index port (0x70 for bank 0, 0x72 for bank 1) and
 * then reads or writes one byte at the data port after it (0x71 or 0x73). Each public operation
 * stands alone: it calls InitializeWinIo, runs its port sequence, and calls ShutdownWinIo in a
 * finally block, so no library state is held between calls. A native call that returns false
 * becomes InvalidOperationException, and a missing DLL surfaces as the runtime's load exception.
 */
using System;
using System.Runtime.InteropServices;

// ReSharper disable once CheckNamespace
namespace SOLLEVO.RTC
{
    internal class WinIoService : IRtcService
    {
        /// <summary>
        ///     初始化WinIo(WinIo.dll启动读写模块, 获取sys文件和dll资源链接库)
        /// </summary>
        /// <returns>true 成功 false　失败</returns>
        [DllImport("WinIo64.dll")]
        private static extern bool InitializeWinIo();

        /// <summary>
        ///     关闭WinIo(WinIo.Dll释放读写模块, 释放资源链接库)
        /// </summary>
        [DllImport("WinIo64.dll")]
        private static extern void ShutdownWinIo();

        /// <summary>
        ///     从x86系列CPU的I/O端口，根据操作数size读取一个字节、字(双字节)或双字（四字节）数据
        /// </summary>
        /// <param name="wPortAddress">端口地址</param>
        /// <param name="pdwPortVal">用于接收读取到的数据的32位无符号整数指针</param>
        /// <param name="bSize">操作数</param>
        /// <returns>true 成功 false　失败</returns>
        [DllImport("WinIo64.dll")]
        private static extern bool GetPortVal(IntPtr wPortAddress, out int pdwPortVal, byte bSize);

        /// <summary>
        ///     向x86系列CPU的I/O端口，根据操作数size写入一个字节、字(双字节)或双字（四字节）数据
        /// </summary>
        /// <param name="wPortAddress">端口地址</param>
        /// <param name="dwPortVal">指向要写入的32位变量的指针</param>
        /// <param name="bSize">操作数</param>
        /// <returns>true 成功 false　失败</returns>
        [DllImport("WinIo64.dll")]
        private static extern bool SetPortVal(uint wPortAddress, IntPtr dwPortVal, byte bSize);

        /// <summary>
        ///     获取RTC当前状态(开或者关)
        /// </summary>
        /// <returns>true 开/enable    false 关/disable</returns>
        public bool GetRtcState()
        {
            try
            {
                // Initialization must succeed before any port access. If it fails, the finally
                // block still calls ShutdownWinIo.
                var result = InitializeWinIo();
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                // The IntPtr carries the register number itself, not an address, and size 1 means
                // one byte.
                result = SetPortVal(0x70, new IntPtr(0x0B), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                // The select and the read must stay next to each other, because the next select
                // replaces the chosen register.
                result = GetPortVal(new IntPtr(0x71), out var rtcContentValue, 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = SetPortVal(0x70, new IntPtr(0x5F), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = GetPortVal(new IntPtr(0x71), out var username, 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                // Bank 1 has its own index/data pair, 0x72 and 0x73.
                result = SetPortVal(0x72, new IntPtr(0x04), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = GetPortVal(new IntPtr(0x73), out var tmpRamAdd04, 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                // Each marker is compared through its hex text: 0x66 becomes "66" and then 66, so
                // this matches the raw byte 0x66, as the tool path does. A byte with a hex letter,
                // e.g. 0xA5, fails TryParse and reports off instead of throwing, so RTCOperator
                // does not fall back.
                if (!int.TryParse(tmpRamAdd04.ToString("X"), out var realTmpRamAdd04) ||
                    !int.TryParse(username.ToString("X"), out var realUsername))
                {
                    return false;
                }

                // The state is on only if bit 0x20 is set and both markers match, so a register
                // byte of 0x02 reports off even when both markers are present.
                return (rtcContentValue & Constant.EnableValue) == Constant.EnableValue && realTmpRamAdd04 == 66 && realUsername == 66;
            }
            finally
            {
                // This runs on every exit path, including exceptions, so the library is released
                // before the next call initializes it again.
                ShutdownWinIo();
            }
        }

        /// <summary>
        ///     获取RTC当前时间
        /// </summary>
        public Tuple<int, int, int> GetTime()
        {
            try
            {
                var result = InitializeWinIo();
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                // The hour, minute and second come from registers 0x05, 0x03 and 0x01, each read
                // as a select on 0x70 followed by a read on 0x71.
                result = SetPortVal(0x70, new IntPtr(0x05), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = GetPortVal(new IntPtr(0x71), out var hour, 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = SetPortVal(0X70, new IntPtr(0X03), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = GetPortVal(new IntPtr(0X71), out var minute, 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = SetPortVal(0X70, new IntPtr(0X01), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = GetPortVal(new IntPtr(0X71), out var second, 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                // convert hex to decimal
                var realHour = Convert.ToInt32(hour.ToString("X"));
                // Each byte is read as two decimal digits held in its hex digits, so 0x59 (89)
                // becomes "59" and then 59. A byte with a hex letter makes Convert.ToInt32 throw
                // FormatException, and RTCOperator then retries through the tool path.
                var realMinute = Convert.ToInt32(minute.ToString("X"));
                var realSecond = Convert.ToInt32(second.ToString("X"));
                return new Tuple<int, int, int>(realHour, realMinute, realSecond);
            }
            finally
            {
                ShutdownWinIo();
            }
        }

        /// <summary>
        ///     开关RTC
        /// </summary>
        /// <param name="state">true 开关打开　false 开关关闭</param>
        public void SetRtcState(bool state)
        {
            if (state)
            {
                EnableRtc();
                return;
            }

            DisableRtc();
        }

        /// <summary>
        ///     设置RTC时间
        /// </summary>
        /// <param name="hour">小时(0～23)</param>
        /// <param name="minute">分钟(0～59)</param>
        /// <param name="second">秒钟(0～59)</param>
        public void SetTime(int hour, int minute, int second)
        {
            // The range checks run before the library is initialized, so an invalid value never
            // reaches the ports.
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

            // The decimal digits are reused as hex digits: hour 15 gives "0x15", which parses in
            // base 16 to 21 (0x15), and hour 7 gives 0x7. This is the inverse of the conversion in
            // GetTime.
            var hourData = Convert.ToInt32($"0x{hour}", 16);
            var minuteData = Convert.ToInt32($"0x{minute}", 16);
            var secondData = Convert.ToInt32($"0x{second}", 16);
            try
            {
                var result = InitializeWinIo();
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                // The writes mirror the order in GetTime: select 0x05 and write the hour, then
                // 0x03 and the minute, then 0x01 and the second. A failure midway throws, and the
                // fields already written stay changed.
                result = SetPortVal(0x70, new IntPtr(0x05), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                // The encoded value travels in the IntPtr as a plain number and is written as one
                // byte.
                result = SetPortVal(0x71, new IntPtr(hourData), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = SetPortVal(0X70, new IntPtr(0X03), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = SetPortVal(0X71, new IntPtr(minuteData), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = SetPortVal(0X70, new IntPtr(0X01), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = SetPortVal(0X71, new IntPtr(secondData), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }
            }
            finally
            {
                ShutdownWinIo();
            }
        }

        /// <summary>
        ///     开启RTC
        /// </summary>
        public void EnableRtc()
        {
            try
            {
                // This is the same read-modify-write as the tool path, done inside one
                // initialize/shutdown pair.
                var result = InitializeWinIo();
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = SetPortVal(0x70, new IntPtr(0x0b), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = GetPortVal(new IntPtr(0x71), out var rtcContentValue, 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                // Only bit 0x20 is set, and the other bits keep the value just read, so 0x02
                // becomes 0x22.
                rtcContentValue = rtcContentValue | Constant.EnableValue;
                // Register 0x0B is not selected again before this write. The code relies on the
                // select made before the read still being in effect.
                result = SetPortVal(0X71, new IntPtr(rtcContentValue), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                // Next, 0x66 goes to bank 0 register 0x5F and bank 1 register 0x04, the two
                // markers that GetRtcState requires.
                result = SetPortVal(0x70, new IntPtr(0x5f), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = SetPortVal(0X71, new IntPtr(0x66), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = SetPortVal(0X72, new IntPtr(0x04), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = SetPortVal(0X73, new IntPtr(0x66), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }
            }
            finally
            {
                ShutdownWinIo();
            }
        }

        /// <summary>
        ///     关闭RTC
        /// </summary>
        public void DisableRtc()
        {
            try
            {
                var result = InitializeWinIo();
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = SetPortVal(0x70, new IntPtr(0x0b), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = GetPortVal(new IntPtr(0x71), out var rtcContentValue, 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                // 0xDF clears only bit 0x20, so 0x22 becomes 0x02. As in EnableRtc, the write that
                // follows depends on register 0x0B still being selected.
                rtcContentValue = rtcContentValue & Constant.DisableValue;

                result = SetPortVal(0X71, new IntPtr(rtcContentValue), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                // Zeroing both markers makes GetRtcState report off whatever the register bit
                // holds.
                result = SetPortVal(0x70, new IntPtr(0x5f), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = SetPortVal(0X71, new IntPtr(0x00), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = SetPortVal(0X72, new IntPtr(0x04), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }

                result = SetPortVal(0X73, new IntPtr(0x00), 1);
                if (!result)
                {
                    throw new InvalidOperationException();
                }
            }
            finally
            {
                // The library is still released if a write fails partway through, even though the
                // writes before it have already taken effect.
                ShutdownWinIo();
            }
        }
    }
}
