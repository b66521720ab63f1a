/*
 * The contract both access paths share: set or read an hour, minute and second, and get or switch
 * an on/off state.
 */
using System;

namespace SOLLEVO.RTC
{
    // ReSharper disable once InconsistentNaming
    internal interface IRtcService
    {
        void SetTime(int hour, int minute, int second);

        Tuple<int, int, int> GetTime();

        bool GetRtcState();

        void SetRtcState(bool state);
    }
}
