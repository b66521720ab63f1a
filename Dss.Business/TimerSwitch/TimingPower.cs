/*
 * Reads scheduled boot times from the registry and ends the Windows session. TimingPower reuses
 * the shutdown parser on its own key. Win32 enables the shutdown privilege on the process token
 * and then asks Windows to log off, shut down, reboot or power off.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dss.Business.TimerSwitch
{
    public class TimingPower
    {
        private const string BootRegPath = "SOFTWARE\\WOW6432Node\\SOLLEVO\\Settings\\TimingPower\\Boot";

        /// <summary>
        /// 获取注册表中全部的定时开机时间，格式与定时关机相同
        /// </summary>
        public static List<TimerModel> GetAllBootTimer()
        {
            // Each enabled registry value yields one TimerModel per listed weekday; a missing key
            // gives an empty list.
            return TimingShutdownAction.GetTimerModelList(BootRegPath);
        }
    }

    public class Win32
    {
        //token privilege constants
        const int SePrivilegeEnabled = 0x00000002;
        const int TokenQuery = 0x00000008;
        const int TokenAdjustPrivileges = 0x00000020;
        const string SeShutdownName = "SeShutdownPrivilege";

        #region --PInvoke bits--
        /// <summary>
        /// Mirrors a token-privileges structure that holds one privilege. Pack = 1 places the
        /// 8-byte LUID directly after the 4-byte count, as the native layout does; default packing
        /// would insert padding there.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        [DllImport("kernel32.dll", ExactSpelling = true)]
        static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr hProcessToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        static extern bool AdjustTokenPrivileges(IntPtr hToken, bool disableAllPrivileges, ref TokPriv1Luid newState, Int32 bufferLength, IntPtr previousState, IntPtr returnLength);

        [DllImport("user32.dll")]
        static extern bool ExitWindowsEx(ExitWindows uFlags, ShutdownReason dwReason);

        /// <summary>
        /// The flags combine; for example, ShutDown | Force is 0x05.
        /// </summary>
        [FlagsAttribute]
        public enum ExitWindows : uint
        {
            LogOff = 0x00,
            ShutDown = 0x01,
            Reboot = 0x02,
            Force = 0x04,
            PowerOff = 0x08,
            ForceIfHung = 0x10,
        }

        [FlagsAttribute]
        enum ShutdownReason : uint
        {
            MajorOther = 0x00000000,
        }
        #endregion

        /// <summary>
        /// ExitWindowsEx needs the shutdown privilege enabled in the calling process's token. So
        /// the token is opened with adjust and query rights, the privilege's LUID is looked up and
        /// enabled, and only then is the request made.
        /// </summary>
        public static void DoExitWindows(ExitWindows flag)
        {
            IntPtr currentProcess = GetCurrentProcess();

            TokPriv1Luid tp;
            IntPtr hproctoken = IntPtr.Zero;
            OpenProcessToken(currentProcess, (TokenAdjustPrivileges | TokenQuery), ref hproctoken);
            tp.Count = 1;
            tp.Luid = 0L;
            tp.Attr = SePrivilegeEnabled;
            // A null host looks the privilege up on the local system.
            LookupPrivilegeValue(null, SeShutdownName, ref tp.Luid);
            AdjustTokenPrivileges(hproctoken, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);

            ExitWindowsEx(flag, ShutdownReason.MajorOther);
        }
    }
}
