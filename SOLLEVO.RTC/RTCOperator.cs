/*
 * A public static entry point that runs each operation through the direct port path first. On any
 * exception it repeats the operation through the command-line tool path. Both service instances
 * are created once and shared by all calls. Only an exception triggers the fallback: a false
 * result from the first path's state check is returned as it is, and an exception from the tool
 * path reaches the caller.
 */
using System;

// ReSharper disable once CheckNamespace
namespace SOLLEVO.RTC
{
    public class RTCOperator
    {
        private static readonly WinIoService WinIoService = new WinIoService();
        private static readonly IoControlCmosService IoControlCmosService = new IoControlCmosService();

        public static void SetRTC(int hour, int minute, int second)
        {
            // Out-of-range arguments also throw here, so they reach the tool path, which rejects
            // them the same way.
            try
            {
                WinIoService.SetTime(hour, minute, second);
            }
            catch (Exception)
            {
                IoControlCmosService.SetTime(hour, minute, second);
            }
        }

        public static Tuple<int, int, int> GetRTC()
        {
            try
            {
                return WinIoService.GetTime();
            }
            catch (Exception)
            {
                return IoControlCmosService.GetTime();
            }
        }

        public static bool IsEnable()
        {
            try
            {
                return WinIoService.GetRtcState();
            }
            catch (Exception)
            {
                return IoControlCmosService.GetRtcState();
            }
        }

        public static void EnableRTC()
        {
            try
            {
                WinIoService.SetRtcState(true);
            }
            catch (Exception)
            {
                IoControlCmosService.SetRtcState(true);
            }
        }

        public static void DisableRTC()
        {
            try
            {
                WinIoService.SetRtcState(false);
            }
            catch (Exception)
            {
                IoControlCmosService.SetRtcState(false);
            }
        }
    }
}
