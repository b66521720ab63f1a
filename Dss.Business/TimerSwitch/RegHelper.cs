/*
 * Creates a registry key on a thread-pool task that the caller can await; the text before the
 * first colon picks the hive.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Dss.Business.TimerSwitch
{
    public static class RegHelper
    {
        /// <summary>
        /// 创建注册表路径，路径形如 hklm:SOFTWARE\... 或 hkcu:SOFTWARE\...
        /// </summary>
        public static Task CreateRegPath(string regPath)
        {
            return Task.Run(() =>
            {
                var index = regPath.IndexOf(':');
                // Only "hkcu", in any letter case, selects HKEY_CURRENT_USER; every other prefix,
                // such as "hklm", goes to HKEY_LOCAL_MACHINE.
                var hive = regPath.Substring(0, index).ToLowerInvariant() == "hkcu" ? Registry.CurrentUser : Registry.LocalMachine;
                hive.CreateSubKey(regPath.Substring(index + 1))?.Dispose();
            });
        }
    }
}
