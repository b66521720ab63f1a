/*
 * Checks the flags Win32.DoExitWindows passes on, read back from the file named by
 * EXITWINDOWS_RECORD, and how ConfigManager reads the device type from the roaming app.config.
 */
using System;
using System.IO;
using Dss.Business.DeviceVersion;
using Dss.Business.TimerSwitch;
using Xunit;

namespace TimerBootShutdown.Tests
{
    public class BusinessTests
    {
        [Fact]
        public void DoExitWindowsAsksForTheGivenFlags()
        {
            var record = Path.Combine(Programs.NewFolder(), "exit.log");
            Environment.SetEnvironmentVariable("EXITWINDOWS_RECORD", record);

            Win32.DoExitWindows(Win32.ExitWindows.PowerOff);

            // 0x08 is the Win32 EWX_POWEROFF flag, and the reason code is zero.
            Assert.Equal("ExitWindowsEx flags=0x08 reason=0x00000000", File.ReadAllText(record).Trim());
        }

        [Fact]
        public void DeviceTypeComesFromTheLocalConfigAndIsV5WhenAbsentOrUnknown()
        {
            var localConfig = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TimerBootShutdown", "Config", "app.config");
            Directory.CreateDirectory(Path.GetDirectoryName(localConfig));

            // Spaces around = are tolerated; an unknown value such as V9 falls back to V5, and so
            // does a device_type outside [TimerBootShutdown].
            File.WriteAllText(localConfig, "[TimerBootShutdown]\r\ndevice_type = V3\r\n");
            Assert.Equal(DeviceType.V3, ConfigManager.GetDeviceType());

            File.WriteAllText(localConfig, "[TimerBootShutdown]\r\ndevice_type=V9\r\n");
            Assert.Equal(DeviceType.V5, ConfigManager.GetDeviceType());

            File.WriteAllText(localConfig, "[Other]\r\ndevice_type=V3\r\n");
            Assert.Equal(DeviceType.V5, ConfigManager.GetDeviceType());
        }
    }
}
