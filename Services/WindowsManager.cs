/*
 * Places launcher windows on the desktop view and tracks each one alongside a peg control in the
 * window tray. The desktop size is read from the desktop view, less the taskbar height unless the
 * taskbar is hidden. CreateNewWindowAsync either reuses an existing instance or builds a new
 * window. A new window is registered in windowsList, added to the desktop, filled with its
 * scenario and paired with a tray peg through pegToWindowDictionary. RemoveView reverses each of
 * those registrations and is also the rollback when creation fails.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
using Com.TalmeRex.Launcher.WinX.Data;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    public class WindowsManager : WindowsManagerBase
    {
        #region Fields

        private static readonly string TAG = "TalmeRexWinX_" + typeof(WindowsManager).Name;

        #endregion Fields

        #region Constructors

        public WindowsManager(MainActivityBase mainActivity) : base(mainActivity)
        {
        }

        #endregion Constructors

        /// <summary>
        /// The width is read from the live desktop view each time, so it reflects the current
        /// layout.
        /// </summary>
        public override int DesktopWidth => this.MainActivity.FindViewById<DesktopView>(Resource.Id.view_desktop).Width;

        public override int DesktopHeight
        {
            get
            {
                // For example, a desktop view 1920 high with a 96-high taskbar gives 1824. If
                // HideTaskBar is set, the result is the full 1920.
                var desktopView = this.MainActivity.FindViewById<DesktopView>(Resource.Id.view_desktop);
                var windowsTaskBarLayout = this.MainActivity.FindViewById<WindowsTaskBarLayout>(Resource.Id.wintaskbar_layout);
                var taskBarHeight = this.MainActivity.LauncherSettings.HideTaskBar ? 0 : windowsTaskBarLayout.Height;
                return desktopView.Height - taskBarHeight;
            }
        }

        public override async Task CreateNewWindowAsync(string windowType, string windowId, DesktopAffiliation desktopAffiliation, object input = null)
        {
            WindowsViewLayout windowView = null;
            try
            {
                // Other dynamic views are hidden before a window is shown or created.
                BaseUtilities.UpdateDynamicViewsVisibility(this.MainActivity, null, out _, false);
                // When an instance should be reused, its window is made visible through its peg
                // and given the new input instead of creating a second window.
                if (!ShouldCreateNewInstance(windowType, windowId, desktopAffiliation, out var existingView))
                {
                    MakeCorrespondingWindowViewVisible(existingView.PegView);

                    await existingView.ChildWindow.UpdateWindowInputAsync(input);

                    return;
                }

                var windowViewLocation = this.MainActivity.LauncherSettings.GetWindowViewLocation(windowType);

                windowView = (WindowsViewLayout)this.MainActivity.LayoutInflater.Inflate(Resource.Layout.WindowsViewLayout, null);
                var windowPegsTray = this.MainActivity.FindViewById<LinearLayout>(Resource.Id.windowPegsTray);

                // The window is added to windowsList before any step that can throw, so RemoveView
                // in the catch block can take it off the list again.
                windowsList[windowType].Add(windowView);

                windowView.Initialize(this.MainActivity, windowType, desktopAffiliation);
                // The position comes from the stored location for this window type, not from any
                // earlier instance.
                windowView.SetLocation(windowViewLocation, false);

                this.MainActivity.FindViewById<DesktopView>(Resource.Id.view_desktop).AddView(windowView);

                await windowView.AddScenarioViewAsync(windowType, windowId, input);

                var windowPegControl = new WindowPegControl(this.MainActivity);

                windowPegControl.Initialize(this, windowView.Icon, windowView.Name);
                windowPegsTray.AddView(windowPegControl);
                // This mapping lets a peg tap find its window. RemoveView deletes it using
                // windowView.PegView, which is set on the next step.
                pegToWindowDictionary.Add(windowPegControl, windowView);

                windowView.PegView = windowPegControl;

                // The new window becomes the front window once its peg is registered.
                BringWindowToFront(windowView);
            }
            catch (Exception exc)
            {
                // A failure is logged and a half built window is taken off the list, the desktop and
                // the tray again.
                Log.Error(TAG, $"CreateNewWindowAsync. Exception: {exc}");
                RemoveView(windowView);
            }
        }

        /// <summary>
        /// Undoes CreateNewWindowAsync: the type list, desktop view, peg map and tray, and every
        /// reference to the removed window as active, pre double tap or minimized window.
        /// </summary>
        public override void RemoveView(IWindowView windowsView)
        {
            try
            {
                if (windowsView is null)
                {
                    return;
                }

                // A window view that is not a WindowsViewLayout makes this cast throw, and the
                // catch block logs the failure.
                var windowView = (WindowsViewLayout)windowsView;
                this.windowsList[windowView.WindowType].Remove(windowView);

                var desktopView = this.MainActivity.FindViewById<DesktopView>(Resource.Id.view_desktop);
                desktopView?.RemoveView(windowView);

                var windowPegControl = windowView.PegView;

                if (windowPegControl is not null)
                {
                    pegToWindowDictionary.Remove(windowPegControl);
                    var windowPegsTray = this.MainActivity.FindViewById<LinearLayout>(Resource.Id.windowPegsTray);
                    windowPegsTray?.RemoveView(windowPegControl);
                    // The active peg is cleared before the peg is disposed, so the active peg
                    // reference does not point to a disposed control.
                    if (activePegView == windowPegControl)
                    {
                        SetActiveWindowPeg(null);
                    }
                    windowPegControl.Dispose();
                }

                if (this.ActiveView == windowView)
                {
                    this.ActiveView = null;
                }

                if (this.ActiveWindowBeforeDoubleTap == windowView)
                {
                    this.ActiveWindowBeforeDoubleTap = null;
                }

                this.WindowsMinimizedByDoubleTap.Remove(windowView);
            }
            catch (Exception exc)
            {
                Log.Error(TAG, $"RemoveView2. Exception: {exc}");
            }
        }
    }
}
