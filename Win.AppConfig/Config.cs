/*
 * Binds one file path to the static ConfigSetting helpers, so callers pass only the key, section
 * and value. The path must be non-empty; it is stored unchanged and used on every read and write.
 */
namespace Win.AppConfig
{
    internal class Config
    {

        private readonly string _path;

        public Config(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new System.ArgumentNullException("path");
            }

            _path = path;
        }

        public void SetSettingValue<T>(string key, T value, string section)
        {
            ConfigSetting.SetSettingValue(key, value, section, _path);
        }

        public bool TryGetSettingValue<T>(string key, string section, T defaultValue, out T returnValue)
        {
            return ConfigSetting.TryGetSettingValue(key, section, _path, defaultValue, out returnValue);
        }
    }
}
