/*
 * Starts the MDA client, then runs the four checks in a fixed order and waits for Enter so the
 * output stays visible.
 */
using System;
using SOLLEVO.MDA.Communication.MdaClient;

namespace IssueAnalyzer
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("此工具的使用时机，设置完定时开机后");

            // An exception from Init or a registry check skips the remaining checks, but the
            // finishing message still prints.
            try
            {
                MdaClient.Init("com.cvte.sollevo.IssueAnalyzer");
                AnalyzerUtil.RegRelated();
                AnalyzerUtil.RtcRelated();
                AnalyzerUtil.PowerRelated().Wait();
                AnalyzerUtil.BiosRelated();
            }
            catch (Exception e)
            {
                Console.WriteLine($"分析定时开机出现异常, {e}");
            }

            Console.WriteLine("分析完毕");
            Console.ReadLine();
        }
    }
}
