namespace UpdateService
{
    /// <summary>
    /// 升级服务安装 下载 的状态
    /// Executing--正在执行
    /// Succeed--执行成功
    /// Failed--执行失败
    /// </summary>
    public enum ActionState
    {
        /// <summary>
        /// Explicit values keep these numbers fixed even if members are reordered or added.
        /// </summary>
        Executing = 0,
        Succeed   = 1,
        Failed    = 2
    }

    /// <summary>
    /// 升级服务安装 下载 的类型
    /// None -- 无操作
    /// Download -- 下载
    /// Install -- 安装
    /// </summary>
    public enum ActionType
    {
        None = 0,
        Download = 1,
        Install  = 2
    }
}
