/*
 * Sets up logging, registers the app path, config and start-argument parser in the shared
 * container, then runs a timed-shutdown session until Enter is pressed.
 */
using System;
using Cvte.Composition;
using Cvte.IO;
using Dss.Api.Interface;
using Dss.Business.Implement;
using Dss.Business.TimerSwitch;

namespace DssExample
{
    /// <summary>
    /// Dss.Api 与 Dss.Business 示例：做宿主的那一份工作，登记服务，启动定时关机直到回车
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            var appPath = new AppPath("SOLLEVO", "TimerBootShutdown");
            Log.Init(new LogInitInfo { LogFolder = appPath.LogFolder, IsUseConsoleLog = true });
            // These registrations happen before StartSession so they are in place when the session
            // begins.
            Container.Current.Register<IAppPath>(appPath);
            Container.Current.Register<IConfig>(new Config(appPath.AppConfig));
            Container.Current.Register<IStartArgsParser>(new StartArgsParser());

            TimingShutdownAction.StartSession();
            Console.WriteLine("定时关机已启动，按回车结束");
            Console.ReadLine();
            TimingShutdownAction.EndSession();
        }
    }
}
