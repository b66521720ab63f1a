/*
 * Gives the application one place to announce lifecycle moments. Each Raise method forwards its
 * sender and arguments unchanged to that event's subscribers and does nothing when none are
 * attached.
 */
using Dss.Api.Interface;
using System;
using System.ComponentModel;
using System.Windows;
using Cvte.Windows;

namespace Dss.Business.Implement
{
    public class AppLife : IAppLife
    {
        /// <summary>
        /// No Raise method shown here changes this flag.
        /// </summary>
        public bool IsReady { get; set; }

        public event EventHandler Ready;

        public event ExitEventHandler Exit;

        public event EventHandler<CancelEventArgs> Closing;

        public event EventHandler<OtherInstanceStartedUpEventArgs> OtherInstanceStartup;

        public event EventHandler<int> Popup;

        public void RaiseExit(object sender, ExitEventArgs args)
        {
            Exit?.Invoke(sender, args);
        }

        public void RaiseReady(object sender, EventArgs args)
        {
            Ready?.Invoke(sender, args);
        }

        public void RaiseClosing(object sender, CancelEventArgs args)
        {
            // All handlers share this CancelEventArgs, so after the call returns the caller can
            // read Cancel to see whether any handler asked to stop closing.
            Closing?.Invoke(sender, args);
        }

        public void RaiseOtherInstanceStartup(object sender, OtherInstanceStartedUpEventArgs args)
        {
            OtherInstanceStartup?.Invoke(sender, args);
        }


        /// <summary>
        /// The int payload is the countdown length; TimingShutdownAction.ShutDown raises it with
        /// 60.
        /// </summary>
        public void RaisePopup(object sender, int countDownTime)
        {
            Popup?.Invoke(sender, countDownTime);
        }
    }
}
