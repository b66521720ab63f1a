/*
 * Wraps requests to MDA services for the current input source and for scheduled boot tasks.
 * InitMdaService must run once before any request is made. Each call builds an MdaRequest from a
 * service name, a method name, an argument and a last argument of 0. Replies arrive as JSON
 * strings and are parsed with Json.NET. Every method except SetCurrentInputSource catches
 * failures, logs them and returns a fallback instead of throwing.
 */
using System;
using System.Threading.Tasks;
using Cvte.IO;
using SOLLEVO.MDA.Communication.MdaMessage;
using SOLLEVO.MDA.Communication.MdaClient;
using System.Collections.Generic;
using SOLLEVO.MDA.Communication.Utils;
using Dss.Business.TimerSwitch;
using Newtonsoft.Json;

namespace Dss.Business.Mda
{
    /// <summary>
    /// Maps the JSON returned by GetCurrentSourceInfo. Json.NET fills "type" into an InputType from
    /// either a number or a member name.
    /// </summary>
    public class CurrentInputSourceInfo
    {
        [Newtonsoft.Json.JsonProperty("connected")]
        public bool Connected { set; get; }

        [Newtonsoft.Json.JsonProperty("hasSignal")]
        public bool HasSignal { set; get; }

        [Newtonsoft.Json.JsonProperty("type")]
        public InputType Type { set; get; }

        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { set; get; }
    }

    /// <summary>
    /// 通道与定时开机任务的 MDA 服务类
    /// </summary>
    public class MdaService
    {
        /// <summary>
        /// MDA clientId
        /// </summary>
        private const string MdaClientId = "com.cvte.sollevo.TimerBootShutDown";

        /// <summary>
        /// 使用前必须进行初始化操作
        /// </summary>
        public static void InitMdaService()
        {
            MdaClient.Init(MdaClientId);
        }

        public static async Task<CurrentInputSourceInfo> GetCurrentInputSource()
        {
            try
            {
                var result = await MdaRequestExtension.Request<string>(new MdaRequest("InputSourceMdaService", "GetCurrentSourceInfo", null, 0));
                // Any failure of the request or of the parsing returns null, so callers must check
                // for it.
                return JsonConvert.DeserializeObject<CurrentInputSourceInfo>(result);
            }
            catch (Exception ex)
            {
                Log.Info("获取当前通道错误 " + ex.Message);
                return null;
            }
        }

        public static async Task SetCurrentInputSource(string module)
        {
            // There is no catch here, so request failures reach the caller. The reply is only
            // logged, not checked.
            var result = await MdaRequestExtension.Request(new MdaRequest("InputSourceMdaService", "SetCurrentSourceId", module, 0), false);
            Log.Info($"【InputSourceMdaService SetCurrentSourceId】 ReturnCode : {result.ReturnCode} Message : {result.Message} ReturnValue : {result.ReturnValue}");
        }

        /// <summary>
        /// 获取bootTaskList
        /// 获取定时开机时间 注意！！！返回的列表包含一些已经失效到的时间
        /// </summary>
        /// <returns></returns>
        public static async Task<List<TimerModel>> GetBootTaskList()
        {
            List<TimerModel> timerModels = new List<TimerModel>();
            try
            {
                string result = await MdaRequestExtension.Request<string>(new MdaRequest("SchedulePowerTaskMdaService", "GetTaskList", null, 0));

                Log.Info("【MDA GetBootTaskList】 " + result);

                // Json.NET returns null for a literal "null" reply, so this method can return null
                // as well as the empty list.
                timerModels = JsonConvert.DeserializeObject<List<TimerModel>>(result);
                return timerModels;
            }
            catch (Exception ex)
            {
                Log.Info("获取定时开机时间出现错误 " + ex.Message);
                // On failure the caller gets the empty list created above, which looks the same as
                // having no tasks.
                return timerModels;
            }

        }

        /// <summary>
        /// 添加 定时开机任务
        /// </summary>
        public static async Task<string> SetBootTask(string bootTaskContent)
        {
            Log.Info("给 MDA SchedulePowerTaskMdaService AddTask 发送的参数 " + bootTaskContent);
            try
            {
                // The reply is the new task's id; an empty string from the catch below signals
                // that the request failed.
                string id = await MdaRequestExtension.Request<string>(new MdaRequest("SchedulePowerTaskMdaService", "AddTask", bootTaskContent, 0));
                Log.Info("【MDA AddTask】返回 " + id);
                return id;
            }
            catch (Exception ex)
            {
                Log.Info("定时开机【MDA AddTask】出现错误 " + ex.Message);
                return string.Empty;
            }
        }
        /// <summary>
        /// 更新 定时开机任务
        /// </summary>
        /// <param name="bootTaskContent"></param>
        public static async Task UpdateBootTask(string bootTaskContent)
        {
            Log.Info("给 MDA SchedulePowerTaskMdaService UpdateTask 发送的参数 " + bootTaskContent);
            try
            {
                // A failure is logged and not rethrown, so the caller cannot tell whether the
                // update was applied.
                await MdaRequestExtension.Request(new MdaRequest("SchedulePowerTaskMdaService", "UpdateTask", bootTaskContent, 0), false);
            }
            catch (Exception ex)
            {
                Log.Info("定时开机【MDA UpdateTask】出现错误 " + ex.Message);
            }
        }
        /// <summary>
        /// 删除 定时开机任务
        /// </summary>
        /// <param name="bootTaskId"></param>
        public static async Task DeleteBootTask(string bootTaskId)
        {
            Log.Info("给 MDA SchedulePowerTaskMdaService DeleteTask 发送的参数 " + bootTaskId);
            try
            {
                // As with UpdateBootTask, a failure is only logged, so the caller cannot tell
                // whether the task was deleted.
                await MdaRequestExtension.Request(new MdaRequest("SchedulePowerTaskMdaService", "DeleteTask", bootTaskId, 0), false);
            }
            catch (Exception ex)
            {
                Log.Info("定时开机【MDA DeleteTask】出现错误 " + ex.Message);
            }
        }
    }
}
