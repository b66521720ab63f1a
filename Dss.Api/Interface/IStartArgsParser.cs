namespace Dss.Api.Interface
{
    /// <summary>
    /// Get returns a StartArgs whose Next and Take walk the following arguments.
    /// </summary>
    public interface IStartArgsParser
    {
        /// <summary>
        /// 是否包含指定的参数
        /// </summary>
        bool Has(string argumentName);

        /// <summary>
        /// 获取指定的参数
        /// </summary>
        StartArgs Get(string argumentName);
    }
}
