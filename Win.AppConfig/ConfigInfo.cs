namespace Win.AppConfig
{
    /// <summary>
    /// 配置信息类
    /// </summary>
    public class ConfigInfo
    {
        /// <summary>
        /// 模块名称
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// 定制化配置文件路径
        /// </summary>
        public string CustomConfigPath { get; set; }

        /// <summary>
        /// 定制化配置文件类型
        /// </summary>
        public string DefaultCustomConfigSection { get; set; }

        /// <summary>
        /// 用户本地保存配置文件的路径
        /// </summary>
        public string LocalConfigPath { get; set; }


        /// <summary>
        /// 用户本地保存配置文件类型
        /// </summary>
        public string DefaultLocalConfigSection { get; set; }

    }
}
