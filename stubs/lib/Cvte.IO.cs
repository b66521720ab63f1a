// 替身：Cvte.IO（CVTE 内部日志库，无公开包）。只实现本项目调用到的成员：
// 带时间戳的日志行写入 LogFolder 下的文件，IsUseConsoleLog 时同时写到控制台。
using System;
using System.IO;

namespace Cvte.IO
{
    public class LogInitInfo
    {
        public string LogFolder { get; set; }

        public string AppVersion { get; set; }

        public bool IsUseConsoleLog { get; set; }
    }

    public class Logger
    {
        private static readonly object Locker = new object();
        private readonly LogInitInfo _info;

        public Logger(LogInitInfo info)
        {
            _info = info ?? throw new ArgumentNullException(nameof(info));
            if (!string.IsNullOrEmpty(info.LogFolder))
            {
                Directory.CreateDirectory(info.LogFolder);
            }
        }

        public void Info(string message)
        {
            Write("INFO", message, null);
        }

        public void Error(string message, Exception exception = null)
        {
            Write("ERROR", message, exception);
        }

        public void Poll(string message, Exception exception = null)
        {
            Write("POLL", message, exception);
        }

        private void Write(string level, string message, Exception exception)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
            if (exception != null)
            {
                line += Environment.NewLine + exception;
            }

            lock (Locker)
            {
                if (_info.IsUseConsoleLog)
                {
                    Console.WriteLine(line);
                }

                if (!string.IsNullOrEmpty(_info.LogFolder))
                {
                    var file = Path.Combine(_info.LogFolder, $"{DateTime.Now:yyyy-MM-dd}.log");
                    File.AppendAllText(file, line + Environment.NewLine);
                }
            }
        }
    }

    public static class Log
    {
        private static Logger _logger;

        public static bool IsInitialized => _logger != null;

        public static void Init(LogInitInfo info)
        {
            _logger = new Logger(info);
        }

        public static void Info(string message)
        {
            _logger?.Info(message);
        }

        public static void Info(Exception exception)
        {
            _logger?.Info(exception.ToString());
        }

        public static void Error(string message, Exception exception = null)
        {
            _logger?.Error(message, exception);
        }

        public static void Error(Exception exception)
        {
            _logger?.Error(exception.ToString());
        }

        public static void Poll(string message, Exception exception = null)
        {
            _logger?.Poll(message, exception);
        }
    }
}
