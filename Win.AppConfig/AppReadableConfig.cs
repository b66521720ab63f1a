/*
 * Merges several configuration sources into one lookup in which the source with the highest
 * Priority answers first. Sources are kept in a SortedList keyed by priority with a reversed
 * comparer, so iterating Values goes from largest to smallest. Each read method returns the first
 * source that reports success, and otherwise falls back to the caller's default or an empty
 * string.
 */
using System;
using System.Collections.Generic;

namespace Win.AppConfig
{
    internal class AppReadableConfig
    {
        /// <summary>
        /// Negating the natural comparison sorts the keys in descending order. With the built-in
        /// sources, the order is 15 (module), 10 (local), 5 (custom).
        /// </summary>
        internal class ReadableConfigComparer : IComparer<int>
        {
            public int Compare(int x, int y)
            {
                return (-x.CompareTo(y));
            }
        }

        private readonly SortedList<int, IReadableConfig> _readableConfigs =
           new SortedList<int, IReadableConfig>(new ReadableConfigComparer());

        /// <summary>
        /// 添加指定的配置项
        /// </summary>
        /// <param name="readableConfig">指定的配置项</param>
        public void AddConfig(IReadableConfig readableConfig)
        {
            if (readableConfig == null)
            {
                throw new ArgumentNullException("readableConfig");
            }

            // Priority doubles as the list key, so two sources with the same priority cannot
            // coexist.
            if (_readableConfigs.ContainsKey(readableConfig.Priority))
            {
                throw new InvalidOperationException("具有相同的优先级");
            }

            _readableConfigs.Add(readableConfig.Priority, readableConfig);
        }


        /// <summary>
        /// 获取AppSetting配置值
        /// </summary>
        /// <typeparam name="T">期望的数据类型</typeparam>
        /// <param name="key">配置项名称</param>
        /// <param name="defaultValue">未找到匹配结果时，返回的默认值</param>
        /// <returns>返回期望的数据类型实际值。</returns>
        public T GetSettingValue<T>(string key, T defaultValue)
        {
            foreach (IReadableConfig readableConfig in _readableConfigs.Values)
            {
                T returnValue;
                // A false result moves on to the next lower priority, and that source's out value
                // is discarded.
                if (readableConfig.TryGetSettingValue(key, defaultValue, out returnValue))
                {
                    return returnValue;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// 获取AppSetting中的配置项，按照配置文件优先级排序
        /// </summary>
        /// <typeparam name="T">期望的数据类型</typeparam>
        /// <param name="key">AppSetting中的key</param>
        /// <param name="defaultValue">未在配置中发现key对应value时返回此默认值</param>
        /// <param name="section">配置项所在的section名称</param>
        /// <returns>返回期望的数据类型实际值。</returns>
        public T GetSettingValue<T>(string key, T defaultValue, string section)
        {

            foreach (IReadableConfig readableConfig in _readableConfigs.Values)
            {
                T returnValue;
                if (readableConfig.TryGetSettingValue(key, section, defaultValue, out returnValue))
                {
                    return returnValue;
                }
            }

            return defaultValue;
        }


        /// <summary>
        /// 获取Resource资源
        /// </summary>
        /// <param name="key">key值</param>
        /// <returns>返回与此key相关的值，如果找不到返回空字符串</returns>
        public string GetResourceValue(string key)
        {
            // Each source overwrites returnValue through its out parameter, so when none succeeds
            // the result is whatever the last source wrote. The shown sources all write an empty
            // string, and with no sources the initial empty string is returned.
            string returnValue = string.Empty;

            foreach (IReadableConfig readableConfig in _readableConfigs.Values)
            {
                if (readableConfig.TryGetResourceValue(key, out returnValue))
                {
                    break;
                }
            }

            return returnValue;
        }
    }
}
