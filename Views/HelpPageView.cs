/*
 * Implements a launcher window that lists demo video entries in a vertical scroll list. The
 * constructors build the empty scroll container. InitializeWindowAsync, called with the window
 * shell, stores the shell and id, sets the title and fills the list from the app service. Closing
 * the window disposes this view, which disposes the controls it created and drops the shell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
using Com.TalmeRex.Launcher.WinX.Views.Controls;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// The Help window: the launcher's introduction videos and its release videos, one demo icon
    /// each; tapping one opens its video.
    /// </summary>
    public class HelpPageView : LinearLayout, Api.Views.Interfaces.IWindow
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(HelpPageView).Name;

        private LinearLayout videosLayout;
        /// <summary>
        /// This list tracks every control added to videosLayout, so Dispose can dispose them and
        /// PopulateVideos can tell that it already ran.
        /// </summary>
        private readonly List<DemoAppControl> videoControls = new List<DemoAppControl>();

        public HelpPageView(Context context) : base(context) { DrawViews(context); }
        public HelpPageView(Context context, IAttributeSet attrs) : base(context, attrs) { DrawViews(context); }
        public HelpPageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { DrawViews(context); }
        protected HelpPageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public MainActivityBase MainActivity => MainActivityBase.MainActivityInstance;

        public IWindowView Shell { get; private set; }

        public string WindowViewId { get; private set; }

        private void DrawViews(Context context)
        {
            Orientation = Orientation.Vertical;
            var scrollView = new ScrollView(context);
            videosLayout = new LinearLayout(context) { Orientation = Orientation.Vertical };
            scrollView.AddView(videosLayout);
            AddView(scrollView, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        private void PopulateVideos()
        {
            try
            {
                // A non-empty list means the videos were already added, so a second
                // InitializeWindowAsync adds no duplicates. If there are no video apps, the list
                // stays empty and a later call tries again.
                if (videoControls.Count > 0)
                {
                    return;
                }

                var appService = MainActivity.AppService;
                // Welcome videos come first, sorted by key, followed by the release videos in the
                // service's order. Welcome keys 2, 0, 1 are shown as 0, 1, 2.
                foreach (var videoApp in appService.WelcomeVideoApps.OrderBy(v => v.Key).Select(v => v.Value).Concat(appService.VersionReleaseVideoApps))
                {
                    var control = new DemoAppControl(MainActivity);
                    control.Initialize(videoApp, true);
                    videosLayout.AddView(control);
                    videoControls.Add(control);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"PopulateVideos. Exception: {exception}");
            }
        }

        #region IWindow

        public Task InitializeWindowAsync(IWindowView shell, string windowId, object input)
        {
            Shell = shell;
            WindowViewId = windowId;
            // The logo text is empty, so only the title string from resources is set.
            Shell.SetWindowLogo(string.Empty, Context.GetString(Resource.String.helpPage_title));
            PopulateVideos();
            return Task.CompletedTask;
        }

        public Task UpdateWindowInputAsync(object input)
        {
            // Later input is ignored; the list depends only on the app service.
            return Task.CompletedTask;
        }

        public void OnViewClosed()
        {
            Dispose();
        }

        public Task<bool> TryToActOnBackbuttonPressAsync()
        {
            return Task.FromResult(false);
        }

        public void OnMoveBackOrMinimizeShell()
        {
        }

        #endregion IWindow

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each control is detached from the layout before it is disposed, and then the
                // list is cleared.
                videosLayout?.RemoveAllViews();
                foreach (var control in videoControls)
                {
                    control.Dispose();
                }

                videoControls.Clear();
                videosLayout = null;
                Shell = null;
            }

            base.Dispose(disposing);
        }
    }
}
