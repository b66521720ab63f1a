/*
 * Runs the defender executable under Mono and checks that it launches TimerBootShutdown, launches
 * it again after it is killed, and keeps logging and retrying while the executable is missing from
 * its folder. Process ids come from lines the defender's children print on the standard output
 * they inherit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace TimerBootShutdown.Tests
{
    public class DefenderTests
    {
        /// <summary>
        /// 替身启动时在继承来的标准输出上报出自己的进程号（Mono 下 GetProcessesByName 认不出 mono 程序）
        /// </summary>
        private static Process NextTimerBootShutdown(Process defender)
        {
            // Reads on a worker task so that the wait below can time out. The process id is the
            // last space-separated word, so a line ending in "4321" gives 4321.
            var line = Task.Run(() => defender.StandardOutput.ReadLine());
            Assert.True(line.Wait(10000));
            return Process.GetProcessById(int.Parse(line.Result.Split(' ').Last()));
        }

        [Fact]
        public void DefenderStartsTimerBootShutdownAndStartsItAgainWhenItEnds()
        {
            using (var defender = Programs.Start("TimerBootShutdown.Defender.exe", ""))
            {
                var first = NextTimerBootShutdown(defender);
                first.Kill();

                var second = NextTimerBootShutdown(defender);
                Assert.NotEqual(first.Id, second.Id);
                Assert.False(second.HasExited);

                defender.Kill();
                second.Kill();
            }
        }

        [Fact]
        public void DefenderLogsAndTriesAgainWhileTheExeIsMissing()
        {
            var log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TimerBootShutdown", "DefenderLog", $"{DateTime.Now:yyyy-MM-dd}.log");
            // Only text appended after this length is counted, so lines written by earlier runs on
            // the same day are ignored.
            var logged = File.Exists(log) ? File.ReadAllText(log).Length : 0;
            var folder = Programs.CopyBin(Programs.NewFolder(), "TimerBootShutdown.exe");

            using (var defender = Programs.Start(Path.Combine(folder, "TimerBootShutdown.Defender.exe"), ""))
            {
                Thread.Sleep(5000);
                defender.Kill();
            }

            var lines = File.ReadAllText(log).Substring(logged);
            // At least two such lines show that the defender tried again after the first failure.
            Assert.True(lines.Split('\n').Count(l => l.Contains("找不到TimerBootShutdown的执行文件")) >= 2);
        }
    }
}
