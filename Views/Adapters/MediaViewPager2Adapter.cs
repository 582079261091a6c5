/*
 * Connects a ViewPager2 media viewer to its pages. The callback passes each selected page position
 * to the MediaViewer. The adapter builds one fragment per file, picking the fragment type from the
 * file name, and records it by position so the viewer can fetch it later with GetFragment. Entries
 * stay in that record until RemoveFragment or Dispose clears them. FilteredResultData carries the
 * three parallel lists produced by the app-list search.
 */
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
                // Releases the callback's reference to the viewer, so later page events must not
                // arrive after disposal.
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
        /// <summary>
        /// Index i of each list describes the same group, so the three lists must stay the same
        /// length.
        /// </summary>
        public List<List<Data.App.App>> FilteredApps { get; set; }
        public List<string> FilteredGroupNames { get; set; }
        public List<int> FilteredGroupIds { get; set; }
    }
}

namespace Com.TalmeRex.Launcher.WinX.Views.Adapters
{
    using System;
    using AndroidX.Fragment.App;
    using AndroidX.ViewPager2.Adapter;
    using Com.TalmeRex.Launcher.WinX.FileExplorer;
    using Com.TalmeRex.Launcher.WinX.Utility;

    /// <summary>
    /// Gives the media viewer one fragment per file, chosen by the file's kind, and keeps the
    /// live fragments by position.
    /// </summary>
    public class MediaViewPager2Adapter : FragmentStateAdapter
    {
        private MediaViewer mediaViewer;
        private readonly IList<Data.App.DesktopApp> files;
        private readonly StorageMediaType storageMediaType;
        private readonly Dictionary<int, MediaViewPageFragmentBase> fragments = new Dictionary<int, MediaViewPageFragmentBase>();

        public MediaViewPager2Adapter(FragmentActivity activity, MediaViewer mediaViewer, IList<Data.App.DesktopApp> files, StorageMediaType storageMediaType) : base(activity)
        {
            this.mediaViewer = mediaViewer;
            this.files = files;
            this.storageMediaType = storageMediaType;
        }

        /// <summary>
        /// A null file list gives zero pages instead of throwing.
        /// </summary>
        public override int ItemCount => files?.Count ?? 0;

        public override Fragment CreateFragment(int position)
        {
            var file = files[position];
            // The file's Label serves as its name and its PackageName as its URI.
            string fileName = file.Label;
            string fileUri = file.PackageName;
            MediaViewPageFragmentBase fragment;
            // Checks run in this order, and the first match wins: image, text, video, then audio.
            // A name matching none of them gets the not-supported page.
            if (MimeHelper.IsImageFile(fileName))
                fragment = new MediaViewPageImageFragment(mediaViewer, fileName, fileUri, storageMediaType, position);
            else if (MimeHelper.IsTextFile(fileName))
                fragment = new MediaViewPageNotepadFragment(mediaViewer, fileName, fileUri, storageMediaType, position);
            else if (MimeHelper.IsVideoFile(fileName))
                fragment = new MediaViewPageVideoFragment(mediaViewer, fileName, fileUri, storageMediaType, position);
            else if (MimeHelper.IsAudioFile(fileName))
                fragment = new MediaViewPageAudioFragment(mediaViewer, fileName, fileUri, storageMediaType, position);
            else
                fragment = new MediaViewPageNotSupportedFragment(mediaViewer, fileName, fileUri, storageMediaType, position);

            // The indexer replaces any earlier fragment at this position, so a recreated page
            // overwrites the stale entry where Add would throw on a duplicate key.
            fragments[position] = fragment;
            return fragment;
        }

        public MediaViewPageFragmentBase GetFragment(int position)
        {
            // Returns null for a position whose fragment was never created or was already removed.
            return fragments.TryGetValue(position, out var fragment) ? fragment : null;
        }

        public void RemoveFragment(int position)
        {
            // Removing a position that is not present does nothing.
            fragments.Remove(position);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the adapter's references are dropped; the fragments themselves are not
                // disposed here.
                fragments.Clear();
                mediaViewer = null;
            }

            base.Dispose(disposing);
        }
    }
}
