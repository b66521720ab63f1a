// 替身：EasiUpdate3（EU3），本机的升级服务。不是真服务，只让 UpdateService 能跑：mono bin/Eu3Server.exe [端口]，
// 在 127.0.0.1 上监听（缺省 39173），按应用与版本记住收到的请求：/v2/update、/v2/download 答 code 0 和该应用的数据，
// /v2/setup 记下安装请求并答 code 0，/v2/progress 在该应用该版本的安装请求到来前答 code 4000，之后答安装成功、进度 100。
// 缺少 appName、appKey 或 versionCode 的请求答错误码和消息。
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eu3Server
{
    internal class Program
    {
        private static readonly Dictionary<string, string> InstallRequests = new Dictionary<string, string>();

        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? args[0] : "39173";
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"EU3 替身已在 127.0.0.1:{port} 监听");
            while (true)
            {
                var context = listener.GetContext();
                var answer = Handle(context.Request);
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {answer.ToString(Formatting.None)}");
                var bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static JObject Handle(HttpListenerRequest request)
        {
            var data = new JObject();
            if (request.HttpMethod == "POST")
            {
                data = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
            }
            else
            {
                foreach (string key in request.QueryString)
                {
                    data[key] = request.QueryString[key];
                }
            }

            foreach (var name in new[] { "appName", "appKey", "versionCode" })
            {
                if (string.IsNullOrEmpty((string)data[name]))
                {
                    return Answer(4001, $"缺少参数 {name}", null);
                }
            }

            var app = $"{data["appName"]}_{data["versionCode"]}";
            switch (request.Url.AbsolutePath)
            {
                case "/v2/update":
                case "/v2/download":
                    return Answer(0, "success", new JObject
                    {
                        ["srcVersionCode"] = data["versionCode"],
                        ["dstVersionCode"] = data["versionCode"],
                        ["downloadUrl"] = $"http://{request.Url.Authority}/packages/{app}.exe",
                        ["queryUrl"] = "/v2/progress"
                    });
                case "/v2/setup":
                    lock (InstallRequests)
                    {
                        InstallRequests[app] = (string)data["installPath"];
                    }

                    return Answer(0, "success", null);
                case "/v2/progress":
                    lock (InstallRequests)
                    {
                        if (!InstallRequests.TryGetValue(app, out var installPath))
                        {
                            return Answer(4000, "当前没有执行中的任务", null);
                        }

                        return Answer(0, "success", new JObject { ["type"] = 2, ["state"] = 1, ["progress"] = 100, ["dstInstallPath"] = installPath });
                    }
                default:
                    return Answer(4004, "未知的接口 " + request.Url.AbsolutePath, null);
            }
        }

        private static JObject Answer(int code, string message, JObject data)
        {
            return new JObject { ["code"] = code, ["message"] = message, ["data"] = data };
        }
    }
}
