// 替身：TimerBootShutdown.exe，WPF 写的主程序（不在这份代码里，这里也不重写）。
// 只为让 TimerBootShutdown.Defender 有东西可守护：启动后一直开着，直到被关掉。
using System;
using System.Diagnostics;
using System.Threading;

namespace TimerBootShutdown
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            Console.WriteLine($"TimerBootShutdown 替身已启动，进程 {Process.GetCurrentProcess().Id}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
