using System;

namespace UpdateService
{
    /// <summary>
    /// 日志接口
    /// </summary>
    public interface ILog
    {
        /// <summary>
        ///  错误日志
        /// </summary>
        /// <param name="errorDescription"></param>
        /// <param name="e"></param>
        void Error(string errorDescription, Exception e = null);

        /// <summary>
        /// 消息日志
        /// </summary>
        /// <param name="infoDescription"></param>
        void Info(string infoDescription);
            
        /// <summary>
        /// 轮寻日志
        /// </summary>
        /// <param name="pollDescription"></param>
        /// <param name="e"></param>
        void Poll(string pollDescription, Exception e = null);
    }
}
