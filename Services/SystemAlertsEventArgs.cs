using System;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// A system alert broadcast: its intent action (for example
    /// "android.intent.action.BATTERY_LOW").
    /// </summary>
    public class SystemAlertsEventArgs : EventArgs
    {
        public string Action { get; private set; }

        public SystemAlertsEventArgs(string action)
        {
            Action = action;
        }
    }
}
