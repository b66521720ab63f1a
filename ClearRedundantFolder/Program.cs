/*
 * Command-line entry point that logs into a new GUID-named folder under the temp directory. It
 * takes the root path and version from the first two arguments, runs the cleanup, and logs any
 * exception instead of rethrowing it.
 */
using System;
using System.IO;
using Cvte.IO;

namespace ClearRedundantFolder
{
    class Program
    {
        /// <summary>
        /// 传入该进程的参数，个数为2，第一个为文件夹根目录，第二个为当前版本号
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            Log.Init(new LogInitInfo()
            {
                LogFolder =
                    Path.Combine(Path.GetTempPath(), nameof(ClearRedundantFolder), $"Log_{Guid.NewGuid():N}"),
                AppVersion = "1.0.0",
            });

            // Fewer than two arguments ends the run after a log entry; any extra arguments are
            // ignored.
            if (args.Length <= 1)
            {
                Log.Error("参数个数<=1,直接退出");
                return;
            }

            string rootPath = args[0];
            Log.Info("获取到的文件夹路径为：" + rootPath);
            string versionCode = args[1];
            Log.Info("获取到的版本号是:" + versionCode);
            try
            {
                Log.Info("开始删除多余的文件夹");
                DirectoryHelper.ClearUpDir(rootPath,versionCode);
                Log.Info("结束删除多余的文件夹");
            }
            catch (Exception e)
            {
                Log.Error($"删除旧版本文件夹出现异常:{e}");
            }
        }
    }
}
