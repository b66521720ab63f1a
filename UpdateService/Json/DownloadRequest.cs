/*
 * POST body for /v2/download: the common fields plus updateType, which defaults to 1, and
 * excludeFreeze, which is false unless the caller sets it.
 */
using System.Runtime.Serialization;
using System.Security.AccessControl;
using Cvte.Net.Http;

namespace UpdateService
{
    [DataContract]
    [Request(PathAbsolute = "/v2/download", Method = RequestMethods.Post)]
    public class DownloadRequest : CommonRequest
    {
        [DataMember(Name = "updateType")]
        public int UpdateType { get; set; } = 1;
        [DataMember(Name = "excludeFreeze")]
        public bool ExcludeFreeze { get; set; }
    }
}
