/*
 * Drives a self-update through the local update service. Start launches a background loop that
 * sends an install request for this app and version, then polls progress until the service reports
 * a finished install. A failed request is retried after ten minutes, and polling that passes
 * thirty minutes sends the loop back to resend. When the loop ends normally, and only under
 * administrator rights or a user named System, older version folders under the install root are
 * pruned through DirectoryHelper.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace UpdateService
{
    public class AutoUpdater
    {
        public AutoUpdater(string appName, string appKey, string version)
        {
            _appName = appName ?? throw new ArgumentNullException(nameof(appName));
            _appKey = appKey ?? throw new ArgumentNullException(nameof(appKey));
            _version = version ?? throw new ArgumentNullException(nameof(version));
            _updateService = new UpdateService();
        }

        public void Start()
        {
            // Calling Start again cancels the previous loop's token, so that loop stops at its
            // next check or delay.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            // This StartNew overload receives the token as its state argument, not as a
            // cancellation token, which is why Update takes it from obj; the returned task is not
            // awaited.
            Task.Factory.StartNew(Update, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning);
        }


        private async Task Update(object obj)
        {
            // Stays default if obj is not a CancellationToken, and then no delay is ever
            // cancelled.
            CancellationToken innerCancellationToken = default(CancellationToken);
            try
            {
                UpdaterLog.Info("开始进行自动更新的业务逻辑");
                while (true)
                {
                    if (obj is CancellationToken cancellationToken)
                    {
                        innerCancellationToken = cancellationToken;
                        if (cancellationToken.IsCancellationRequested)
                        {
                            UpdaterLog.Info("退出发送安装请求的循环逻辑");
                            break;
                        }
                    }
                    // Rebuilt on each pass. InstallPath gets the system temp folder, which
                    // satisfies CheckInstallRequest's non-empty check, and the request asks for a
                    // silent install with freeze exclusion.
                    InstallRequest installRequest = new InstallRequest
                    {
                        AppName = _appName,
                        AppKey = _appKey,
                        VersionCode = _version,
                        InstallPath = Path.GetTempPath(),
                        ExcludeFreeze = true,
                        SilentInstall = true,
                        InstallParam = "/NotUninstall"
                    };
                    InstallResponse installResponse = await _updateService.GetInstallResultAsync(installRequest);
                    if (installResponse.Success)
                    {
                        UpdaterLog.Info("发送安装请求成功");
                        // CheckStatus returns false after its 30-minute limit; the loop then
                        // resends the install request at once, with no delay.
                        if (await CheckStatus(innerCancellationToken))
                            break;
                    }
                    else
                    {
                        UpdaterLog.Error($"发送安装请求失败:{installResponse.Error}---{installResponse.Html}");
                        // 600000 ms is ten minutes. Cancelling during the wait throws
                        // TaskCanceledException, an OperationCanceledException, which the catch
                        // below handles.
                        await Task.Delay(600000, innerCancellationToken);
                        continue;
                    }
                }

                #region 业务功能逻辑执行完成并退出循环 升级成功 卸载多余文件夹

                UpdaterLog.Info("最后升级成功，退出循环");
                ClearRedundantFolderAction();

                #endregion
            }
            catch (OperationCanceledException)
            {
                UpdaterLog.Error("本次操作取消");
            }
        }

        /// <summary>
        /// Any exception is logged and swallowed here, including the ArgumentException
        /// DirectoryHelper throws when _version does not parse as a Version.
        /// </summary>
        private void ClearRedundantFolderAction()
        {
            try
            {
                if (IsAdministrator() ||
                    IsSystem())
                {
                    UpdaterLog.Info("应用程序存在高级权限，可以进行删除多余文件的操作");

                    // 获取到应用程序的二级目录
                    var applicationPath = Application.StartupPath;
                    if (string.IsNullOrEmpty(applicationPath) ||
                        !Directory.Exists(applicationPath))
                    {
                        UpdaterLog.Error("Application.StartupPath的路径查找不到");
                        return;
                    }

                    // If no level qualifies as the root, nothing is deleted.
                    if (TryGetRootDirectory(applicationPath, out var root))
                    {
                        DirectoryHelper.ClearUpDir(root.FullName, _version);
                        UpdaterLog.Info("清空多余文件夹操作完成");
                    }
                }
            }
            catch (Exception e)
            {
                UpdaterLog.Error($"删除多余文件夹操作异常:{e}");
            }
        }

        // 从任意一个目录往上找根目录
        bool TryGetRootDirectory(string location, out DirectoryInfo directoryInfo)
        {
            directoryInfo = null;

            var info = new DirectoryInfo(location);
            // Climbs one parent at a time while the full path still contains _appName, compared
            // case-sensitively. It stops at the first level that has a child folder whose name,
            // after the last '_', parses as a Version. For example, from C:\Apps\Foo\Foo_1.2.0\bin
            // with _appName "Foo", and no deeper folder qualifying, it picks C:\Apps\Foo because
            // its child Foo_1.2.0 yields "1.2.0".
            while (info.FullName.Contains(_appName))
            {
                bool found = false;
                foreach (var directory in info.EnumerateDirectories())
                {
                    string directoryName = directory.Name;
                    // A name with no '_' gives LastIndexOf -1, so Remove(0, 0) keeps the whole
                    // name, and a folder named plainly "1.2.0" qualifies.
                    if (Version.TryParse(directoryName.Remove(0, directoryName.LastIndexOf('_') + 1), out var v))
                    {
                        directoryInfo = info;
                        found = true;
                        UpdaterLog.Info($"获取到的安装根目录为:{info}");
                        break;
                    }
                }

                if (found)
                {
                    break;
                }

                info = Directory.GetParent(info.FullName);
            }

            return directoryInfo != null;
        }

        /// <summary>
        /// Queries every 10 seconds, about 180 times within the 30-minute limit. Query errors are
        /// logged and retried. Any result other than Install with Succeed, Failed included, just
        /// keeps polling. Cancellation throws instead of returning, so Update skips its pruning
        /// step.
        /// </summary>
        private async Task<bool> CheckStatus(CancellationToken cancellationToken)
        {
            DateTime initTime = DateTime.Now;
            while (true)
            {
                if (DateTime.Now - initTime > TimeSpan.FromMinutes(30))
                {
                    UpdaterLog.Error("状态查询已30分钟，直接返回错误，让其重新开始发送安装升级请求");
                    return false;
                }
                if (cancellationToken.IsCancellationRequested)
                {
                    UpdaterLog.Info("退出状态查询方法");
                    throw new OperationCanceledException();
                }
                try
                {
                    var (_, actionType, actionState, _) = await GetCurrentOperationStateAsync();
                    if (actionType == ActionType.Install &&
                        actionState == ActionState.Succeed)
                    {
                        UpdaterLog.Info("自动更新完毕");
                        return true;
                    }
                }
                catch (Exception e)
                {
                    UpdaterLog.Error($"查询进度发生错误:{e}");
                }

                await Task.Delay(10 * 1000, cancellationToken);
            }
        }

        /// <summary>
        /// Code 4000 is returned as None, Executing and zero progress without looking at Data. A
        /// Data object whose own IsSuccessBusiness is true is passed through. Anything else is
        /// logged and thrown, and CheckStatus then retries.
        /// </summary>
        private async Task<(int code, ActionType type, ActionState state, double progress)> GetCurrentOperationStateAsync()
        {
            ProgressResponse progressResponse = await _updateService.GetProcessResultAsync(_appName, _version, _appKey);
            if (progressResponse.Code == 4000)
            {
                UpdaterLog.Info("现在EU3啥也没做");
                return (progressResponse.Code, ActionType.None, ActionState.Executing, 0);
            }
            // Tests the flag on Data, not CommonResponse's outer check that Code is 0.
            if (progressResponse.Data is {IsSuccessBusiness: true})
            {
                switch (progressResponse.Data.Type)
                {
                    case ActionType.None:
                        UpdaterLog.Info("现在EU3啥也没做");
                        break;
                    case ActionType.Download:
                        UpdaterLog.Info($"EU3目前正在下载应用,进度为:{progressResponse.Data.Progress}");
                        break;
                    case ActionType.Install:
                        UpdaterLog.Info($"EU3目前正在安装应用,进度为:{progressResponse.Data.Progress}");
                        break;
                }
                return (progressResponse.Code, progressResponse.Data.Type, progressResponse.Data.State,
                    progressResponse.Data.Progress);
            }
            UpdaterLog.Error($"获取结果失败,错误码为:{progressResponse.Code}--错误信息:{progressResponse.Message}");
            throw new Exception($"获取结果失败,错误码为:{progressResponse.Code}--错误信息:{progressResponse.Message}");
        }
        
        /// <summary>
        /// 是否是管理员权限
        /// </summary>
        /// <returns></returns>
        private bool IsAdministrator()
        {
            WindowsIdentity current = WindowsIdentity.GetCurrent();
            WindowsPrincipal windowsPrincipal = new WindowsPrincipal(current);
            return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// 是否是系统权限
        /// </summary>
        /// <returns></returns>
        private bool IsSystem()
        {
            // Only an exact, case-sensitive match on the user name string; the account's SID is
            // not checked.
            return "System".Equals(Environment.UserName);
        }

        private readonly string _appName;
        private readonly string _appKey;
        private readonly string _version;
        private CancellationTokenSource _cancellationTokenSource;
        private readonly UpdateService _updateService;
    }
}
