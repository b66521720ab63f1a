/*
 * Finds the port of the local update service. It reads an integer "port" value from the 32-bit
 * registry view, first under LocalMachine and then under CurrentUser, and returns it as text. An
 * empty string means neither hive had a usable value, and UpdateService then uses its default
 * port.
 */
using System;
using Microsoft.Win32;

namespace UpdateService
{
    internal static class PortHelper
    {
        private const string DefaultPortPath = @"SOFTWARE\Zeus\Rpc\EasiUpdate3";

        private const string PortKey = "port";

        internal static string GetEu3Port()
        {
            string port = Read(PortKey, DefaultPortPath, LmRegistryKey);
            if (string.IsNullOrEmpty(port))
            {
                port = Read(PortKey, DefaultPortPath, CuRegistryKey);
            }
            return port;
        }

        /// <summary>
        /// Every failure ends as string.Empty, including a missing value, whose null cannot be
        /// unboxed to int, and a value of another type. A DWORD of 39173 comes back as "39173".
        /// </summary>
        public static string Read(string keyName, string registryKeyPath, RegistryKey registryKey)
        {
            try
            {
                using (RegistryKey subKey = registryKey.OpenSubKey(registryKeyPath))
                {
                    if (subKey == null)
                    {
                        return string.Empty;
                    }

                    return ((int) subKey.GetValue(keyName)).ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static readonly RegistryKey LmRegistryKey =
            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

        private static readonly RegistryKey CuRegistryKey =
            RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
    }
}
