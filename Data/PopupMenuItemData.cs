/*
 * Carries data between parts of the launcher: an event argument holding the text of an error
 * message, and a plain record describing one popup menu item.
 */
using System;

namespace Com.TalmeRex.Launcher.WinX.Data
{
    public class ErrorMessageEventArgs : EventArgs
    {
        public string ErrorMessage { get; private set; }

        public ErrorMessageEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }
    }

    public class PopupMenuItemData
    {
        public string Title { get; set; }
        public string Shortcut { get; set; }
        public string IconText { get; set; }
        public int ResourceId { get; set; }
    }
}
