/*
 * Thin static wrappers over Json.NET's JsonConvert with its default settings, turning an object
 * into JSON text and JSON text back into a T.
 */
using Newtonsoft.Json;

namespace Dss.Business
{
    /// <summary>
    /// JSON 序列化工具
    /// </summary>
    public static class Serializer
    {
        public static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
