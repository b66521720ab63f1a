/*
 * A static entry point that builds a layered configuration from up to three sources and sends
 * reads and writes to them. Init checks each ConfigInfo field and creates a LocalConfig and a
 * CustomConfig for valid absolute file paths that have a default section, and a RemoteConfig for a
 * non-empty module name. It adds each source to an AppReadableConfig, which reads them in priority
 * order. The two file sources are also registered by Guid in a dictionary, so a write can target
 * one file. Every read and write first requires Init to have completed, and each logs the key and
 * the result.
 */
using System;
using System.Collections.Generic;

namespace Win.AppConfig
{
    public class AppConfig
    {
        /// <summary>
        /// These fixed Guids are the keys under which Init registers the local and custom file
        /// sources. Callers pass them to SetSettingValue to choose which file is written.
        /// </summary>
        public class ConfigGuid
        {

            /// <summary>
            /// 用户本地存储配置的唯一标识
            /// </summary>
            public static readonly Guid LocalConfigGuid = new Guid("2b2fd8d4-991b-4d1e-ab9e-5e73363338ba");

            /// <summary>
            /// 定制化配置的唯一标识
            /// </summary>
            public static readonly Guid CustomConfigGuid = new Guid("f974a036-b91e-4e0b-b970-01abfaf658f6");

        }

        #region Methods

        /// <summary>
        /// 初始化AppConfig,整个程序初始化时调用一次，否则抛出异常
        /// </summary>
        public static void Init(ConfigInfo configInfo)
        {
            if (configInfo == null)
            {
                throw new ArgumentNullException("configInfo");
            }

            // Logging is started only when it is not already initialized, and it writes to the
            // roaming application data folder, so a host that set up logging first keeps its own
            // settings.
            if (!Cvte.IO.Log.IsInitialized)
            {
                Cvte.IO.Log.Init(new Cvte.IO.LogInitInfo()
                {
                    LogFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                });
            }

            Cvte.IO.Log.Info("AppConfig执行Init方法，参数为：ModuleName:" + configInfo.ModuleName + ",LocalConfigPath:" + configInfo.LocalConfigPath + ",DefaultLocalConfigSection:" + configInfo.DefaultLocalConfigSection+ ",CustomConfigPath:" + configInfo.CustomConfigPath + ",DefaultCustomConfigSection:" + configInfo.DefaultCustomConfigSection);

            var readableConfigs = new List<IReadableConfig>();
            _guidDic = new Dictionary<Guid, IWritableConfig>();
            // A path is accepted only when it parses as an absolute file URI and a default section
            // is given. For example, a relative "config.ini" or an empty section skips that source
            // without error, and the source then takes no part in reads or writes.
            if (!string.IsNullOrEmpty(configInfo.LocalConfigPath)
                && Uri.TryCreate(configInfo.LocalConfigPath, UriKind.Absolute, out var localUri) && localUri.IsFile
                && !string.IsNullOrEmpty(configInfo.DefaultLocalConfigSection))
            {
                var localConfig = new LocalConfig(configInfo.LocalConfigPath, configInfo.DefaultLocalConfigSection);
                readableConfigs.Add(localConfig);
                // Registering the source by Guid is what lets SetSettingValue write to this file.
                _guidDic.Add(ConfigGuid.LocalConfigGuid, localConfig);
            }

            if (!string.IsNullOrEmpty(configInfo.CustomConfigPath)
                && Uri.TryCreate(configInfo.CustomConfigPath, UriKind.Absolute, out var customUri) && customUri.IsFile
                && !string.IsNullOrEmpty(configInfo.DefaultCustomConfigSection))
            {
                var customConfig = new CustomConfig(configInfo.CustomConfigPath, configInfo.DefaultCustomConfigSection);
                readableConfigs.Add(customConfig);
                _guidDic.Add(ConfigGuid.CustomConfigGuid, customConfig);
            }

            // The module source is read-only. It is added to the reader but not to the Guid
            // dictionary, so it cannot be written through this class.
            if (!string.IsNullOrEmpty(configInfo.ModuleName))
            {
                var remoteConfig = new RemoteConfig(configInfo.ModuleName);
                readableConfigs.Add(remoteConfig);
            }

            // The reader and the dictionary are replaced on each call to Init, so sources from an
            // earlier call, or sources added by AddConfig, do not carry over.
            _appReadableConfig = new AppReadableConfig();
            foreach (var readableConfig in readableConfigs)
            {
                if (readableConfig == null)
                {
                    throw new ArgumentNullException("readableConfig");
                }
                _appReadableConfig.AddConfig(readableConfig);
            }
            // If a first call throws above, this flag stays false, so reads and writes keep
            // failing in CheckAlreadyInit.
            _isInit = true;

            Cvte.IO.Log.Info("AppConfig初始化成功");
        }

        /// <summary>
        /// 添加配置项
        /// </summary>
        /// <param name="newConfig">新的配置项</param>
        public static void AddConfig(ConfigBase newConfig)
        {
            // Precondition: Init has run, because the reader and the dictionary are created there.
            // An empty Guid is rejected together with null.
            if (newConfig == null || newConfig.Id == default(Guid))
            {
                throw new ArgumentNullException("newConfig");
            }

            if (_guidDic.ContainsKey(newConfig.Id))
            {
                throw new InvalidOperationException("此Id已被占用");
            }
            // The reader is updated first, so a duplicate priority throws before the dictionary
            // entry is made and both collections stay unchanged. The built-in priorities 5, 10 and
            // 15 are already taken.
            _appReadableConfig.AddConfig(newConfig);
            _guidDic.Add(newConfig.Id, newConfig);

            Cvte.IO.Log.Info(string.Format("成功添加配置项：{0}", newConfig.Id));
        }

        /// <summary>
        /// 获取Setting配置值
        /// </summary>
        /// <typeparam name="T">期望的数据类型</typeparam>
        /// <param name="key">配置项的key</param>
        /// <param name="defaultValue">未找到匹配结果时，返回的默认值</param>
        /// <returns>返回期望类型的实际值，。未找到匹配则返回默认值defaultValue</returns>
        public static T GetSettingValue<T>(string key, T defaultValue)
        {
            // Each source's default section is tried from highest priority down. For example, a
            // key present in both the local file (priority 10) and the custom file (priority 5)
            // returns the local value.
            CheckAlreadyInit();

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException();
            }

            var returnValue = _appReadableConfig.GetSettingValue(key, defaultValue);

            Cvte.IO.Log.Info(string.Format("AppConfig读取key:{0},返回结果为{1}", key, returnValue));

            return returnValue;
        }

        /// <summary>
        /// 获取特定section下的Setting设置值
        /// </summary>
        /// <typeparam name="T">期望的数据类型</typeparam>
        /// <param name="key">配置项的key</param>
        /// <param name="defaultValue">未找到匹配结果时，返回的默认值</param>
        /// <param name="section">配置项所在的section名称</param>
        /// <returns>返回期望类型的实际值，。未找到匹配则返回默认值defaultValue</returns>
        public static T GetSettingValue<T>(string key, T defaultValue, string section)
        {
            CheckAlreadyInit();

            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(section))
            {
                throw new ArgumentNullException();
            }

            // Every source is asked for this section, but the module source's implementation
            // ignores the section argument.
            var returnValue = _appReadableConfig.GetSettingValue(key, defaultValue, section);

            Cvte.IO.Log.Info(string.Format("AppConfig读取key:{0},返回结果为{1}", key, returnValue));

            return returnValue;
        }

        /// <summary>
        /// 获取Resource资源值
        /// </summary>
        /// <param name="key">key值</param>
        /// <returns>返回与此key相关的值，如果找不到返回空字符串</returns>
        public static string GetResourceValue(string key)
        {
            CheckAlreadyInit();

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException();
            }

            // Only the module source can supply a resource here, because the file sources always
            // report not found. Without it, the result is an empty string.
            var returnValue = _appReadableConfig.GetResourceValue(key);

            Cvte.IO.Log.Info("AppConfig读取key:" + key +",返回结果为" + returnValue);

            return returnValue;
        }

        /// <summary>
        /// 将key/value对写入guid对应的配置文件里的Section下的按键中
        /// </summary>
        /// <typeparam name="T">键值的数据类型</typeparam>
        /// <param name="guid">配置项的唯一标识</param>
        /// <param name="key">配置项的key</param>
        /// <param name="value">配置项的value</param>
        /// <param name="section">配置项所属的section</param>
        public static void SetSettingValue<T>(Guid guid, string key, T value, string section)
        {
            CheckAlreadyInit();

            // Guid.Empty or a null or empty key or section raises ArgumentNullException. A Guid
            // not registered by Init or AddConfig raises ArgumentOutOfRangeException.
            if (guid == Guid.Empty || string.IsNullOrEmpty(key) || string.IsNullOrEmpty(section))
            {
                throw new ArgumentNullException();
            }

            if (!_guidDic.ContainsKey(guid))
            {
                throw new ArgumentOutOfRangeException();
            }

            // Every registered entry is a ConfigBase, so the value reaches the file as its
            // ToString text. Null is written as an empty string, which a later read treats as not
            // found.
            _guidDic[guid].SetSettingValue(key, value, section);

            Cvte.IO.Log.Info(string.Format("AppConfig写入configGuid:{0},key:{1},value:{2},section:{3}", guid, key, value, section));

        }

        /// <summary>
        /// 将key/value对写入guid对应的配置文件里的Setting Section的按键中
        /// </summary>
        /// <typeparam name="T">键值的数据类型</typeparam>
        /// <param name="guid">配置项的唯一标识</param>
        /// <param name="key">配置项的key</param>
        /// <param name="value">配置项的value</param>
        public static void SetSettingValue<T>(Guid guid, string key, T value)
        {
            CheckAlreadyInit();

            if (guid == Guid.Empty || string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException();
            }

            if (!_guidDic.ContainsKey(guid))
            {
                throw new ArgumentOutOfRangeException();
            }

            // Writes to the default section that the source was built with.
            _guidDic[guid].SetSettingValue(key, value);

            Cvte.IO.Log.Info(string.Format("AppConfig写入configGuid:{0},key:{1},value:{2},section为默认", guid, key, value));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Every read and write calls this first, so each fails with InvalidOperationException
        /// until Init has completed.
        /// </summary>
        private static void CheckAlreadyInit()
        {
            if (!_isInit)
            {
                throw new InvalidOperationException("Please Call Init Method");
            }
        }

        #endregion

        #region Fields

        private static AppReadableConfig _appReadableConfig;
        /// <summary>
        /// Holds only the writable file sources, keyed by their Id. The module source is never
        /// stored here.
        /// </summary>
        private static Dictionary<Guid, IWritableConfig> _guidDic;
        private static bool _isInit;
        #endregion
    }
}
