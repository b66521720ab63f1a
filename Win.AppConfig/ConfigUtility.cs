using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Win.AppConfig
{
    /// <summary>
    /// Thin wrappers over the Win32 ini functions. Section, key and path are passed through
    /// unchanged.
    /// </summary>
    internal static class ConfigUtility
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(
            string section, string key, string val, string filePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(
            string section, string key,
            string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        /// <PARAM name="section"></PARAM>
        /// Section name
        /// <PARAM name="key"></PARAM>
        /// Key Name
        /// <PARAM name="value"></PARAM>
        /// Value Name
        /// <PARAM name="filePath"></PARAM>
        /// Path of Config file.
        public static void Write(
            string section, string key, string value, string filePath)
        {
            try
            {
                // A failure to create the file is only logged. The write below still runs and
                // throws IOException if it fails too.
                if (!File.Exists(filePath))
                {
                    // sets to Unicode.
                    File.WriteAllText(filePath, "", Encoding.Unicode);
                }
            }
            catch (Exception ex)
            {
                Cvte.IO.Log.Error(string.Format("{0}", ex));
            }


            // A zero return means the Win32 call failed.
            if (WritePrivateProfileString(section, key, value, filePath) == 0)
            {
                throw new IOException(string.Format("写入配置文件失败：{0}", filePath));
            }
        }

        /// <summary>
        /// INI文件读取Section下的Key
        /// </summary>
        /// <param name="section">Section</param>
        /// <param name="key">Key</param>
        /// <param name="filePath">文件路径</param>
        /// <returns>Key所对应的字符串。查找失败则返回""字符串</returns>
        public static string Read(string section, string key, string filePath)
        {
            // 每次从ini中读取多少字节
            StringBuilder temp = new StringBuilder(4096);

            // The size is counted in characters, not bytes, so values longer than 4095 characters
            // come back cut off. A missing file, section or key yields "", the same as an empty
            // value.
            GetPrivateProfileString(section, key, "", temp, 4096, filePath);
            return temp.ToString();
        }
    }
}
