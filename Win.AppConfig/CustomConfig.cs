/*
 * A file source with priority 5, the lowest of the built-in sources, registered under
 * CustomConfigGuid, so local and module values override it on reads.
 */
using System;

namespace Win.AppConfig
{
    /// <summary>
    /// 定制化配置文件读写实例
    /// </summary>
    internal class CustomConfig : ConfigBase
    {
        public override int Priority { get; } = 5;

        public override Guid Id { get; } = AppConfig.ConfigGuid.CustomConfigGuid;

        public CustomConfig(string configFilePath, string sectionName)
            : base(configFilePath, sectionName)
        {
        }
    }
}
