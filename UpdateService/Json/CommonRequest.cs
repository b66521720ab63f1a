/*
 * Carries the appKey, versionCode and appName fields shared by every request type; each DataMember
 * name sets the JSON key.
 */
using System.Runtime.Serialization;
using Cvte.Net.Http;

namespace UpdateService
{
    [DataContract]
    public class CommonRequest : JsonRequest
    {
        [DataMember(Name = "appKey")]
        public string AppKey { get; set; }
        [DataMember(Name = "versionCode")]
        public string VersionCode { get; set; }
        [DataMember(Name = "appName")]
        public string AppName { get; set; }
    }
}
