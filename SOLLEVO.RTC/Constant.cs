/*
 * A bit mask, 0x20, and its one-byte complement, 0xDF, used by both register paths.
 */
namespace SOLLEVO.RTC
{
    internal class Constant
    {
        public const int EnableValue = 0x20;
        public const int DisableValue = 0xDF;
    }
}
