/*
 * Looks up a setting in the loaded MCI module and converts its string to T, e.g. "42" to 42; any
 * miss leaves the given default and returns false.
 */
using System;

namespace Win.AppConfig
{
    internal partial class RemoteConfig
    {
        public bool TryGetSettingValue<T>(string key, T defaultValue, out T returnValue)
        {
            returnValue = defaultValue;
            if (!_isMciLoaded || !_mciModuleReader.Contains(key))
            {
                return false;
            }

            // When Convert.ChangeType can't turn the string into T, such as "abc" for int, it
            // throws; returnValue keeps the default and the method returns false.
            try
            {
                returnValue = (T)Convert.ChangeType(_mciModuleReader.GetString(key, string.Empty), typeof(T));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
