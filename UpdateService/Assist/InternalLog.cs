/*
 * Adapts ILog onto the imported Logger, which the constructor builds once with console logging
 * switched on. Error, Info and Poll pass their arguments straight through. UpdaterLog creates one
 * of these as its last fallback.
 */
using System;
using Cvte.IO;
using Logger = Cvte.IO.Logger;

namespace UpdateService
{
    class InternalLog: ILog {
        public InternalLog()
        {
            _logger = new Logger(new LogInitInfo {IsUseConsoleLog = true});
        }

        public void Error(string errorDescription, Exception e = null)
        {
            _logger.Error(errorDescription, e);
        }

        public void Info(string infoDescription)
        {
            _logger.Info(infoDescription);
        }

        public void Poll(string message, Exception exception = null)
        {
            _logger.Poll(message, exception);
        }

        private readonly Logger _logger;
    }
}
