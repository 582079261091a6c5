using System.Collections.Generic;
using Android.Graphics;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Java.Util;
using static AndroidX.ViewPager2.Widget.ViewPager2;

namespace Com.TalmeRex.Launcher.WinX.Views.Adapters
{
    /// <summary>
    /// Forwards page selection to the viewer; the viewer is notified before the base call.
    /// </summary>
    public class MediaViewPagerOnPageChangeCallback : OnPageChangeCallback
    {
        #region variables
        private static readonly string TAG = "TalmeRexWinX_" + typeof(MediaViewPagerOnPageChangeCallback).Name;

        private MediaViewer mediaViewer;
        #endregion variables

        #region constructor
        public MediaViewPagerOnPageChangeCallback(MediaViewer mediaViewer)
        {
            this.mediaViewer = mediaViewer;
        }
        #endregion

        #region methods
        public override void OnPageSelected(int position)
        {
            mediaViewer.OnPageSelected(position);
            base.OnPageSelected(position);
        }

        public override void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
            base.OnPageScrolled(position, positionOffset, positionOffsetPixels);
        }
        #endregion

        #region dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.mediaViewer = null;
            }
            base.Dispose(disposing);
        }
        #endregion
    }

    /// <summary>
    /// Carries the three parallel filtered lists from the filter's worker thread to the UI thread.
    /// </summary>
    public class FilteredResultData
    {
        public List<List<Data.App.App>> FilteredApps { get; set; }
        public List<string> FilteredGroupNames { get; set; }
        public List<int> FilteredGroupIds { get; set; }
    }
}
