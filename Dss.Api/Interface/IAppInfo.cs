namespace Dss.Api.Interface
{
    /// <summary>
    /// 应用信息服务。
    /// </summary>
    public interface IAppInfo
    {
    }
}
