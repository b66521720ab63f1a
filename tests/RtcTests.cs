/*
 * Checks RTCOperator's alarm time and enable switch, both with libWinIo64.so and, in a copy of the
 * output folder without that library, with the vendor tool, on the same CMOS.
 */
using System;
using SOLLEVO.RTC;
using Xunit;

namespace TimerBootShutdown.Tests
{
    public class RtcTests
    {
        [Fact]
        public void SetThenGetGivesTheTimeBackAndEnableDisableSwitchTheAlarm()
        {
            RTCOperator.EnableRTC();
            RTCOperator.SetRTC(6, 30, 15);

            Assert.Equal(Tuple.Create(6, 30, 15), RTCOperator.GetRTC());
            Assert.True(RTCOperator.IsEnable());

            RTCOperator.DisableRTC();
            Assert.False(RTCOperator.IsEnable());
        }

        [Fact]
        public void WithoutWinIo64TheVendorToolDoesTheSameOnTheSameCmos()
        {
            var folder = Programs.CopyBin(Programs.NewFolder(), "libWinIo64.so");

            // A fresh AppDomain based in the copy loads its libraries from there. What it writes
            // must then read back identically in this domain.
            var result = Programs.InDomain(folder, () =>
            {
                RTCOperator.DisableRTC();
                RTCOperator.EnableRTC();
                RTCOperator.SetRTC(21, 45, 9);
                AppDomain.CurrentDomain.SetData("result", RTCOperator.GetRTC() + " " + RTCOperator.IsEnable());
            });

            // Tuple's ToString gives "(21, 45, 9)", which is followed by the IsEnable value.
            Assert.Equal("(21, 45, 9) True", result);
            Assert.Equal(Tuple.Create(21, 45, 9), RTCOperator.GetRTC());
            Assert.True(RTCOperator.IsEnable());
        }

        [Theory]
        [InlineData(24, 0, 0)]
        [InlineData(0, -1, 0)]
        [InlineData(0, 0, 60)]
        public void SetRtcRefusesATimeOutOfRange(int hour, int minute, int second)
        {
            // Each row puts one field just outside its range: hour 24, minute -1 or second 60.
            Assert.Throws<ArgumentOutOfRangeException>(() => RTCOperator.SetRTC(hour, minute, second));
        }
    }
}
