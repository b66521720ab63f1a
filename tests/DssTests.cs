/*
 * Tests timed-shutdown scheduling, TimerModel arithmetic and its string form, and the host
 * services reached through Dss.Api.Service. Shutdown times are written as registry values, and the
 * resulting Quartz trigger is looked up in every scheduler of the process. Its next fire time is
 * then compared with the expected minute, built by InMinutes and WeekTime.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cvte.Composition;
using Dss.Api.Interface;
using Dss.Business.Implement;
using Dss.Business.TimerSwitch;
using Quartz;
using Quartz.Impl;
using Xunit;

namespace TimerBootShutdown.Tests
{
    public class DssTests
    {
        private const string ShutdownRegPath = @"SOFTWARE\WOW6432Node\SOLLEVO\Settings\TimingPower\Shutdown";

        private static void SetShutdownTimes(params string[] values)
        {
            Programs.SetTimes(ShutdownRegPath, values);
        }

        /// <summary>
        /// Drops seconds and fractions so the value matches what an H:mm registry string can
        /// express. For example, at 10:17:42, InMinutes(90) gives 11:47:00.
        /// </summary>
        private static DateTime InMinutes(int minutes)
        {
            var time = DateTime.Now.AddMinutes(minutes);
            return time.Date.AddHours(time.Hour).AddMinutes(time.Minute);
        }

        private static async Task<DateTimeOffset?> ShutdownFireTime()
        {
            // A scheduler whose lookup throws SchedulerException is skipped. The first scheduler
            // holding the shutdown trigger decides the result, and null means none has it.
            foreach (var scheduler in await new StdSchedulerFactory().GetAllSchedulers())
            {
                try
                {
                    var trigger = await scheduler.GetTrigger(new TriggerKey("shutdownTrigger", "shutdownGroup"));
                    if (trigger != null)
                    {
                        return trigger.GetNextFireTimeUtc();
                    }
                }
                catch (SchedulerException)
                {
                }
            }

            return null;
        }

        private static async Task<bool> ShutdownScheduledNear(DateTime time, int waitSeconds = 10)
        {
            // Polls every 100 ms, waitSeconds * 10 times, and accepts a fire time within 3 seconds
            // of the expected local time. With the default of 10 this is 100 polls.
            for (var i = 0; i < waitSeconds * 10; i++)
            {
                var fireTime = await ShutdownFireTime();
                if (fireTime.HasValue && Math.Abs((fireTime.Value.LocalDateTime - time).TotalSeconds) <= 3)
                {
                    return true;
                }

                await Task.Delay(100);
            }

            return false;
        }

        [Fact]
        public async Task SessionSchedulesTheNearestShutdownAndFollowsTheRegistryUntilItEnds()
        {
            var soon = InMinutes(90);
            // Of the two enabled times, 90 minutes ahead is nearer than 300 minutes, so the
            // session must pick it.
            SetShutdownTimes(Programs.WeekTime(InMinutes(300)), Programs.WeekTime(soon));

            TimingShutdownAction.StartSession();
            Assert.True(await ShutdownScheduledNear(soon));

            var sooner = InMinutes(30);
            SetShutdownTimes(Programs.WeekTime(sooner), Programs.WeekTime(soon));
            Assert.True(await ShutdownScheduledNear(sooner));

            // Once the session has ended, registry changes are no longer followed, so the trigger
            // must not move to the 90-minute time within 2 seconds.
            TimingShutdownAction.EndSession();
            SetShutdownTimes(Programs.WeekTime(soon));
            Assert.False(await ShutdownScheduledNear(soon, 2));
        }

        [Fact]
        public async Task ExecuteSkipsDisabledMalformedAndBadDayValuesAndAnEmptyScheduleSchedulesNothing()
        {
            var valid = InMinutes(120);
            var earlier = InMinutes(20);
            // Only the last value is well formed. The first is disabled by its leading 0, the
            // second puts a dash between hour and minute, the third has a non-numeric day, and the
            // fourth has an extra field. The earlier times must not win.
            SetShutdownTimes(
                "0" + Programs.WeekTime(earlier).Substring(1),
                $"1;{(int)earlier.DayOfWeek};{earlier:H-mm}",
                $"1;x;{earlier:H:mm}",
                $"1;{(int)earlier.DayOfWeek};{earlier:H:mm};extra",
                Programs.WeekTime(valid));

            await TimingShutdownAction.Execute();
            Assert.True(await ShutdownScheduledNear(valid, 1));

            // With no values at all, Execute must leave no shutdown trigger.
            SetShutdownTimes();
            await TimingShutdownAction.Execute();
            Assert.Null(await ShutdownFireTime());
        }

        [Fact]
        public void DifferenceWrapsAcrossTheEndOfTheWeek()
        {
            var saturday = new TimerModel { DayOfWeek = 6, Hour = 23 };
            var sunday = new TimerModel { DayOfWeek = 0, Hour = 1 };

            // Saturday 23:00 to Sunday 01:00 is 2 hours forward. The other way round it wraps to a
            // week minus 2 hours: 604800 - 7200 = 597600 seconds.
            Assert.Equal(2 * 3600, sunday - saturday);
            Assert.Equal(7 * 24 * 3600 - 2 * 3600, saturday - sunday);
        }

        [Fact]
        public void ConvertToSaveStringGivesTheRegistryFormat()
        {
            var model = new TimerModel { IsEnabled = true, ExecuteDay = 0x40 | 0x20 | 0x01, Hour = 7, Minute = 5 };

            Assert.Equal("1;0,1,6;7:5", model.ConvertToSaveString());
            model.IsEnabled = false;
            model.ExecuteDay = 0;
            Assert.Equal("0;;7:5", model.ConvertToSaveString());
        }

        [Fact]
        public void HostServicesWorkThroughDssApiService()
        {
            var productName = "Test" + Guid.NewGuid().ToString("N");
            Container.Current.Register<IAppPath>(new AppPath("SOLLEVO", productName));
            var path = Dss.Api.Service.Path;
            Assert.StartsWith(Path.Combine(path.ProductFamilyFolder, productName), path.LogFolder);
            Assert.True(Directory.Exists(path.LogFolder));

            var oldTemp = Path.Combine(Directory.GetParent(path.TempFolder).FullName, "old");
            Directory.CreateDirectory(oldTemp);
            File.WriteAllText(Path.Combine(oldTemp, "old.txt"), "old");
            // Clearing removes other folders beside the temp folder and leaves the temp folder
            // itself in place.
            path.ClearTempFolder();
            Assert.False(Directory.Exists(oldTemp));
            Assert.True(Directory.Exists(path.TempFolder));

            Container.Current.Register<IConfig>(new Config(path.AppConfig));
            Dss.Api.Service.Config.Write("Main", "Language", "简体中文");
            // Section and key are found regardless of case, and a missing key reads as an empty
            // string.
            Assert.Equal("简体中文", Dss.Api.Service.Config.Read("main", "language"));
            Assert.Equal(string.Empty, Dss.Api.Service.Config.Read("Main", "Absent"));
        }

        [Fact]
        public void StartArgsParserFindsTheCommandLineArguments()
        {
            Container.Current.Register<IStartArgsParser>(new StartArgsParser());
            var parser = Dss.Api.Service.StartArgs;
            // Uses this process's own command line, which needs at least two arguments. The last
            // argument is the Next of the one before it and the only item Take(5) returns, and
            // nothing follows it.
            var line = Environment.GetCommandLineArgs();
            var last = line.Last();

            Assert.True(parser.Has(last));
            Assert.False(parser.Has("--no-such-argument"));
            Assert.Null(parser.Get("--no-such-argument"));
            Assert.Equal(last, (string)parser.Get(line[line.Length - 2]).Next);
            Assert.Equal(last, (string)parser.Get(line[line.Length - 2]).Take());
            Assert.Single(parser.Get(line[line.Length - 2]).Take(5));
            Assert.Null(parser.Get(last).Next);
        }
    }
}
