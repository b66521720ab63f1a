using System;

namespace Win.AppConfig
{
    /// <summary>
    /// 配置文件内容写入接口
    /// </summary>
    public interface IWritableConfig
    {
        /// <summary>
        /// ConfigBase subclasses return a fixed ConfigGuid value, one per config kind. The
        /// section-less SetSettingValue overload writes to the default section given to ConfigBase.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// 将key/value对写入配置文件里的Setting Section下
        /// </summary>
        /// <typeparam name="T">value的数据类型</typeparam>
        /// <param name="key">配置项key</param>
        /// <param name="value">配置项value</param>
        void SetSettingValue<T>(string key, T value);

        /// <summary>
        /// 将key/value对写入配置文件里特定的Section下
        /// </summary>
        /// <typeparam name="T">value的数据类型</typeparam>
        /// <param name="key">配置项key</param>
        /// <param name="value">配置项value</param>
        /// <param name="section">配置项Section</param>
        void SetSettingValue<T>(string key, T value, string section);
        
    }
}
