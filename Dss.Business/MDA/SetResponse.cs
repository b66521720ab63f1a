/*
 * Reply shape that Json.NET fills from JSON: a numeric ReturnCode and a Message text.
 */
using Newtonsoft.Json;

namespace Dss.Business.MDA
{
    [JsonObject]
    public class SetResponse
    {
        [JsonProperty]
        public int ReturnCode { get; set; }

        [JsonProperty]
        public string Message { get; set; }
    }
}
