/*
 * Reads and writes key/value pairs in one INI file, fixed at construction, through the Windows
 * private-profile API; an empty or null path is rejected up front.
 */
using Cvte.IO;
using Dss.Api.Interface;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Dss.Business.Implement
{
    public class Config : IConfig
    {
        private readonly string _configFilePath;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public Config(string configFilePath)
        {
            if (string.IsNullOrEmpty(configFilePath))
            {
                throw new ArgumentNullException(nameof(configFilePath));
            }

            _configFilePath = configFilePath;
        }

        public string Read(string section, string key)
        {
            // A value longer than the 2047 characters that fit this buffer comes back truncated. A
            // missing section or key gives an empty string.
            var temp = new StringBuilder(2048);

            GetPrivateProfileString(section, key, "", temp, 2048, _configFilePath);
            return temp.ToString();
        }

        public void Write(string section, string key, string value)
        {
            try
            {
                //当无文件时，先创建文件
                if(!File.Exists(_configFilePath))
                {
                    // Creating the file empty but with a UTF-16 byte-order mark makes the profile
                    // API keep writing it as UTF-16, so non-ASCII text survives. If creation
                    // fails, the error is logged and the write is still attempted.
                    File.WriteAllText(_configFilePath, "", new UnicodeEncoding());
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            WritePrivateProfileString(section, key, value, _configFilePath);
        }
    }
}
