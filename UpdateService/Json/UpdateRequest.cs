/*
 * GET to /v2/update with the common fields plus updateType, which defaults to 1.
 */
using System.Runtime.Serialization;
using Cvte.Net.Http;

namespace UpdateService
{
    [DataContract]
    [Request(PathAbsolute = "/v2/update", Method = RequestMethods.Get)]
    public class UpdateRequest : CommonRequest
    {
        [DataMember(Name = "updateType")]
        public int UpdateType { get; set; } = 1;
    }
}
