/*
 * Routes each log call to one of three sinks, chosen again on every call. The first is a logger
 * passed to SetLogger; if none was set, it uses the global Log once that is initialized; otherwise
 * it uses an InternalLog created lazily and kept in _log.
 */
using System;
using Cvte.IO;

namespace UpdateService
{
    public static class UpdaterLog
    {
        private static ILog _log;
        /// <summary>
        /// Set only by SetLogger; once true, every call goes to _log, even if Log becomes
        /// initialized later.
        /// </summary>
        private static bool _isSetted;

        public static void SetLogger(ILog log)
        {
            _log = log;
            _isSetted = true;
        }

        public static void Info(string message)
        {
            if (_isSetted)
            {
                _log.Info(message);
                return;
            }

            if (Log.IsInitialized)
            {
                Log.Info(message);
                return;
            }

            // The fallback is created on first need and then reused. Because Log is checked before
            // it, the fallback stops getting messages as soon as Log is initialized.
            _log ??= new InternalLog();

            _log.Info(message);
        }

        public static void Error(string message, Exception exception = null)
        {
            if (_isSetted)
            {
                _log.Error(message, exception);
                return;
            }
            if (Log.IsInitialized)
            {
                Log.Error(message, exception);
                return;
            }
            _log ??= new InternalLog();
            _log.Error(message, exception);
        }

        public static void Poll(string message, Exception exception = null)
        {
            if (_isSetted)
            {
                _log.Poll(message, exception);
                return;
            }
            if (Log.IsInitialized)
            {
                Log.Poll(message, exception);
                return;
            }
            _log ??= new InternalLog();
            _log.Poll(message, exception);
        }
    }
}
