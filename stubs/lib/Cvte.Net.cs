// 替身：Cvte.Net.Http 与 Cvte.Net.WebServices（CVTE 内部网络库，无公开包）。只实现本项目调用到的成员：
// WebService 向 http://{Host}{PathAbsolute} 发真实的 HTTP 请求，GET 把请求的数据成员放进查询串，POST 以 JSON 作为正文。
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Cvte.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cvte.Net.Http
{
    public class JsonRequest
    {
    }

    public class JsonResponse
    {
        public virtual bool IsSuccessBusiness => true;

        public bool Success { get; set; }

        public string Error { get; set; }

        public string Html { get; set; }
    }

    public enum RequestMethods
    {
        Get,
        Post
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequestAttribute : Attribute
    {
        public string PathAbsolute { get; set; }

        public RequestMethods Method { get; set; }
    }
}

namespace Cvte.Net.WebServices
{
    public class WebService
    {
        private static readonly HttpClient Client = new HttpClient();

        public string Host { get; set; }

        public Task<T> GetAsync<T>(JsonRequest request) where T : JsonResponse, new()
        {
            return SendAsync<T>(request);
        }

        public Task<T> PostAsync<T>(JsonRequest request) where T : JsonResponse, new()
        {
            return SendAsync<T>(request);
        }

        private async Task<T> SendAsync<T>(JsonRequest request) where T : JsonResponse, new()
        {
            var attribute = (RequestAttribute)Attribute.GetCustomAttribute(request.GetType(), typeof(RequestAttribute));
            var url = $"http://{Host}{attribute.PathAbsolute}";
            var data = JObject.FromObject(request);
            try
            {
                HttpResponseMessage message;
                if (attribute.Method == RequestMethods.Get)
                {
                    var query = string.Join("&", data.Properties().Select(p => Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(p.Value.ToString())));
                    message = await Client.GetAsync(url + "?" + query).ConfigureAwait(false);
                }
                else
                {
                    message = await Client.PostAsync(url, new StringContent(data.ToString(), Encoding.UTF8, "application/json")).ConfigureAwait(false);
                }

                var html = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
                var response = JsonConvert.DeserializeObject<T>(html) ?? new T();
                response.Html = html;
                response.Success = message.IsSuccessStatusCode && response.IsSuccessBusiness;
                if (!response.Success)
                {
                    response.Error = $"{(int)message.StatusCode} {message.ReasonPhrase}";
                }

                return response;
            }
            catch (Exception e) when (e is HttpRequestException || e is JsonException)
            {
                return new T { Error = e.Message };
            }
        }
    }
}
