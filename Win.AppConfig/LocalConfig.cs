/*
 * A file source with priority 10, above the custom file and below the module source, registered
 * under LocalConfigGuid so SetSettingValue can target it.
 */
using System;

namespace Win.AppConfig
{
    /// <summary>
    /// 本地存储的配置文件读写实例
    /// </summary>
    internal class LocalConfig : ConfigBase
    {
        public override int Priority { get; } = 10;

        public override Guid Id { get; } = AppConfig.ConfigGuid.LocalConfigGuid;

        public LocalConfig(string configFilePath, string sectionName)
            : base(configFilePath, sectionName)
        {
        }
    }
}
