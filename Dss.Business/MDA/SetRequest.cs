/*
 * Describes a service call as JSON. The fields are named exactly ServiceName, MethodName,
 * Arguments and Timeout, because no JsonProperty gives another name.
 */
using Newtonsoft.Json;

namespace Dss.Business.MDA
{
    [JsonObject]
    public class SetRequest
    {
        [JsonProperty]
        public string ServiceName { get; set; }

        [JsonProperty]
        public string MethodName { get; set; }

        [JsonProperty]
        public object Arguments { get; set; }

        [JsonProperty]
        public int Timeout { get; set; }
    }
}
