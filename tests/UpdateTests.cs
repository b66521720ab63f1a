using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using UpdateService;
using Xunit;

namespace TimerBootShutdown.Tests
{
    /// <summary>
    /// 在空闲端口上启动 EU3 替身，并像 EU3 那样把端口写进注册表
    /// </summary>
    public class Eu3ServerFixture : IDisposable
    {
        private readonly Process _server;

        public Eu3ServerFixture()
        {
            SetPort(Programs.FreePort());
            _server = Programs.StartServer("Eu3Server.exe", Port.ToString());
        }

        public static int Port { get; private set; }

        /// <summary>
        /// Updates the static Port and the registry DWORD together, keeping the two in step.
        /// </summary>
        public static void SetPort(int port)
        {
            Port = port;
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Zeus\Rpc\EasiUpdate3"))
            {
                key.SetValue("port", port, RegistryValueKind.DWord);
            }
        }

        public void Dispose()
        {
            _server.Kill();
            _server.Dispose();
        }
    }

    public class UpdateTests : IClassFixture<Eu3ServerFixture>
    {
        private class RecordingLog : ILog
        {
            /// <summary>
            /// A concurrent queue, because the updater may log from other threads while the test
            /// reads the lines.
            /// </summary>
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

            public void Error(string errorDescription, Exception e = null)
            {
                Lines.Enqueue("ERROR " + errorDescription);
            }

            public void Info(string infoDescription)
            {
                Lines.Enqueue(infoDescription);
            }

            public void Poll(string pollDescription, Exception e = null)
            {
                Lines.Enqueue(pollDescription);
            }
        }

        private readonly UpdateService.UpdateService _service = new UpdateService.UpdateService();

        /// <summary>
        /// xUnit creates a new instance for every test, so each test asks about its own version.
        /// </summary>
        private readonly string _version = "1.0." + Environment.TickCount;

        [Fact]
        public async Task TheFourCallsAnswerForTheAppAsked()
        {
            // The calls follow the order of an update: info, then download, then install, then
            // progress, which must report the install as succeeded at 100.
            var update = await _service.GetUpdateInfoAsync("TimerBootShutdown", _version, "key");
            Assert.True(update.Success);
            Assert.Equal(_version, update.Data.DstVersionCode);

            Assert.True((await _service.GetDownloadResultAsync("TimerBootShutdown", _version, "key")).Success);

            var install = new InstallRequest { AppName = "TimerBootShutdown", AppKey = "key", VersionCode = _version, InstallPath = "/opt/app" };
            Assert.True((await _service.GetInstallResultAsync(install)).Success);

            var progress = await _service.GetProcessResultAsync("TimerBootShutdown", _version, "key");
            Assert.True(progress.Success);
            Assert.Equal(ActionType.Install, progress.Data.Type);
            Assert.Equal(ActionState.Succeed, progress.Data.State);
            Assert.Equal(100, progress.Data.Progress);
        }

        [Fact]
        public async Task ProgressIsCode4000WhileNothingIsBeingDone()
        {
            // Nothing has been requested for this new version, so the progress query answers with
            // code 4000 and no success.
            var progress = await _service.GetProcessResultAsync("TimerBootShutdown", _version, "key");

            Assert.Equal(4000, progress.Code);
            Assert.False(progress.Success);
        }

        [Fact]
        public async Task CallsRefuseMissingArguments()
        {
            await Assert.ThrowsAsync<ArgumentNullException>(() => _service.GetUpdateInfoAsync("app", _version, ""));
            await Assert.ThrowsAsync<ArgumentNullException>(() => _service.GetDownloadResultAsync("", _version, "key"));
            await Assert.ThrowsAsync<ArgumentNullException>(() => _service.GetProcessResultAsync("app", null, "key"));
            await Assert.ThrowsAsync<ArgumentNullException>(() => _service.GetInstallResultAsync(null));
            // An install request without InstallPath is refused just like a null request.
            await Assert.ThrowsAsync<ArgumentNullException>(() => _service.GetInstallResultAsync(new InstallRequest { AppName = "app", AppKey = "key", VersionCode = _version }));
        }

        [Fact]
        public void AutoUpdaterInstallsThenDeletesTheOlderVersionFoldersButTheNewest()
        {
            var root = Path.Combine(Programs.NewFolder(), "MyApp");
            foreach (var version in new[] { "1.0.0", "1.1.0", "1.2.0" })
            {
                Directory.CreateDirectory(Path.Combine(root, "MyApp_" + version));
            }

            // The newest version's folder receives the copy of the output folder, next to three
            // older version folders.
            var exe = Path.Combine(Programs.CopyBin(Path.Combine(root, "MyApp_2.0.0")), "UpdateServiceExample.exe");
            using (var updater = Programs.Start(exe, "MyApp key 2.0.0"))
            {
                // Waits up to 10 seconds, as 100 polls of 100 ms, for the oldest folder to
                // disappear.
                for (var i = 0; i < 100 && Directory.Exists(Path.Combine(root, "MyApp_1.0.0")); i++)
                {
                    Thread.Sleep(100);
                }

                updater.StandardInput.Close();
                var output = updater.StandardOutput.ReadToEnd();
                Assert.Contains("自动更新完毕", output);
            }

            // Of the older versions only 1.2.0 remains, beside the installed 2.0.0.
            Assert.Equal(new[] { "MyApp_1.2.0", "MyApp_2.0.0" }, Directory.GetDirectories(root).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void FailedInstallRequestIsLoggedWithItsErrorThroughTheGivenLogger()
        {
            var log = new RecordingLog();
            UpdaterLog.SetLogger(log);
            var port = Eu3ServerFixture.Port;
            // The updater is built while the registry names a port with no listener, and the
            // fixture's port is restored straight afterwards. The test expects the updater to keep
            // the port it saw when built, while other tests still reach the server.
            Eu3ServerFixture.SetPort(Programs.FreePort());
            var updater = new AutoUpdater("TimerBootShutdown", "key", _version);
            Eu3ServerFixture.SetPort(port);

            updater.Start();
            for (var i = 0; i < 100 && !log.Lines.Any(l => l.StartsWith("ERROR")); i++)
            {
                Thread.Sleep(100);
            }

            // The failure reaches the given logger through Error, hence the ERROR prefix, with the
            // connection-refused message in its text.
            Assert.Contains(log.Lines, l => l.StartsWith("ERROR 发送安装请求失败:") && l.Contains("refused"));
        }
    }
}
