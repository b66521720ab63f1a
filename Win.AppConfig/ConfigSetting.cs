/*
 * Reads and writes single values in a settings file by key and section, converting between text
 * and the requested type. On a read, an empty or missing value raises ValueNotFoundException,
 * which is caught so callers see false along with the default value. Any other failure is logged
 * before false is returned.
 */
using System.IO;
using System;

namespace Win.AppConfig
{
    /// <summary>
    /// ConfigSetting for private usage only.
    /// </summary>
    internal static class ConfigSetting
    {
        public static bool TryGetSettingValue<T>(string key,
    string section, string path, T defaultValue, out T returnValue)
        {
            // This is set before the try block so that every false result still hands back the
            // default.
            returnValue = defaultValue;

            try
            {
                returnValue = GetSettingValue<T>(key, section, path);
                return true;

            }
            catch (ValueNotFoundException)
            {

                return false;

            }
            catch (Exception ex)
            {

                Cvte.IO.Log.Error(string.Format("尝试读取配置文件路径Path:{0},Section:{1},Key:{2},失败:{3}", path, section, key, ex));
                return false;

            }
        }

        private static T GetSettingValue<T>(
            string key,
            string section,
            string path)
        {
            string strValue = ConfigUtility.Read(section, key, path);
            if (string.IsNullOrEmpty(strValue))
            {
                throw new ValueNotFoundException();
            }

            // Convert.ChangeType parses the text; for example, "42" with T as int gives 42. Text
            // such as "abc" throws FormatException, which the caller logs and turns into false.
            return (T)Convert.ChangeType(strValue, typeof(T));
        }

        private static void SetSettingValue<T>(
            string key,
            T value,
            Func<T, string> convertFunc,
            string section,
            string path)
        {
            // DirectoryInfo on the file path gives its containing folder, which is created if
            // missing so the write is not stopped by an absent directory.
            var parent = new DirectoryInfo(path).Parent;
            if (null != parent && !parent.Exists)
            {
                Directory.CreateDirectory(parent.FullName);
            }

            ConfigUtility.Write(section, key, convertFunc(value), path);
        }


        public static void SetSettingValue<T>(
            string key,
            T value,
            string section,
            string path)
        {
            // A null value becomes an empty string, which a later read treats as not found.
            SetSettingValue(
                key,
                value,
                valueToConvert => valueToConvert?.ToString() ?? string.Empty,
                section,
                path);
        }

    }
}
