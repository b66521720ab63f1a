/*
 * Payload inside the update, download and install replies, mapping the service's JSON keys onto
 * properties; version codes stay as strings.
 */
using System.Runtime.Serialization;
using Cvte.Net.Http;

namespace UpdateService
{
    /// <summary>
    /// Used as the Data type by InstallResponse, UpdateResponse and DownloadResponse. It inherits
    /// JsonResponse and does not override IsSuccessBusiness.
    /// </summary>
    [DataContract]
    public class DataResponse : JsonResponse
    {
        /// <summary>
        /// 升级包下载 URL 地址
        /// </summary>
        [DataMember(Name = "delta")]
        public string Delta { get; set; }
        [DataMember(Name = "downloadUrl")]
        public string DownloadUrl { get; set; }
        [DataMember(Name = "dstVersionCode")]
        public string DstVersionCode { get; set; }
        /// <summary>
        /// 升级包md5(32)
        /// </summary>
        [DataMember(Name = "fileMd5")]
        public string FileMD5 { get; set; }
        /// <summary>
        /// 文件大小
        /// 单位:K
        /// </summary>
        [DataMember(Name = "fileSize")]
        public int FileSize { get; set; }
        /// <summary>
        /// 是否存在冻结
        /// </summary>
        [DataMember(Name = "hasFreeze")]
        public bool HasFreeze { get; set; }
        /// <summary>
        /// 是否强制更新
        /// </summary>
        [DataMember(Name = "isForceUpdate")]
        public bool IsForceUpdate { get; set; }
        /// <summary>
        /// 本地最新升级包MD5的MAC
        /// </summary>
        [DataMember(Name = "mac")]
        public string MAC { get; set; }
        /// <summary>
        /// 状态查询地址
        /// </summary>
        [DataMember(Name = "queryUrl")]
        public string QueryUrl { get; set; }
        [DataMember(Name = "srcVersionCode")]
        public string SrcVersionCode { get; set; }
        [DataMember(Name = "versionDesc")]
        public string VersionDesc { get; set; }
    }

    /// <summary>
    /// Binds the envelope to DataResponse for GetDownloadResultAsync; it declares nothing of its
    /// own.
    /// </summary>
    public class DownloadResponse : CommonResponse<DataResponse>
    {
    }
}
