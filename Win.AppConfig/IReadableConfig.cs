namespace Win.AppConfig
{
    /// <summary>
    /// 读取配置文件接口
    /// </summary>
    public interface IReadableConfig
    {
        /// <summary>
        /// 优先级，数值越大，优先级越高
        /// </summary>
        int Priority { get;}


        /// <summary>
        ///  获取Setting配置文件项
        /// </summary>
        /// <typeparam name="T">配置项的数据类型</typeparam>
        /// <param name="key">配置项key</param>
        /// <param name="defaultValue">未找到匹配项时返回的默认值</param>
        /// <param name="returnValue">如果成功找到匹配项，则此变量被赋值</param>
        /// <returns>如果找到配置项则返回true,否则返回false</returns>
        bool TryGetSettingValue<T>(string key, T defaultValue, out T returnValue);


        /// <summary>
        /// 获取特定section下的Setting配置文件项
        /// </summary>
        /// <typeparam name="T">配置项的数据类型</typeparam>
        /// <param name="key">配置项key</param>
        /// <param name="section">配置项section</param>
        /// <param name="defaultValue">未找到匹配项时返回的默认值</param>
        /// <param name="returnValue">如果成功找到匹配项，则此变量被赋值</param>
        /// <returns>如果找到配置项则返回true,否则返回false</returns>
        bool TryGetSettingValue<T>(string key, string section, T defaultValue, out T returnValue);

        /// <summary>
        /// 获取资源配置文件项
        /// </summary>
        /// <param name="key">key值</param>
        /// <param name="returnValue">key值对应的相关值.如果没有找到则返回String.Empty</param>
        /// <returns>如果找到配置项则返回true，否则返回false</returns>
        bool TryGetResourceValue(string key, out string returnValue);
    }
}
