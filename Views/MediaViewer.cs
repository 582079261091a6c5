/*
 * Shows a folder's files, without its subfolders, as swipeable pages in a ViewPager2, and keeps a
 * ribbon of page-specific actions in step with whichever page is selected. UpdateWindowInputAsync
 * builds the file list and a fresh adapter, then selects the wanted position. The registered
 * page-change callback and the pages themselves report back through OnPageSelected and
 * OnMediaPageSelected. currentPosition is the shared state: it decides which page gets
 * OnUnselection and OnSelection, which page the ribbon buttons act on, and where swipes and
 * continuous play move next. Dispose unhooks the buttons and the callback and releases the
 * adapter.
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
using AndroidX.ViewPager2.Widget;
using Com.TalmeRex.Launcher.WinX.Api.Views.Interfaces;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Data.MediaPlayback;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Adapters;
using Com.TalmeRex.Launcher.WinX.Views.Controls;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// The media viewer window: one page per file of the folder (image, notepad, video, audio or
    /// not supported) in a ViewPager2; the selected page is told when it shows and when it leaves.
    /// A ribbon above the pages offers what the selected page can do: rotate an image, save and
    /// find in a text.
    /// </summary>
    public class MediaViewer : LinearLayout, Api.Views.Interfaces.IWindow
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(MediaViewer).Name;

        /// <summary>
        /// Time a page change takes before the new page is settled.
        /// </summary>
        private const int PageChangeDelayMilliseconds = 100;

        private LinearLayout ribbon;
        private IconizedButton rotateButton;
        private IconizedButton saveButton;
        private IconizedButton findButton;
        private ViewPager2 viewPager;
        private MediaViewPager2Adapter adapter;
        private MediaViewPagerOnPageChangeCallback pageChangeCallback;
        /// <summary>
        /// Files the pages show, in page order, so index i is pager position i. The list is
        /// replaced on each input update and never holds folder entries.
        /// </summary>
        private List<DesktopApp> mediaFiles = new List<DesktopApp>();
        private StorageMediaType storageMediaType;
        /// <summary>
        /// Pager position of the selected page. The value -1 means none, so OnPageSelected's
        /// equality check lets any valid position through.
        /// </summary>
        private int currentPosition = -1;

        #region Constructors

        public MediaViewer(Context context) : base(context) { DrawViews(context); }
        public MediaViewer(Context context, IAttributeSet attrs) : base(context, attrs) { DrawViews(context); }
        public MediaViewer(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { DrawViews(context); }
        /// <summary>
        /// This constructor wraps an existing Java object and does not run DrawViews, so the
        /// ribbon, its buttons and viewPager stay null.
        /// </summary>
        protected MediaViewer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        #endregion Constructors

        public MainActivityBase MainActivity => MainActivityBase.MainActivityInstance;

        public IWindowView Shell { get; private set; }

        public string WindowViewId { get; private set; }

        /// <summary>
        /// Builds a vertical stack: the ribbon of the three buttons at wrap height, then the pager
        /// filling the rest. All buttons start visible until UpdateRibbonButtonsVisibility hides
        /// those the selected page cannot use.
        /// </summary>
        private void DrawViews(Context context)
        {
            Orientation = Orientation.Vertical;
            ribbon = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            rotateButton = new IconizedButton(context) { ButtonText = context.GetString(Resource.String.mediaViewer_rotate) };
            rotateButton.Click += RotateButton_Click;
            saveButton = new IconizedButton(context) { ButtonText = context.GetString(Resource.String.Save) };
            saveButton.Click += SaveButton_Click;
            findButton = new IconizedButton(context) { ButtonText = context.GetString(Resource.String.mediaViewer_find) };
            findButton.Click += FindButton_Click;
            ribbon.AddView(rotateButton);
            ribbon.AddView(saveButton);
            ribbon.AddView(findButton);
            AddView(ribbon, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
            viewPager = new ViewPager2(context);
            AddView(viewPager, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        #region IWindow

        /// <summary>
        /// Shell is set before the input is loaded, because OnPageSelected titles the window
        /// through it.
        /// </summary>
        public async Task InitializeWindowAsync(IWindowView shell, string windowId, object input)
        {
            Shell = shell;
            WindowViewId = windowId;
            await UpdateWindowInputAsync(input);
        }

        /// <summary>
        /// Shows the files of the input's folder and selects the input's file; a file that is not
        /// in the folder list is shown alone.
        /// </summary>
        public Task UpdateWindowInputAsync(object input)
        {
            try
            {
                // Any other input type leaves the current pages as they are.
                if (input is not MediaViewerInput mediaViewerInput)
                {
                    return Task.CompletedTask;
                }

                storageMediaType = mediaViewerInput.StorageMediaType;
                // A null folder list counts as empty. Folder entries are dropped, so every page is
                // a file.
                mediaFiles = (mediaViewerInput.FolderFiles ?? new List<DesktopApp>())
                    .Where(f => f.AppType != AppType.Folder).ToList();
                // A file is matched by its PackageName, which holds the file URI.
                int position = mediaFiles.FindIndex(f => f.PackageName == mediaViewerInput.FileUri);
                // Example: the folder holds a.jpg and b.jpg and the input is c.jpg. The index is
                // -1, the list becomes c.jpg, a.jpg, b.jpg, and position 0 is selected.
                if (position < 0)
                {
                    mediaFiles.Insert(0, new DesktopApp { PackageName = mediaViewerInput.FileUri, Label = System.IO.Path.GetFileName(mediaViewerInput.FileUri), AppType = AppType.File });
                    position = 0;
                }

                // The callback is registered once per window; later inputs reuse it and swap only
                // the adapter.
                if (pageChangeCallback == null)
                {
                    pageChangeCallback = new MediaViewPagerOnPageChangeCallback(this);
                    viewPager.RegisterOnPageChangeCallback(pageChangeCallback);
                }

                // The former adapter is disposed only after the pager has taken the new one.
                var formerAdapter = adapter;
                // Resetting here makes the OnPageSelected call below run even when the new
                // position equals the old one.
                currentPosition = -1;
                adapter = new MediaViewPager2Adapter(MainActivity, this, mediaFiles, storageMediaType);
                viewPager.Adapter = adapter;
                formerAdapter?.Dispose();
                // The pager jumps without animation. OnPageSelected is also called directly, and
                // its equality check turns a repeat call for the same position into a no-op.
                viewPager.SetCurrentItem(position, false);
                OnPageSelected(position);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"UpdateWindowInputAsync. Exception: {exception}");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Closing the window disposes it, which unregisters the callback and disposes the adapter.
        /// </summary>
        public void OnViewClosed()
        {
            Dispose();
        }

        /// <summary>
        /// A zoomed image is reset by Back before the window closes.
        /// </summary>
        public Task<bool> TryToActOnBackbuttonPressAsync()
        {
            // GetPage yields null when there is no fragment, so the type test fails and Back is
            // reported as not handled.
            if (GetPage(currentPosition) is MediaViewImagePage imagePage && imagePage.IsZoomedIn())
            {
                imagePage.ResetZoom();
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// The shown page is told it is leaving view. currentPosition is kept, so the same page
        /// stays the selected one.
        /// </summary>
        public void OnMoveBackOrMinimizeShell()
        {
            GetPage(currentPosition)?.OnUnselection();
        }

        #endregion IWindow

        #region Pages

        /// <summary>
        /// Returns null when there is no adapter, no fragment for the position, or the fragment has
        /// no page.
        /// </summary>
        private MediaViewPageBase GetPage(int position)
        {
            return adapter?.GetFragment(position)?.MediaViewPageBase;
        }

        /// <summary>
        /// The page that leaves is unselected, the new one selected and the window titled after
        /// its file.
        /// </summary>
        public void OnPageSelected(int position)
        {
            try
            {
                // Re-selecting the current page and out-of-range positions are ignored. For
                // example, with three files, positions -1 and 3 do nothing.
                if (position == currentPosition || position < 0 || position >= mediaFiles.Count)
                {
                    return;
                }

                // The old page is unselected while currentPosition still points to it, and only
                // then is the index moved.
                GetPage(currentPosition)?.OnUnselection();
                currentPosition = position;
                GetPage(currentPosition)?.OnSelection();
                // The window title becomes the file's label, with an empty string for the logo.
                Shell?.SetWindowLogo(string.Empty, mediaFiles[position].Label);
                // The returned task is discarded; the method completes synchronously.
                _ = UpdateRibbonButtonsVisibility();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnPageSelected. Exception: {exception}");
            }
        }

        /// <summary>
        /// A page whose view comes up after it was selected is selected now.
        /// </summary>
        public void OnMediaPageSelected(int indexPosition)
        {
            // When OnPageSelected ran before this page's view existed, GetPage found nothing to
            // select. This call from the page catches up, but only for the current position.
            if (indexPosition == currentPosition)
            {
                GetPage(indexPosition)?.OnSelection();
                _ = UpdateRibbonButtonsVisibility();
            }
        }

        /// <summary>
        /// Called when a page's fragment is destroyed, so the adapter stops handing out its page
        /// through GetPage.
        /// </summary>
        public void OnDestroyFragment(int indexPosition)
        {
            adapter?.RemoveFragment(indexPosition);
        }

        /// <summary>
        /// Makes a page view fill this layout in both width and height.
        /// </summary>
        public void SetLayoutParamsForDynamicView(View view)
        {
            view.LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        /// <summary>
        /// When false, user swipes on the pager stop; moves through SetCurrentItem, as in
        /// MoveToPage, still work.
        /// </summary>
        public void EnableViewPagerSwiping(bool enable)
        {
            if (viewPager != null)
            {
                viewPager.UserInputEnabled = enable;
            }
        }

        /// <summary>
        /// Continuous play moves to the next file. After the last file MoveToPage rejects the
        /// index, so playback stops there.
        /// </summary>
        public void MoveToNextPageOnContinuousPlay()
        {
            MoveToPage(currentPosition + 1);
        }

        /// <summary>
        /// Swiping left moves forward and swiping right moves back.
        /// </summary>
        public void OnSwipeLeft(object sender, EventArgs e)
        {
            MoveToPage(currentPosition + 1);
        }

        public void OnSwipeRight(object sender, EventArgs e)
        {
            MoveToPage(currentPosition - 1);
        }

        /// <summary>
        /// The move is animated. Out-of-range targets are ignored, such as -1 from the first page
        /// or Count from the last.
        /// </summary>
        private void MoveToPage(int position)
        {
            if (viewPager != null && position >= 0 && position < mediaFiles.Count)
            {
                viewPager.SetCurrentItem(position, true);
            }
        }

        /// <summary>
        /// Completes once a page change has had time to settle.
        /// </summary>
        public Task ChangeCurrentPageDelayedAsync()
        {
            // This only waits the fixed delay; it does not observe the pager.
            return Task.Delay(PageChangeDelayMilliseconds);
        }

        /// <summary>
        /// Rotate shows for an image, find for a text, and save for a text with unsaved changes.
        /// </summary>
        public Task UpdateRibbonButtonsVisibility()
        {
            try
            {
                if (ribbon != null)
                {
                    // Each button's visibility comes from the type of the page at currentPosition.
                    // With no page, all three are hidden.
                    var page = GetPage(currentPosition);
                    var notepadPage = page as MediaViewNotepadPage;
                    rotateButton.Visibility = page is MediaViewImagePage ? ViewStates.Visible : ViewStates.Gone;
                    findButton.Visibility = notepadPage != null ? ViewStates.Visible : ViewStates.Gone;
                    saveButton.Visibility = notepadPage != null && notepadPage.IsNotePadTextDirty ? ViewStates.Visible : ViewStates.Gone;
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"UpdateRibbonButtonsVisibility. Exception: {exception}");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Each ribbon handler acts only when the selected page is of the matching type; otherwise
        /// the click does nothing.
        /// </summary>
        private void RotateButton_Click(object sender, EventArgs e)
        {
            (GetPage(currentPosition) as MediaViewImagePage)?.RotateMedia();
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            (GetPage(currentPosition) as MediaViewNotepadPage)?.SaveNotepadData();
        }

        private void FindButton_Click(object sender, EventArgs e)
        {
            (GetPage(currentPosition) as MediaViewNotepadPage)?.SearchNotepadData();
        }

        #endregion Pages

        /// <summary>
        /// The buttons are unhooked first, and setting ribbon to null stops a second Dispose from
        /// doing it again. The callback is unregistered before it is disposed, and the adapter is
        /// detached from the pager before it is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (ribbon != null)
                {
                    rotateButton.Click -= RotateButton_Click;
                    saveButton.Click -= SaveButton_Click;
                    findButton.Click -= FindButton_Click;
                    ribbon = null;
                }

                if (viewPager != null && pageChangeCallback != null)
                {
                    viewPager.UnregisterOnPageChangeCallback(pageChangeCallback);
                    pageChangeCallback.Dispose();
                    pageChangeCallback = null;
                }

                if (viewPager != null)
                {
                    viewPager.Adapter = null;
                }

                adapter?.Dispose();
                adapter = null;
                Shell = null;
            }

            base.Dispose(disposing);
        }
    }
}
