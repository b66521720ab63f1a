using System;
using UpdateService;

namespace UpdateServiceExample
{
    /// <summary>
    /// UpdateService 示例：mono bin/UpdateServiceExample.exe 应用名 应用Key 版本号，自动更新直到回车
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            new AutoUpdater(args[0], args[1], args[2]).Start();
            Console.WriteLine("自动更新已启动，按回车结束");
            Console.ReadLine();
        }
    }
}
