/*
 * Relays Windows session switch events to the handler stored in OnSessionSwitch, once Init has
 * subscribed to SystemEvents; with no handler set, events are dropped.
 */
using Microsoft.Win32;
using System;

namespace Lanrafen.Launcher.Libraries
{
    public static class WinNativeAccess
    {
        public static Action<SessionSwitchReason> OnSessionSwitch;

        /// <summary>
        /// WindowsNativeAccess初期化
        /// </summary>
        public static void Init()
        {
            // Each call adds another subscription, so calling Init twice delivers each event
            // twice.
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
        }

        public static void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e){
            OnSessionSwitch?.Invoke(e.Reason);
        }
    }
}
