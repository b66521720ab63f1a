/*
 * Reads the device's hardware generation from application settings. The static constructor
 * registers a module name, a bundled custom config file and a per-user local config file with
 * AppConfig, all under one section. This means AppConfig is already initialised by the time
 * GetDeviceType first runs.
 */
using System;
using System.IO;
using Cvte.IO;
using Win.AppConfig;

namespace Dss.Business.DeviceVersion
{
    /// <summary>
    /// 配置管理器
    /// </summary>
    public class ConfigManager
    {
        private const string ModuleName = "com.cvte.sollevo.timerbootshutdown";

        /// <summary>
        /// 定制配置文件
        /// </summary>
        private static readonly string CustomConfigPath =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Config", "custom.config");

        /// <summary>
        /// 本地配置文件
        /// </summary>
        private static readonly string LocalConfigPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "TimerBootShutdown", "Config", "app.config");

        private const string DeviceType = "device_type";

        static ConfigManager()
        {
            AppConfig.Init(new ConfigInfo()
            {
                ModuleName = ModuleName,
                CustomConfigPath = CustomConfigPath,
                DefaultCustomConfigSection = Section,
                LocalConfigPath = LocalConfigPath,
                DefaultLocalConfigSection = Section
            });
        }

        /// <summary>
        /// Although declared after the static constructor, this initializer runs before the
        /// constructor's body, so Section is already set when it is passed to AppConfig.Init.
        /// </summary>
        private static readonly string Section = "TimerBootShutdown";

        public static DeviceType GetDeviceType()
        {
            // A missing setting yields "V5". Enum.TryParse is case-sensitive here and also accepts
            // numeric text, so "1" gives V3.
            var type = AppConfig.GetSettingValue<string>(DeviceType, "V5");
            if (!Enum.TryParse<DeviceType>(type, out var result))
            {
                Log.Error($"无法将 {type} 转换为硬件架构枚举，默认为五代机……");
                return Dss.Business.DeviceVersion.DeviceType.V5;
            }
            Log.Info($"读取到当前硬件架构配置为 {type}……");
            return result;
        }
    }
}
