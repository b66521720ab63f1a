/*
 * Numbers the input sources carried in the "type" field of CurrentInputSourceInfo; Unknown is -1.
 */
namespace Dss.Business.Mda
{
    public enum InputType
    {
        Unknown = -1,
        PcModule = 0,
        AndroidModule = 1,
        HDMI = 2,
        VGA = 3,
        ATV = 4,
        DTV = 5,
        AV = 6,
        YPBPR = 7,
        TVModule = 8
    }
}
