// 替身：SOLLEVO.WCF.Framework / SOLLEVO.WCF.Network 与 SOLLEVO.MDA.Communication（面板 MDA 服务的客户端库，无公开包）。
// 只实现本项目调用到的成员。两者都经本机回环连到 MDA 服务替身（stubs/MdaServer），端口取自环境变量 SOLLEVO_MDA_PORT（缺省 50123）；
// 每个请求是一行 JSON（ServiceName、MethodName、Arguments、Timeout），每个应答是一行 JSON（ReturnCode、Message、ReturnValue）。
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLLEVO.MDA.Communication.MdaMessage;
using SOLLEVO.WCF.Network;

namespace SOLLEVO.MDA.Communication
{
    public static class MdaEndpoint
    {
        public static int Port => int.TryParse(Environment.GetEnvironmentVariable("SOLLEVO_MDA_PORT"), out var port) ? port : 50123;

        public static TcpClient Connect()
        {
            var client = new TcpClient();
            client.Connect(IPAddress.Loopback, Port);
            return client;
        }
    }
}

namespace SOLLEVO.MDA.Communication.MdaClient
{
    public static class MdaClient
    {
        private static string _clientId;

        public static void Init(string clientId)
        {
            _clientId = clientId;
        }
    }
}

namespace SOLLEVO.MDA.Communication.MdaMessage
{
    public class MdaRequest
    {
        public MdaRequest(string serviceName, string methodName, object arguments, int timeout = 0)
        {
            ServiceName = serviceName;
            MethodName = methodName;
            Arguments = arguments;
            Timeout = timeout;
        }

        public string ServiceName { get; }

        public string MethodName { get; }

        public object Arguments { get; }

        public int Timeout { get; }
    }

    public class MdaResponse
    {
        public int ReturnCode { get; set; }

        public string Message { get; set; }

        public JToken ReturnValue { get; set; }
    }
}

namespace SOLLEVO.MDA.Communication.Utils
{
    public static class MdaRequestExtension
    {
        public static async Task<T> Request<T>(MdaRequest request)
        {
            var response = await Request(request, true);
            return response.ReturnValue == null ? default(T) : response.ReturnValue.ToObject<T>();
        }

        /// <summary>
        /// 发送请求并返回完整应答；throwOnError 为 true 时，返回码不是 200 就抛出异常
        /// </summary>
        public static Task<MdaResponse> Request(MdaRequest request, bool throwOnError)
        {
            return Task.Run(() =>
            {
                using (var client = MdaEndpoint.Connect())
                {
                    var stream = client.GetStream();
                    var writer = new StreamWriter(stream) { AutoFlush = true };
                    writer.WriteLine(JsonConvert.SerializeObject(request));
                    var line = new StreamReader(stream).ReadLine() ?? throw new IOException("MDA 服务没有应答");
                    var response = JsonConvert.DeserializeObject<MdaResponse>(line);
                    if (throwOnError && response.ReturnCode != 200)
                    {
                        throw new InvalidOperationException($"MDA 返回码 {response.ReturnCode}：{response.Message}");
                    }

                    return response;
                }
            });
        }
    }
}

namespace SOLLEVO.WCF.Network
{
    /// <summary>
    /// 替身只连一个服务，服务名不用于寻址
    /// </summary>
    public class RequestMessageHeader
    {
        public RequestMessageHeader(string serverName)
        {
        }
    }

    public class RequestMessage
    {
        public RequestMessage(RequestMessageHeader header, string content)
        {
            Content = content;
        }

        public string Content { get; }
    }

    public class ResponseMessage
    {
        public string Content { get; set; }
    }
}

namespace SOLLEVO.WCF.Framework
{
    public enum ServiceState
    {
        Disconnected,
        Connected
    }

    public class ClientService
    {
        private readonly object _locker = new object();
        private TcpClient _client;
        private StreamReader _reader;
        private StreamWriter _writer;

        public ClientService(string appName)
        {
        }

        public event EventHandler<ServiceState> ServerStateChanged;

        public ServiceState State { get; private set; }

        public void Start(string serverName)
        {
            lock (_locker)
            {
                _client = SOLLEVO.MDA.Communication.MdaEndpoint.Connect();
                _reader = new StreamReader(_client.GetStream());
                _writer = new StreamWriter(_client.GetStream()) { AutoFlush = true };
                SetState(ServiceState.Connected);
            }
        }

        public void Stop()
        {
            lock (_locker)
            {
                _client?.Close();
                _client = null;
                SetState(ServiceState.Disconnected);
            }
        }

        public ResponseMessage Request(RequestMessage message)
        {
            lock (_locker)
            {
                if (State != ServiceState.Connected)
                {
                    throw new InvalidOperationException("尚未连接 MDA 服务");
                }

                try
                {
                    _writer.WriteLine(message.Content);
                    return new ResponseMessage { Content = _reader.ReadLine() ?? throw new IOException("MDA 服务已断开") };
                }
                catch (IOException)
                {
                    Stop();
                    throw;
                }
            }
        }

        private void SetState(ServiceState state)
        {
            if (State == state)
            {
                return;
            }

            State = state;
            ServerStateChanged?.Invoke(this, state);
        }
    }
}
