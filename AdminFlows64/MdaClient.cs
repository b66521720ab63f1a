/*
 * Keeps one process-wide connection to the MDA server and sends it the standby power request. The
 * static constructor builds the shared ClientService, logs its state changes and starts a
 * background thread that calls Start every 3 seconds while the state is not Connected. Start and
 * SetStandbyPowerSupplyState catch their own exceptions and only log them, so a failed request
 * reaches callers only as a false result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cvte.IO;
using Dss;
using Dss.Business.MDA;
using SOLLEVO.WCF.Framework;
using SOLLEVO.WCF.Network;
using Serializer = Dss.Business.Serializer;

namespace AdminFlows64
{
    public class MdaClient
    {
        private const string MdaServerName = "com.cvte.sollevo.mdaserver";
        private const string AppName = "com.cvte.sollevo.AdminFlows64";
        private static ClientService _mdaClientService;
        private static readonly object SyncLocker;

        static MdaClient()
        {
            // Assigned before GetMdaClientService is called below, because locking on a null
            // reference throws.
            SyncLocker = new object();
            _mdaClientService = GetMdaClientService(AppName);

            _mdaClientService.ServerStateChanged += MdaClientOnServerStateChanged;

            // IsBackground lets the process exit while this endless loop is still running.
            var thread = new Thread(CheckMdaChannelState) { IsBackground = true };
            thread.Start();
        }

        private static void MdaClientOnServerStateChanged(object sender, ServiceState e)
        {
            Log.Info($"【连接状态变化】 {e}");
        }

        /// <summary>
        /// Double-checked lock: only the first call creates the service, so later calls return the
        /// existing instance whatever appName they pass.
        /// </summary>
        public static ClientService GetMdaClientService(string appName)
        {
            if (_mdaClientService == null)
            {
                lock (SyncLocker)
                {
                    if (_mdaClientService == null)
                    {
                        _mdaClientService = new ClientService(appName);
                    }
                }
            }

            return _mdaClientService;
        }

        public static void Start()
        {
            try
            {
                // Stopping first makes the same call work as a reconnect from any state; a failure
                // here is only logged, and the watcher thread will try again.
                _mdaClientService.Stop();
                _mdaClientService.Start(MdaServerName);
                Log.Info("连接MDA成功");
            }
            catch (Exception e)
            {
                Log.Error("MDA连接异常，检查是否开启MDA服务" + e);
            }
        }

        private static void CheckMdaChannelState()
        {
            while (true)
            {
                // Sleeps before each check, so the first automatic reconnect comes 3 seconds after
                // the static constructor runs.
                Thread.Sleep(3000);
                if (_mdaClientService != null)
                {
                    if (_mdaClientService.State == ServiceState.Connected)
                    {
                        continue;
                    }
                }

                // A null service also reaches this call, as well as any state other than
                // Connected.
                Start();
            }
        }

        public static void Stop()
        {
            _mdaClientService.Stop();
        }

        public static bool SetStandbyPowerSupplyState(bool isStandbyPowerOpen)
        {
            try
            {
                var requestBody = new List<bool> { isStandbyPowerOpen };
                var mdaRequest = new SetRequest
                {
                    Arguments = requestBody,
                    MethodName = "SetStandbyPowerSupplyState",
                    ServiceName = "PowerManagerMdaService",
                    Timeout = 0
                };

                // Timeout is set to 0 in the request body; the header only names the target
                // server.
                var header = new RequestMessageHeader(MdaServerName);
                string json = Serializer.ToJson(mdaRequest);
                var message = new RequestMessage(header, json);
                var response = Serializer.ToObject<SetResponse>(_mdaClientService.Request(message).Content);

                // The reply content is parsed as a SetResponse and only return code 200 counts as
                // success; any other code, or any exception while sending or parsing, yields
                // false.
                if (response.ReturnCode != 200)
                {
                    Log.Error($"通过 MDA 设置待机电源开关状态失败，返回码：{response.ReturnCode}，错误消息：{response.Message}");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("通过 MDA 设置待机电源开关状态时发生异常，异常信息：" + ex.Message);
                return false;
            }
        }
    }
}
