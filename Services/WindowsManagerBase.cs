/*
 * Tracks the launcher's windows by type and keeps them in step with their taskbar pegs.
 * windowsList groups windows under four fixed type keys, pegToWindowDictionary maps each peg to
 * its window, and ActiveView together with activePegView marks the focused pair. Subclasses
 * provide the desktop size, window creation and removal, while ShouldCreateNewInstance decides
 * whether an existing window can be reused. The peg-based overloads look up the window and forward
 * to the window-based methods, which move focus and the active peg. ShowDesktop either closes or
 * minimizes every window, or, depending on launcher settings, toggles between minimizing the open
 * windows and restoring the set it last minimized.
 */
namespace Com.TalmeRex.Launcher.WinX.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;

    using Android.Util;
    using Android.Views;

    using Com.TalmeRex.Launcher.WinX.Api;
    using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
    using Com.TalmeRex.Launcher.WinX.Utility;
    using Com.TalmeRex.Launcher.WinX.Views.Controls;
    using Debug = System.Diagnostics.Debug;

    public abstract class WindowsManagerBase : IDisposable
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(WindowsManagerBase).Name;

        /// <summary>
        /// The constructor seeds one empty list for each entry of windowTypes, so indexing with
        /// those four keys always succeeds, while any other key throws KeyNotFoundException.
        /// </summary>
        protected readonly Dictionary<string, List<IWindowView>> windowsList;

        /// <summary>
        /// Lets the peg-based methods find a window from its peg; MinimizeView searches it in
        /// reverse to find a window's peg.
        /// </summary>
        protected readonly Dictionary<WindowPegControl, IWindowView> pegToWindowDictionary;

        /// <summary>
        /// The peg currently flagged Active; SetActiveWindowPeg clears the old flag before
        /// replacing it.
        /// </summary>
        protected WindowPegControl activePegView;

        public const string PersonalizeWindow = "Personalize";

        public const string HelpPageWindow = "HelpPage";

        public const string FolderWindow = "FolderView";

        public const string MediaViewerWindow = "ImageViewer";

        /// <summary>
        /// The window that was active when the last show-desktop toggle minimized everything; it is
        /// restored last so it ends up on top.
        /// </summary>
        protected IWindowView ActiveWindowBeforeDoubleTap { get; set; }

        /// <summary>
        /// The windows the last "show desktop" minimized, which the next one brings back.
        /// </summary>
        protected List<IWindowView> WindowsMinimizedByDoubleTap { get; } = new List<IWindowView>();

        public IWindowView ActiveView { get; protected set; }

        protected MainActivityBase MainActivity { get; private set; }

        private readonly IList<string> windowTypes = new List<string> { PersonalizeWindow, HelpPageWindow, FolderWindow, MediaViewerWindow };

        public abstract int DesktopWidth { get; }

        public abstract int DesktopHeight { get; }

        public abstract System.Threading.Tasks.Task CreateNewWindowAsync(string windowType, string windowId, DesktopAffiliation desktopAffiliation, object input);

        public abstract void RemoveView(IWindowView windowsViewLayout);

        public WindowsManagerBase(MainActivityBase mainActivity)
        {
            MainActivity = mainActivity;
            windowsList = new Dictionary<string, List<IWindowView>>();
            foreach (var windowType in windowTypes)
            {
                windowsList.Add(windowType, new List<IWindowView>());
            }

            pegToWindowDictionary = new Dictionary<WindowPegControl, IWindowView>();
        }

        public void ReorientWindows()
        {
            foreach (var windowsOfType in windowsList.Values)
            {
                // The lambda always returns true, so All acts purely as a loop that reorients
                // every window.
                windowsOfType.All(t =>
                {
                    t.ReOrientWindow();
                    return true;
                });
            }
        }

        /// <summary>
        /// Returns true with a null view when no window of this type exists, and true when none has
        /// this id. A match is reused unless affinity applies: both affinity settings are on, the
        /// match sits on another desktop, and the requested affiliation isn't None. In that case it
        /// returns true with view still set to the existing window.
        /// </summary>
        protected bool ShouldCreateNewInstance(string windowType, string windowId, DesktopAffiliation desktopAffiliation, out IWindowView view)
        {
            var windowsOfType = windowsList[windowType];
            view = null;
            if (windowsOfType == null || windowsOfType.Count == 0)
            {
                return true;
            }

            view = windowsOfType.Find(t => t.ChildWindow.WindowViewId == windowId);
            var useDesktopAffinityForNativeWindows = MainActivity.LauncherSettings.UseDesktopAffinityForNativeWindows && MainActivity.LauncherSettings.SplitDesktopView;

            return view == null || (useDesktopAffinityForNativeWindows && view.MyDesktopAffiliation != desktopAffiliation && desktopAffiliation != DesktopAffiliation.None);
        }

        /// <summary>
        /// Sends the previously active window back, shows and raises this one, makes it ActiveView
        /// and flags its peg; errors are logged, not thrown.
        /// </summary>
        public void BringWindowToFront(IWindowView windowView)
        {
            try
            {
                BaseUtilities.UpdateDynamicViewsVisibility(MainActivity, null, out _, false);
                if (ActiveView != null && ActiveView != windowView)
                {
                    ActiveView.BringBack();
                }

                windowView.Visibility = ViewStates.Visible;
                windowView.BringToFront();
                ActiveView = windowView;
                SetActiveWindowPeg(windowView.PegView);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"BringWindowToFront. Exception: {exception}");
            }
        }

        public bool IsActiveView(IWindowView windowView)
        {
            return windowView == ActiveView;
        }

        public bool IsViewMinimized(IWindowView windowView)
        {
            // A window counts as minimized only when it is Gone, so an Invisible window is not
            // minimized.
            return windowView.Visibility == ViewStates.Gone;
        }

        /// <summary>
        /// A null peg or one with no window mapped to it is ignored.
        /// </summary>
        public void MakeCorrespondingWindowViewVisible(WindowPegControl windowPegLayout)
        {
            try
            {
                if (windowPegLayout == null)
                {
                    return;
                }

                if (pegToWindowDictionary.ContainsKey(windowPegLayout))
                {
                    var windowsViewLayout = pegToWindowDictionary[windowPegLayout];
                    BringWindowToFront(windowsViewLayout);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"MakeCorrespondingWindowViewVisible. Exception: {exception}");
            }
        }

        /// <summary>
        /// Resolves the peg to its window and hands it to the abstract window-based RemoveView.
        /// </summary>
        public void RemoveView(WindowPegControl windowPegLayout)
        {
            try
            {
                if (windowPegLayout == null)
                {
                    return;
                }

                if (pegToWindowDictionary.ContainsKey(windowPegLayout))
                {
                    var windowsViewLayout = pegToWindowDictionary[windowPegLayout];
                    RemoveView(windowsViewLayout);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"RemoveView. Exception: {exception}");
            }
        }

        /// <summary>
        /// Passing null leaves no peg flagged Active.
        /// </summary>
        protected void SetActiveWindowPeg(WindowPegControl peg)
        {
            if (activePegView != null)
            {
                activePegView.Active = false;
            }

            if (peg != null)
            {
                peg.Active = true;
            }

            activePegView = peg;
        }

        public void MinimizeView(WindowPegControl windowPegLayout)
        {
            if (pegToWindowDictionary.ContainsKey(windowPegLayout))
            {
                var windowsViewLayout = pegToWindowDictionary[windowPegLayout];
                MinimizeView(windowsViewLayout);
            }
        }

        /// <summary>
        /// Collects only windows whose visibility is Visible, so minimized (Gone) and Invisible
        /// windows are left out.
        /// </summary>
        private List<IWindowView> GetWindowsWhichAreOpen()
        {
            List<IWindowView> result = new List<IWindowView>();
            foreach (var windowsOfType in windowsList.Values)
            {
                windowsOfType.ToList().All(t =>
                {
                    if (t.Visibility == ViewStates.Visible)
                    {
                        result.Add(t);
                    }

                    return true;
                });
            }

            return result;
        }

        private void MinimizeOrCloseAllWindows(bool onlyMinimize, bool disableToggle)
        {
            try
            {
                BaseUtilities.UpdateDynamicViewsVisibility(MainActivity, null, out _, false);
                // An explicit close request (onlyMinimize false) always closes, regardless of the
                // setting.
                var closeOnHomeButtonPress = MainActivity.LauncherSettings.CloseWindowsOnHomeButtonPress || !onlyMinimize;
                // The toggle path runs only when windows are neither closed nor left minimized by
                // the settings. With A and B visible and B active, the first call records both and
                // minimizes them; the next call brings A then B to the front, then B again,
                // leaving B on top and active.
                if (!closeOnHomeButtonPress && !MainActivity.LauncherSettings.LeaveWindowsMinimizedOnHomeButtonPress)
                {
                    var openWindowList = this.GetWindowsWhichAreOpen();
                    if (openWindowList.Count > 0)
                    {
                        this.ActiveWindowBeforeDoubleTap = this.ActiveView;
                        this.WindowsMinimizedByDoubleTap.Clear();
                        this.WindowsMinimizedByDoubleTap.AddRange(openWindowList);

                        foreach (var view in openWindowList)
                        {
                            this.MinimizeView(view);
                        }
                    }
                    else if (openWindowList != null)
                    {
                        if (!disableToggle)
                        {
                            foreach (var windowView in this.WindowsMinimizedByDoubleTap)
                            {
                                this.BringWindowToFront(windowView);
                            }

                            if (this.ActiveWindowBeforeDoubleTap != null)
                            {
                                this.BringWindowToFront(this.ActiveWindowBeforeDoubleTap);
                            }

                            // Cleared so that a later toggle does not restore stale windows.
                            this.ActiveWindowBeforeDoubleTap = null;
                            this.WindowsMinimizedByDoubleTap.Clear();
                        }
                    }
                }
                else
                {
                    foreach (var windowsOfType in windowsList.Values)
                    {
                        // Iterating a copy keeps this loop unaffected if CloseView or MinimizeView
                        // changes the underlying list.
                        windowsOfType.ToList().All(t =>
                        {
                            if (closeOnHomeButtonPress)
                            {
                                t.CloseView();
                            }
                            else
                            {
                                MinimizeView(t);
                            }

                            return true;
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"MinimizeOrCloseAllWindows. Exception: {exception}");
            }
        }

        /// <summary>
        /// With the default arguments this produces the minimize-or-restore toggle, unless the
        /// settings choose closing or leaving windows minimized.
        /// </summary>
        public void ShowDesktop(bool onlyMinimize = true, bool disableToggle = false)
        {
            MinimizeOrCloseAllWindows(onlyMinimize, disableToggle);
        }

        /// <summary>
        /// Hides the window, unflags its peg only if that peg was the active one, and clears
        /// ActiveView if it pointed here; no other window becomes active.
        /// </summary>
        public void MinimizeView(IWindowView windowView)
        {
            try
            {
                windowView.Visibility = ViewStates.Gone;

                // This reverse lookup scans every peg, and the result is null when the window has
                // no peg.
                var currentPeg = pegToWindowDictionary.Where(p => p.Value == windowView).Select(p => p.Key).FirstOrDefault();
                if (currentPeg != null && this.activePegView == currentPeg)
                {
                    SetActiveWindowPeg(null);
                }

                if (ActiveView == windowView)
                {
                    ActiveView = null;
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"MinimizeView. Exception: {exception}");
            }
        }

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// Runs once; it only drops the MainActivity reference and leaves both dictionaries
        /// unchanged.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    this.MainActivity = null;
                }

                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support
    }
}
