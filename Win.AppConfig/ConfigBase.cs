/*
 * A base for file-backed sources that both read and write a settings file through a Config. The
 * constructor fixes a default section that the overloads without a section argument use, and
 * derived classes supply Id and Priority. Resource lookups always report not found, so file
 * sources serve settings only.
 */
using System;

namespace Win.AppConfig
{
    /// <summary>
    /// 读写配置文件接口
    /// </summary>
    public abstract class ConfigBase : IReadableConfig, IWritableConfig
    {
        private readonly Config _appConfig;
        private readonly string _defaultSection;

        protected ConfigBase(string configFilePath, string sectionName)
        {
            // Only null is rejected here; an empty section name is accepted.
            if (sectionName == null)
            {
                throw new ArgumentNullException("sectionName");
            }

            _defaultSection = sectionName;
            // A relative path makes the Uri constructor throw UriFormatException, and an absolute
            // URI that is not a file throws ArgumentException below.
            var uri = new Uri(configFilePath);
            if (!uri.IsFile)
            {
                throw new ArgumentException("configFilePath");
            }

            _appConfig = new Config(configFilePath);
        }

        public abstract Guid Id { get; }


        public abstract int Priority { get; }

        public bool TryGetSettingValue<T>(string key, T defaultValue, out T returnValue)
        {
            return _appConfig.TryGetSettingValue(key, _defaultSection, defaultValue, out returnValue);
        }

        public bool TryGetSettingValue<T>(string key, string section, T defaultValue, out T returnValue)
        {
            return _appConfig.TryGetSettingValue(key, section, defaultValue, out returnValue);
        }


        public bool TryGetResourceValue(string key, out string returnValue)
        {
            returnValue = string.Empty;
            return false;
        }

        public void SetSettingValue<T>(string key, T value)
        {
            _appConfig.SetSettingValue(key, value, _defaultSection);
        }

        public void SetSettingValue<T>(string key, T value, string section)
        {
            _appConfig.SetSettingValue(key, value, section);
        }
    }
}
