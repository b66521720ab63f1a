using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Dss.Business.Mda;
using Dss.Business.TimerSwitch;
using Microsoft.Win32;
using Newtonsoft.Json;
using SOLLEVO.MDA.Communication.MdaMessage;
using SOLLEVO.MDA.Communication.Utils;
using SOLLEVO.RTC;
using Xunit;

namespace TimerBootShutdown.Tests
{
    /// <summary>
    /// 在空闲端口上启动 MDA 服务替身，本进程与子进程都经 SOLLEVO_MDA_PORT 连它
    /// </summary>
    public class MdaServerFixture : IDisposable
    {
        private readonly Process _server;

        public MdaServerFixture()
        {
            // Set before the server starts so that the server and every later child process see
            // the same port.
            Environment.SetEnvironmentVariable("SOLLEVO_MDA_PORT", Programs.FreePort().ToString());
            _server = Programs.StartServer("MdaServer.exe", "");
        }

        public void Dispose()
        {
            _server.Kill();
            _server.Dispose();
        }
    }

    [CollectionDefinition("MDA")]
    public class MdaCollection : ICollectionFixture<MdaServerFixture>
    {
    }

    [Collection("MDA")]
    public class MdaTests
    {
        private const string BootRegPath = @"SOFTWARE\WOW6432Node\SOLLEVO\Settings\TimingPower\Boot";

        private static void SetBootTimes(params string[] values)
        {
            Programs.SetTimes(BootRegPath, values);
        }

        private static bool StandbyPowerSupplyState(bool? set = null)
        {
            // When a value is given, the set request is waited on first, so the get that follows
            // reads the new state.
            if (set.HasValue)
            {
                MdaRequestExtension.Request(new MdaRequest("PowerManagerMdaService", "SetStandbyPowerSupplyState", new[] { set.Value }), true).Wait();
            }

            return MdaRequestExtension.Request<bool>(new MdaRequest("PowerManagerMdaService", "GetStandbyPowerSupplyState", null)).Result;
        }

        private static T WithMdaDown<T>(Func<T> action)
        {
            var port = Environment.GetEnvironmentVariable("SOLLEVO_MDA_PORT");
            // A port that was just freed has no listener, so calls made inside fail to connect.
            // The finally block restores the old port even if the action throws.
            Environment.SetEnvironmentVariable("SOLLEVO_MDA_PORT", Programs.FreePort().ToString());
            try
            {
                return action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("SOLLEVO_MDA_PORT", port);
            }
        }

        [Fact]
        public void AutoBootKeepsStandbyPowerOnAndSetsTheNearestBootTimeWithin24Hours()
        {
            // The nearer of the two boot times, 2 hours ahead, must be written. For example, at
            // 10:20 the RTC should read 12:20:00.
            var soon = DateTime.Now.AddHours(2);
            SetBootTimes(Programs.WeekTime(DateTime.Now.AddHours(5)), Programs.WeekTime(soon));
            // Turning standby power and the alarm off beforehand shows that AutoBoot switches both
            // on.
            StandbyPowerSupplyState(false);
            RTCOperator.DisableRTC();

            Assert.Equal("True", Programs.Run("AdminFlows64.exe", "AutoBoot").Trim());

            Assert.True(StandbyPowerSupplyState());
            Assert.Equal(Tuple.Create(soon.Hour, soon.Minute, 0), RTCOperator.GetRTC());
            Assert.True(RTCOperator.IsEnable());
        }

        [Fact]
        public void AutoBootSwitchesTheAlarmOffWithoutABootTimeWithin24HoursAndNeedsItsArgument()
        {
            // One time lies 2 hours in the past on today's weekday, so its next turn is almost a
            // week away. The other is 2 hours ahead but disabled by replacing the leading "1;"
            // with "0;", so neither falls within 24 hours.
            SetBootTimes(Programs.WeekTime(DateTime.Now.AddHours(-2)), "0;" + Programs.WeekTime(DateTime.Now.AddHours(2)).Substring(2));
            RTCOperator.EnableRTC();

            Assert.Equal("True", Programs.Run("AdminFlows64.exe", "AutoBoot").Trim());
            Assert.False(RTCOperator.IsEnable());

            // Without the AutoBoot argument, or with a different one, the program prints False.
            Assert.Equal("False", Programs.Run("AdminFlows64.exe").Trim());
            Assert.Equal("False", Programs.Run("AdminFlows64.exe", "Other").Trim());
        }

        [Fact]
        public void IssueAnalyzerPrintsBootItemsRtcStandbyPowerAndBios()
        {
            SetBootTimes("1;1,2;22:00");
            // Writes the BIOS values the analyzer reads, so its BIOS line is known in advance.
            using (var bios = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
            {
                bios.SetValue("BIOSVendor", "Insyde Corp.");
                bios.SetValue("BIOSVersion", "V1.20");
                bios.SetValue("BIOSReleaseDate", "05/06/2024");
            }

            RTCOperator.EnableRTC();
            RTCOperator.SetRTC(22, 0, 0);
            StandbyPowerSupplyState(true);

            var output = Programs.Run("IssueAnalyzer.exe");

            Assert.Contains("  1;1,2;22:00", output);
            Assert.Contains("写入 RTC 的开机时间 22 : 0 : 0", output);
            Assert.Contains("供电状态 ：True", output);
            Assert.Contains("Bios 版本: Insyde Corp. V1.20, 05/06/2024", output);
        }

        [Fact]
        public void IssueAnalyzerWithMdaDownPrintsTheExceptionAndFinishes()
        {
            var output = WithMdaDown(() => Programs.Run("IssueAnalyzer.exe"));

            Assert.Contains("获取电源状态发生异常", output);
            // The analyzer must carry on past the failed power-state request and reach its final
            // line.
            Assert.EndsWith("分析完毕", output.Trim());
        }

        [Fact]
        public async Task BootTasksAreAddedListedUpdatedAndDeleted()
        {
            // The service is initialised before any boot-task call.
            MdaService.InitMdaService();
            var task = new TimerModel { Hour = 7, Minute = 30, ExecuteDay = 0x7F, IsEnabled = true };

            // SetBootTask returns the new task's id, which identifies it in the later list, update
            // and delete calls.
            task.Id = await MdaService.SetBootTask(JsonConvert.SerializeObject(task));
            Assert.Equal(7, (await MdaService.GetBootTaskList()).Single(t => t.Id == task.Id).Hour);

            task.Hour = 8;
            await MdaService.UpdateBootTask(JsonConvert.SerializeObject(task));
            Assert.Equal(8, (await MdaService.GetBootTaskList()).Single(t => t.Id == task.Id).Hour);

            await MdaService.DeleteBootTask(task.Id);
            Assert.DoesNotContain(await MdaService.GetBootTaskList(), t => t.Id == task.Id);
        }

        [Fact]
        public async Task InputSourceSetThenGet()
        {
            await MdaService.SetCurrentInputSource("HDMI1");

            var info = await MdaService.GetCurrentInputSource();

            Assert.Equal(InputType.HDMI, info.Type);
            Assert.Equal("HDMI1", info.Name);
        }

        [Fact]
        public void WithMdaDownTheServiceCallsGiveEmptyAnswers()
        {
            WithMdaDown(() =>
            {
                Assert.Empty(MdaService.GetBootTaskList().Result);
                Assert.Null(MdaService.GetCurrentInputSource().Result);
                Assert.Equal(string.Empty, MdaService.SetBootTask("{}").Result);
                // The return value only serves WithMdaDown's Func<T>.
                return 0;
            });
        }
    }
}
