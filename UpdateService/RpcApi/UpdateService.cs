using System;
using System.Net.Http;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using Cvte.Net.Http;
using Cvte.Net.WebServices;
using Microsoft.Win32;

namespace UpdateService
{
    public class UpdateService : WebService
    {
        /// <summary>
        /// Host is set only here, so a port written to the registry later is not seen until a new
        /// instance is made; AutoUpdater makes one in its constructor.
        /// </summary>
        public UpdateService()
        {
            InitHost();
        }

        /// <summary>
        /// 默认端口
        /// </summary>
        public const string DefaultPort = "39173";

        void InitHost()
        {
            // 读取升级服务的端口
            var port = PortHelper.GetEu3Port();
            // An empty result covers a missing key, a missing value and any read error, since
            // PortHelper.Read returns string.Empty for all of them.
            if (string.IsNullOrEmpty(port))
            {
                port = DefaultPort;
            }

            Host = $"127.0.0.1:{port}";
        }

        /// <summary>
        /// 获取更新信息
        /// </summary>
        public async Task<UpdateResponse> GetUpdateInfoAsync(string appName, string versionCode, string appKey)
        {
            // Checks appKey, then appName, then versionCode, so when several are missing the
            // exception names appKey; empty strings are rejected just like null.
            if (string.IsNullOrEmpty(appKey))
            {
                throw new ArgumentNullException(nameof(appKey));
            }
            if (string.IsNullOrEmpty(appName))
            {
                throw new ArgumentNullException(nameof(appName));
            }
            if (string.IsNullOrEmpty(versionCode))
            {
                throw new ArgumentNullException(nameof(versionCode));
            }
            var httpRequest = new UpdateRequest
            {
                AppKey = appKey,
                AppName = appName,
                VersionCode = versionCode
            };
            // ConfigureAwait(false) lets the continuation run without the caller's synchronization
            // context, such as a UI thread.
            return await GetAsync<UpdateResponse>(httpRequest).ConfigureAwait(false);
        }

        /// <summary>
        ///  执行《升级服务-通用下载请求》
        /// </summary>
        /// <param name="appName">sqbizapp</param>
        /// <param name="versionCode">v3.6.0_5217</param>
        /// <param name="appKey">&lt;app-key&gt;</param>
        /// <param name="excludeFreeze">排除冻结 默认为false安装前判断是否安全卫士开启冻结</param>
        /// <returns></returns>
        public async Task<DownloadResponse> GetDownloadResultAsync(string appName, string versionCode,
            string appKey, bool excludeFreeze = false)
        {
            if (string.IsNullOrEmpty(appKey))
            {
                throw new ArgumentNullException(nameof(appKey));
            }
            if (string.IsNullOrEmpty(appName))
            {
                throw new ArgumentNullException(nameof(appName));
            }
            if (string.IsNullOrEmpty(versionCode))
            {
                throw new ArgumentNullException(nameof(versionCode));
            }
            // excludeFreeze defaults to false here, while AutoUpdater's install request sets it to
            // true.
            var httpRequest = new DownloadRequest
            {
                AppKey = appKey,
                VersionCode = versionCode,
                AppName = appName,
                ExcludeFreeze = excludeFreeze
            };
            return await PostAsync<DownloadResponse>(httpRequest).ConfigureAwait(false);
        }

        /// <summary>
        /// 发送安装请求
        /// </summary>
        /// <returns></returns>
        public async Task<InstallResponse> GetInstallResultAsync(InstallRequest installRequest)
        {
            // Validation throws before anything is sent, so an incomplete request never reaches
            // the service.
            CheckInstallRequest(installRequest);
            return await PostAsync<InstallResponse>(installRequest).ConfigureAwait(false);
        }


        /// <summary>
        ///  查询升级服务的执行进度
        /// </summary>
        /// <param name="appName">sqbizapp</param>
        /// <param name="versionCode">v3.6.0_5217</param>
        /// <param name="appKey">&lt;app-key&gt;</param>
        /// <returns></returns>
        public async Task<ProgressResponse> GetProcessResultAsync(string appName, string versionCode,
            string appKey)
        {
            if (string.IsNullOrEmpty(appKey))
            {
                throw new ArgumentNullException(nameof(appKey));
            }
            if (string.IsNullOrEmpty(appName))
            {
                throw new ArgumentNullException(nameof(appName));
            }
            if (string.IsNullOrEmpty(versionCode))
            {
                throw new ArgumentNullException(nameof(versionCode));
            }
            var httpRequest = new ProgressRequest()
            {
                AppName = appName,
                AppKey = appKey,
                VersionCode = versionCode
            };
            return await GetAsync<ProgressResponse>(httpRequest).ConfigureAwait(false);
        }

        /// <summary>
        /// Throws ArgumentNullException for a null request or an empty AppName, AppKey, VersionCode
        /// or InstallPath, checked in that order. nameof on a property gives only the short name,
        /// such as "AppName", as the parameter name.
        /// </summary>
        void CheckInstallRequest(InstallRequest installRequest)
        {
            if (installRequest == null)
            {
                throw new ArgumentNullException(nameof(installRequest));
            }
            if (string.IsNullOrEmpty(installRequest.AppName))
            {
                throw new ArgumentNullException(nameof(installRequest.AppName));
            }

            if (string.IsNullOrEmpty(installRequest.AppKey))
            {
                throw new ArgumentNullException(nameof(installRequest.AppKey));
            }

            if (string.IsNullOrEmpty(installRequest.VersionCode))
            {
                throw new ArgumentNullException(nameof(installRequest.VersionCode));
            }

            if (string.IsNullOrEmpty(installRequest.InstallPath))
            {
                throw new ArgumentNullException(nameof(installRequest.InstallPath));
            }
        }
    }
}
