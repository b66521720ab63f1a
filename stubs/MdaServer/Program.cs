// 替身：面板的 MDA 服务（服务名 com.cvte.sollevo.mdaserver）。不是真服务，只让本项目的代码能跑：
// 在 127.0.0.1 上、环境变量 SOLLEVO_MDA_PORT 给出的端口（缺省 50123）监听，每行一个 JSON 请求，每行一个 JSON 应答，
// 状态只保存在内存里。提供 PowerManagerMdaService、InputSourceMdaService、SchedulePowerTaskMdaService 中本项目调用的方法。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLLEVO.MDA.Communication;

namespace MdaServer
{
    internal class Program
    {
        private static readonly object Locker = new object();
        private static readonly List<JObject> Tasks = new List<JObject>();
        private static bool _standbyPowerSupplyState;
        private static string _currentSourceId = "PcModule";
        private static int _nextTaskId = 1;

        private static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, MdaEndpoint.Port);
            listener.Start();
            Console.WriteLine($"MDA 服务替身已在 127.0.0.1:{MdaEndpoint.Port} 监听");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            {
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        Console.WriteLine("请求：" + line);
                        var request = JObject.Parse(line);
                        lock (Locker)
                        {
                            writer.WriteLine(Handle((string)request["ServiceName"], (string)request["MethodName"], request["Arguments"]).ToString(Formatting.None));
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static JObject Handle(string service, string method, JToken arguments)
        {
            var argument = arguments is JArray array ? array.FirstOrDefault() : arguments;
            switch (service + "." + method)
            {
                case "PowerManagerMdaService.SetStandbyPowerSupplyState":
                    _standbyPowerSupplyState = (bool)argument;
                    return Answer(200, "OK", true);
                case "PowerManagerMdaService.GetStandbyPowerSupplyState":
                    return Answer(200, "OK", _standbyPowerSupplyState);
                case "InputSourceMdaService.SetCurrentSourceId":
                    _currentSourceId = (string)argument;
                    return Answer(200, "OK", true);
                case "InputSourceMdaService.GetCurrentSourceInfo":
                    var info = new JObject { ["connected"] = true, ["hasSignal"] = true, ["type"] = _currentSourceId.TrimEnd("0123456789".ToCharArray()), ["name"] = _currentSourceId };
                    return Answer(200, "OK", info.ToString(Formatting.None));
                case "SchedulePowerTaskMdaService.GetTaskList":
                    return Answer(200, "OK", new JArray(Tasks).ToString(Formatting.None));
                case "SchedulePowerTaskMdaService.AddTask":
                    var task = JObject.Parse((string)argument);
                    task["id"] = (_nextTaskId++).ToString();
                    Tasks.Add(task);
                    return Answer(200, "OK", (string)task["id"]);
                case "SchedulePowerTaskMdaService.UpdateTask":
                    var changed = JObject.Parse((string)argument);
                    var index = Tasks.FindIndex(t => (string)t["id"] == (string)changed["id"]);
                    if (index < 0)
                    {
                        return Answer(404, $"没有 id 为 {changed["id"]} 的任务", null);
                    }

                    Tasks[index] = changed;
                    return Answer(200, "OK", true);
                case "SchedulePowerTaskMdaService.DeleteTask":
                    return Tasks.RemoveAll(t => (string)t["id"] == (string)argument) > 0
                        ? Answer(200, "OK", true)
                        : Answer(404, $"没有 id 为 {argument} 的任务", null);
                default:
                    return Answer(404, $"未知的服务或方法：{service}.{method}", null);
            }
        }

        private static JObject Answer(int returnCode, string message, JToken returnValue)
        {
            return new JObject { ["ReturnCode"] = returnCode, ["Message"] = message, ["ReturnValue"] = returnValue };
        }
    }
}
