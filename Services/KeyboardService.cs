using System;
using System.Threading.Tasks;

using Android.Util;
using Android.Views;

using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;

using static Com.TalmeRex.Launcher.WinX.Utility.BaseUtilities;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Turns raw key, gesture and mouse input into launcher actions and raises events for the parts
    /// of the app that subscribe to them.
    /// </summary>
    public class KeyboardService : IDisposable
    {
        private MainActivity mainActivity;
        public delegate Task EventHandlerAsync(object sender, EventArgs e);
        public event EventHandlerAsync BackKeyPressedAsync;
        public event EventHandler DesktopRightShiftRequested;
        public event EventHandler DesktopLeftShiftRequested;
        public delegate void SwipeEventHandler(object sender, Data.App.SwipeEventArgs e);
        public event SwipeEventHandler Swiped;
        public event EventHandler MouseRightClicked;
        /// <summary>
        /// Remembers the last key pressed for only 2400 ms; once that has passed it reads as
        /// Keycode.A, which is not Ctrl, so a stale Ctrl press cannot start a shortcut.
        /// </summary>
        private Keycode PreviousKeyPressed
        {
            get
            {
                if (IsTimeWithinThreshold(keyClickTime, 2400))
                {
                    return previousKeyPressed;
                }
                return Keycode.A;
            }
            // Setting the key also restarts the time window, so each new press gets a fresh 2400
            // ms.
            set { previousKeyPressed = value; keyClickTime = DateTime.Now; }
        }
        /// <summary>
        /// Keycode.A acts as the "no relevant key" value; every reset in this class goes back to
        /// it.
        /// </summary>
        private Keycode previousKeyPressed = Keycode.A;
        private DateTime keyClickTime;
        private bool disposedValue;
        public KeyboardService(MainActivity mainActivity)
        {
            this.mainActivity = mainActivity;
        }

        /// <summary>
        /// Notifies anyone who is interested that a swipe gesture up from left occured.
        /// </summary>
        /// <remarks>
        /// To receive this notification, subscribe to the <see cref="Swiped"/> event and use
        /// the parameter of type <see cref="Data.App.SwipeEventArgs"/> to 
        /// determine where the swipe occured.
        /// </remarks>
        internal void OnSwipeUpFromLeft()
        {
            Swiped?.Invoke(this, new Data.App.SwipeEventArgs(GestureMotion.UpFromLeft));
        }

        /// <summary>
        /// Notifies anyone who is interested that a swipe gesture up from right occured.
        /// </summary>
        /// <remarks>
        /// To receive this notification, subscribe to the <see cref="Swiped"/> event and use
        /// the parameter of type <see cref="Data.App.SwipeEventArgs"/> to 
        /// determine where the swipe occured.
        /// </remarks>
        internal void OnSwipeUpFromRight()
        {
            Swiped?.Invoke(this, new Data.App.SwipeEventArgs(GestureMotion.UpFromRight));
        }

        /// <summary>
        /// Notifies anyone who is interested that a swipe gesture down from left occured.
        /// </summary>
        /// <remarks>
        /// To receive this notification, subscribe to the <see cref="Swiped"/> event and use
        /// the parameter of type <see cref="Data.App.SwipeEventArgs"/> to 
        /// determine where the swipe occured.
        /// </remarks>
        internal void OnSwipeDownFromLeft()
        {
            Swiped?.Invoke(this, new Data.App.SwipeEventArgs(GestureMotion.DownFromLeft));
        }

        /// <summary>
        /// Notifies anyone who is interested that a swipe gesture down from right occured.
        /// </summary>
        /// <remarks>
        /// To receive this notification, subscribe to the <see cref="Swiped"/> event and use
        /// the parameter of type <see cref="Data.App.SwipeEventArgs"/> to 
        /// determine where the swipe occured.
        /// </remarks>
        internal void OnSwipeDownFromRight()
        {
            Swiped?.Invoke(this, new Data.App.SwipeEventArgs(GestureMotion.DownFromRight));
        }

        internal bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Capture the back key when it comes via mouse
            if (keyCode == Keycode.Back && e.Source == InputSourceType.Mouse)
            {
                IconizedMenu.DismissCurrentMenu();
                MouseRightClicked?.Invoke(this, new EventArgs());
                return true;
            }

            // Only the first Back event is handled, so holding the key does not fire again on
            // repeats; it is always consumed here.
            if (keyCode == Keycode.Back && e.RepeatCount == 0)
            {
                // Closing an open overlay view comes first, and the back event is raised only when
                // nothing was showing, so one press never does both.
                UpdateDynamicViewsVisibility(mainActivity, null, out bool isViewShown);
                if (!isViewShown)
                {
                    // The async handler is not awaited, so the key method returns at once and
                    // errors from handlers do not reach this call.
                    BackKeyPressedAsync?.Invoke(this, new EventArgs());
                }
                return true;
            }

            bool handleKey = false;

            // A combination counts only when Ctrl was the last key down within the time window;
            // Ctrl has to be pressed before the second key.
            if (PreviousKeyPressed == Keycode.CtrlLeft || PreviousKeyPressed == Keycode.CtrlRight)
            {
                switch (keyCode)
                {
                    case Keycode.F: // Ctrl + F -> Search Everything
                        Views.WindowsTaskBarLayout.OnButtonClickAsync(Resource.Id.search_everything_start_item);
                        handleKey = true;
                        break;
                    case Keycode.S: // Ctrl + S -> All Apps View
                        Views.WindowsTaskBarLayout.OnButtonClickAsync(mainActivity.LauncherSettings.IsWindows11Mode ? Resource.Id.allAppsBtnWin11 : Resource.Id.allAppsBtnWin10);
                        handleKey = true;
                        break;
                    case Keycode.M: // Ctrl + M -> File Picker
                        Views.WindowsTaskBarLayout.OnButtonClickAsync(Resource.Id.filePickerButton);
                        handleKey = true;
                        break;
                    case Keycode.P: // Ctrl + P -> Personalize
                        Views.WindowsStartViewLayoutBase.OnPersonalizeButtonClickAsync(null, null);
                        handleKey = true;
                        break;
                    case Keycode.H: // Ctrl + H -> Help
                        Views.AboutPageView.OnHelpButtonClickAsync(null, null);
                        handleKey = true;
                        break;
                    case Keycode.I: // Ctrl + I -> Settings
                        Views.WindowsStartViewLayoutBase.OnSettingsButtonClick(null, null);
                        handleKey = true;
                        break;
                    case Keycode.W: // Ctrl + W -> Select Widget
                        mainActivity.WindowsTaskBarLayout.SelectWidget();
                        handleKey = true;
                        break;
                    case Keycode.T: // Ctrl + T -> Add Shortcut
                        mainActivity.AppService.AddShortcut();
                        handleKey = true;
                        break;
                    case Keycode.N: // Ctrl + N -> New Folder
                        mainActivity.AppService.CreateNewFolder();
                        handleKey = true;
                        break;
                    case Keycode.DpadRight: // Ctrl + Right -> Shift Desktop Right
                        DesktopRightShiftRequested?.Invoke(this, new EventArgs());
                        handleKey = true;
                        break;
                    case Keycode.DpadLeft: // Ctrl + Left -> Shift Desktop Left
                        DesktopLeftShiftRequested?.Invoke(this, new EventArgs());
                        handleKey = true;
                        break;
                }
            }
            // Handled combinations return before the previous key is updated, so Ctrl stays
            // remembered and Ctrl+F then Ctrl+S can run while Ctrl is held.
            if (handleKey)
            {
                return true;
            }

            // Recorded before the check below, so the Escape path also updates the previous key.
            PreviousKeyPressed = keyCode;

            // Capture the Escape key on the keyboard to go Home
            if (keyCode == Keycode.Escape && e.Source == InputSourceType.Keyboard)
            {
                mainActivity.WindowsTaskBarLayout.OnHomeButtonClick();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called whenever a key is released. The focused window
        /// will pass key uped events to this method. Intercept this event
        /// to capture key pressed at window level.
        /// </summary>
        internal bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            // Only releasing the remembered key clears it. Releasing another key leaves a held
            // Ctrl in place for a combination.
            if (PreviousKeyPressed == keyCode)
            {
                PreviousKeyPressed = Keycode.A;
                return true;
            }
            return false;
        }

        #region IDisposable Support
        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Clearing the events drops the references to subscribers, so this service no
                    // longer keeps them reachable.
                    BackKeyPressedAsync = null;
                    DesktopRightShiftRequested = null;
                    DesktopLeftShiftRequested = null;
                    Swiped = null;
                    MouseRightClicked = null;
                    mainActivity = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
