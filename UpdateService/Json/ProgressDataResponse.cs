/*
 * Progress payload. AutoUpdater reads Type, State and Progress and treats Install together with
 * Succeed as completion. State and type are read into the ActionState and ActionType enums.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Cvte.Net.Http;

namespace UpdateService
{
    [DataContract]
    public class ProgressDataResponse : JsonResponse
    {
        [DataMember(Name = "dstInstallPath")]
        public string DstInstallPath { get; set; }
        [DataMember(Name = "localFilePath")]
        public string LocalFilePath { get; set; }
        [DataMember(Name = "progress")]
        public double Progress { get; set; }
        [DataMember(Name = "state")]
        public ActionState State { get; set; }
        [DataMember(Name = "type")]
        public ActionType Type { get; set; }
    }
}
