/*
 * Keeps one pending shutdown warning scheduled for the nearest weekly shutdown time found in the
 * registry. StartSession hooks registry changes and system clock changes, and every trigger ends
 * in Execute. Execute discards the old Quartz scheduler, re-reads all times and schedules a single
 * job for the soonest one. When that job fires, ShutDown raises the application's countdown popup
 * rather than turning the machine off itself. A semaphore lets only one Execute run at a time,
 * because the registry monitor, the clock event and the error retry can all call it from different
 * threads.
 */
using Cvte.IO;
using Quartz;
using Quartz.Impl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Dss.Business.TimerSwitch
{
    /// <summary>
    /// 定时关机类，定时关机思路：
    /// 1、定时关机相关逻辑启动时，获取注册表中的关机时间
    ///     如果无关机时间，那么无处理
    /// 2、启动注册表监听，如果注册表的关机时间修改，那么重新计算关机计划
    /// 3、执行任务。比较时间，计算距离，添加quartz任务进行关机操作
    /// </summary>
    public class TimingShutdownAction
    {
        private static IScheduler _scheduler;
        private static RegistryMonitor _monitor;
        /// <summary>
        /// Initial and maximum count of 1, so it acts as an async mutex around Execute.
        /// </summary>
        private static readonly SemaphoreSlim ExecuteLock = new SemaphoreSlim(1, 1);
        private const string ShutdownRegPath = "SOFTWARE\\WOW6432Node\\SOLLEVO\\Settings\\TimingPower\\Shutdown";

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern Int32 SetWindowLong(IntPtr window, Int32 index, Int32 value);

        #region Public Function

        /// <summary>
        /// 启动
        /// </summary>
        public static async void StartSession()
        {
            // StartSession is async void, so nothing awaits it and every exception must be caught
            // and logged here. The watch starts before the first Execute, so a change made in
            // between still triggers a later run.
            try
            {
                await AddRegWatch();
                AddTimerChanged();
                await Execute();
            }
            catch (Exception e)
            {
                Log.Error($"[TimingShutdownAction] Exception:{e}");
            }
        }

        /// <summary>
        /// 结束
        /// </summary>
        public static void EndSession()
        {
            RemoveRegWatch();
            RemoveTimerChanged();
            _scheduler?.Shutdown();
        }

        #endregion

        #region Private Function

        /// <summary>
        /// 执行相关逻辑
        /// </summary>
        /// <returns></returns>
        public static async Task Execute()
        {
            // Waiting here queues concurrent calls, so two of them never shut down and replace
            // _scheduler at the same time.
            await ExecuteLock.WaitAsync();
            try
            {
                if (_scheduler != null)
                {
                    // Shutting down the old scheduler drops its pending trigger, so only the
                    // newest plan remains; an empty list therefore leaves nothing scheduled.
                    await _scheduler.Shutdown();
                }
                var timerModelList = GetTimerModelList();
                Log.Info($"获取到的项目有{timerModelList.Count}项");
                var currentTime = GetCurrentTimer();
                if (timerModelList.Count < 1)
                {
                    Log.Info("关机列表为空。将不做处理。");
                    return;
                }
                foreach (var timer in timerModelList)
                {
                    Log.Info($"从注册表获取的关机时间: {timer}");
                }
                Log.Info($"当前时间: {currentTime}");
                // Each difference is the wrap-around distance forward from now, so the smallest
                // one is the next shutdown. Example: at Wednesday 10:00:00, entries for Wednesday
                // 10:30 (1800 s) and Thursday 09:00 (82800 s) give 1800. An entry earlier the same
                // day, such as Wednesday 09:00, counts as next week.
                var secondToShutdown = timerModelList.Min(p => p - currentTime);
                Log.Info($"开始添加关机计划！关机时间：{secondToShutdown} 秒后！");
                // The job starts one second early, so a difference of 0 gives a start time one
                // second in the past.
                await StartScheduler(secondToShutdown - 1);
            }
            finally
            {
                ExecuteLock.Release();
            }
        }

        public static async Task ShutDown()
        {
            // Raises the Popup event with a 60-second countdown; this method does not shut Windows
            // down.
            Api.Service.AppLife.RaisePopup(null, 60);
        }

        /// <summary>
        /// 开始调度任务
        /// </summary>
        /// <param name="second"></param>
        /// <returns></returns>
        private static async Task StartScheduler(long second)
        {
            // Each plan takes a new scheduler from a fresh factory, after Execute has shut down
            // the previous one.
            _scheduler = await new StdSchedulerFactory().GetScheduler();  //构造任务工厂

            IJobDetail job = JobBuilder.Create<AutoShutdownJob>()
                .WithIdentity("shutdownJob", "shutdownGroup")
                .Build();
            // Without WithSchedule the trigger fires once, at its start time. The job and trigger
            // identities are fixed names.
            ITrigger trigger = TriggerBuilder.Create()  //创建触发器
                       .WithIdentity("shutdownTrigger", "shutdownGroup")
                       .StartAt(DateTime.Now.AddSeconds(second))
                       .ForJob(job)    //作业名称
                       .Build();       //创建触发器.
            await _scheduler.ScheduleJob(job, trigger);      //将作业和触发器添加到调度器中
            await _scheduler.Start();
        }

        private static async Task AddRegWatch()
        {
            // Creates the Shutdown key path before monitoring, because Start raises Error at once
            // when its key is absent.
            await RegHelper.CreateRegPath(
                "hklm:" + @"SOFTWARE\SOLLEVO\Settings\TimingPower\Shutdown");

            _monitor = new RegistryMonitor(RegistryHive.LocalMachine, ShutdownRegPath);
            // Detaching before attaching keeps at most one copy of each handler on the monitor.
            _monitor.RegChanged -= OnRegChanged;
            _monitor.RegChanged += OnRegChanged;
            _monitor.Error -= Monitor_Error;
            _monitor.Error += Monitor_Error;
            _monitor.Start();
        }

        /// <summary>
        /// Retries after 3 seconds by replacing the monitor and running Execute again. If the key
        /// is still missing, the new monitor raises Error again inside AddRegWatch, so the retry
        /// repeats every 3 seconds. Error code 2 only changes the log message; every error is
        /// retried.
        /// </summary>
        private static async void Monitor_Error(object sender, ErrorEventArgs e)
        {
            var exception = e.GetException();
            Log.Poll($@"[TimingShutdownAction]添加注册表监听失败。异常信息为：{exception}");
            if ((exception as Win32Exception)?.NativeErrorCode == 2)
            {
                Log.Poll("[TimingShutdownAction]可能是注册表中不存在此路径，这里不重新执行。如果注册表路径存在，还出现这个错误，请检查代码！！！");
            }
            await Task.Delay(3000);
            RemoveRegWatch();
            Log.Poll("重新监听注册表");
            await AddRegWatch();
            await Execute();
        }

        private static void RemoveRegWatch()
        {
            if (_monitor == null)
            {
                return;
            }

            _monitor.RegChanged -= OnRegChanged;
            // Dispose stops the polling timer, so this monitor raises no further change or error
            // events.
            _monitor?.Dispose();
        }

        /// <summary>
        /// 处理注册表被改变的方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static async void OnRegChanged(object sender, EventArgs e)
        {
            Log.Info("关机时间被修改！");
            await Execute();
        }

        /// <summary>
        /// 添加时间修改的处理方法
        /// </summary>
        private static void AddTimerChanged()
        {
            // The same detach-then-attach pattern keeps a repeated StartSession from subscribing
            // twice.
            SystemEvents.TimeChanged -= SystemEvents_TimeChanged;
            SystemEvents.TimeChanged += SystemEvents_TimeChanged;
        }

        /// <summary>
        /// 移除
        /// </summary>
        private static void RemoveTimerChanged()
        {
            SystemEvents.TimeChanged -= SystemEvents_TimeChanged;
        }

        /// <summary>
        /// 修改发生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static async void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            Log.Info("系统时间发生修改，将重新设置关机时间。");
            await Execute();
        }

        /// <summary>
        /// 获取定时关机时间列表
        /// </summary>
        /// <returns></returns>
        internal static List<TimerModel> GetTimerModelList(string regPath = ShutdownRegPath)
        {
            // Every value under the key is parsed; a missing key gives an empty list.
            List<TimerModel> timerModelList = new List<TimerModel>();
            RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath);
            if (registryKey == null)
            {
                return timerModelList;
            }
            foreach (var regValueName in registryKey.GetValueNames())
            {
                // One registry value can yield several models, one for each listed weekday.
                timerModelList.AddRange(GenerateTimer(registryKey.GetValue(regValueName).ToString()));
            }
            return timerModelList;
        }

        /// <summary>
        /// 获取当前时间
        /// </summary>
        /// <returns></returns>
        private static TimerModel GetCurrentTimer()
        {
            // Clearing cached time-zone data makes DateTime.Now reflect a time-zone change made
            // while the program runs, which matters when SystemEvents.TimeChanged triggers a new
            // plan.
            TimeZoneInfo.ClearCachedData();
            return new TimerModel
            {
                Hour = DateTime.Now.Hour,
                Minute = DateTime.Now.Minute,
                Second = DateTime.Now.Second,
                DayOfWeek = (int)DateTime.Now.DayOfWeek
            };
        }

        /// <summary>
        /// 生成定时关机实例
        /// </summary>
        /// <param name="regValuesString"></param>
        /// <returns></returns>
        private static IList<TimerModel> GenerateTimer(string regValuesString)
        {
            var timerModelList = new List<TimerModel>();
            /*
             * 1;0,1,2,3,4,5,6;12:31   是否开启;周几要关机;关机时间
             */
            var strArr = regValuesString.Split(';');
            // A value with other than three fields, or with anything but "1" in the first field,
            // produces nothing.
            if (strArr.Length != 3 || strArr[0] != "1")
            {
                return timerModelList;
            }
            //获取时间
            var timeArr = strArr[2].Split(':');
            // Expects exactly "hour:minute"; seconds are not accepted, and Second stays 0.
            if (timeArr.Length != 2)
            {
                return timerModelList;
            }
            //转换时分
            if (!int.TryParse(timeArr[0], out var hour) || !int.TryParse(timeArr[1], out var minute))
            {
                return timerModelList;
            }

            //获取星期
            var daysStrArr = strArr[1].Split(',');
            if (daysStrArr.Length == 0)
            {
                return timerModelList;
            }
            // An empty day field splits into a single empty token, which fails to parse, so it
            // yields no timers.
            foreach (var dayStr in daysStrArr)
            {
                // Tokens that are not integers are skipped one by one. The numbers are taken as
                // DateTime.DayOfWeek values, with 0 as Sunday; for example, "1;1,5;22:00" gives
                // Monday and Friday at 22:00.
                if (!int.TryParse(dayStr, out var day))
                {
                    continue;
                }
                var timer = new TimerModel
                {
                    Hour = hour,
                    DayOfWeek = day,
                    Minute = minute
                };
                timerModelList.Add(timer);
            }
            return timerModelList;
        }

        #endregion

    }
}
