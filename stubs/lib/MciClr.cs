// 替身：MciClr（CVTE 的 MCI 模块读取库，C++/CLI，无公开包）。只实现本项目调用到的成员：
// 模块是一个 JSON 文件 <模块名>.json，放在环境变量 MCI_MODULE_FOLDER 指定的文件夹（缺省为程序目录下的 Mci），
// 形如 {"strings": {"键": "值"}, "resources": {"资源Id": "文本"}}。
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace MciClr
{
    public class ModuleLoader
    {
        private static string ModuleFolder =>
            Environment.GetEnvironmentVariable("MCI_MODULE_FOLDER") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mci");

        public bool Contains(string moduleName)
        {
            return File.Exists(GetModulePath(moduleName));
        }

        public ModuleReader LoadModule(string moduleName)
        {
            return JsonConvert.DeserializeObject<ModuleReader>(File.ReadAllText(GetModulePath(moduleName)));
        }

        private static string GetModulePath(string moduleName)
        {
            return Path.Combine(ModuleFolder, moduleName + ".json");
        }
    }

    public class ModuleReader
    {
        [JsonProperty("strings")]
        private Dictionary<string, string> _strings = new Dictionary<string, string>();

        [JsonProperty("resources")]
        private Dictionary<string, string> _resources = new Dictionary<string, string>();

        public bool Contains(string key)
        {
            return _strings.ContainsKey(key);
        }

        public string GetString(string key, string defaultValue)
        {
            return _strings.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public string GetResById(string id)
        {
            return _resources.TryGetValue(id ?? string.Empty, out var value) ? value : string.Empty;
        }
    }
}
