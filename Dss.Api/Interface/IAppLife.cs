/*
 * Contract for an application lifetime hub: code raises ready, closing, exit, other-instance and
 * popup notifications through the Raise methods, and listeners subscribe to the matching events.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Cvte.Windows;

namespace Dss.Api.Interface
{
    public interface IAppLife
    {
        bool IsReady { get; set; }
        event EventHandler Ready;

        event ExitEventHandler Exit;

        event EventHandler<CancelEventArgs> Closing;

        event EventHandler<OtherInstanceStartedUpEventArgs> OtherInstanceStartup;

        event EventHandler<int> Popup;

        void RaiseReady(object sender, EventArgs args);

        /// <summary>
        /// Closing handlers can set Cancel on args for the caller to check afterward.
        /// </summary>
        void RaiseClosing(object sender, CancelEventArgs args);
        void RaiseExit(object sender, ExitEventArgs args);
        void RaiseOtherInstanceStartup(object sender, OtherInstanceStartedUpEventArgs args);
        void RaisePopup(object sender, int countDownTime);
    }
}
