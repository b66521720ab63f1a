/*
 * POST body for /v2/setup, sent by GetInstallResultAsync only after CheckInstallRequest finds
 * AppName, AppKey, VersionCode and InstallPath non-empty; the other fields are not checked.
 */
using System.Runtime.Serialization;
using System.Security.AccessControl;
using Cvte.Net.Http;

namespace UpdateService
{
    /// <summary>
    /// 安装请求:
    /// 1.安装目录不为空
    /// 2.静默安装明确发送
    /// 3.app安装时不可被卸载的标识信息，明确规定为”/NotUninstall”
    /// </summary>
    [DataContract]
    [Request(PathAbsolute = "/v2/setup", Method = RequestMethods.Post)]
    public class InstallRequest : CommonRequest
    {
        [DataMember(Name = "installPath")]
        public string InstallPath { get; set; }
        /// <summary>
        /// 更新类型
        /// 1--普通更新
        /// </summary>
        [DataMember(Name = "updateType")]
        public int UpdateType { get; set; } = 1;
        /// <summary>
        /// AutoUpdater never sets this, so it stays null there.
        /// </summary>
        [DataMember(Name = "resourceTag")]
        public string ResourceTag { get; set; }
        /// <summary>
        /// A plain bool, false unless set; AutoUpdater sets both this and ExcludeFreeze to true.
        /// </summary>
        [DataMember(Name = "silentInstall")]
        public bool SilentInstall { get; set; }
        [DataMember(Name = "excludeFreeze")]
        public bool ExcludeFreeze { get; set; }
        [DataMember(Name = "installParam")]
        public string InstallParam { get; set; }
    }
}
