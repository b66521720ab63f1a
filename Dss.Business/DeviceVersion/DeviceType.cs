namespace Dss.Business.DeviceVersion
{
    /// <summary>
    /// V5 is 0, the enum default. Reordering changes what numeric config text maps to.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// 五代机
        /// </summary>
        V5,
        /// <summary>
        /// 三代机
        /// </summary>
        V3
    }
}
