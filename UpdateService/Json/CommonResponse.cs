/*
 * Generic reply envelope of code, data and message. IsSuccessBusiness is true only when code is 0,
 * and each concrete response fixes the type of Data.
 */
using System.Runtime.Serialization;
using Cvte.Net.Http;

namespace UpdateService
{
    [DataContract]
    public class CommonResponse<T> : JsonResponse
    {
        [DataMember(Name = "code")]
        public int Code { get; set; }
        [DataMember(Name = "data")]
        public T Data { get; set; }
        [DataMember(Name = "message")]
        public string Message { get; set; }
        public override bool IsSuccessBusiness => Code == 0;
    }
}
