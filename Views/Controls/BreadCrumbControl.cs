/*
 * Shows a folder path as a horizontal row of clickable parts after a root icon, and reports which
 * part was tapped. Initialize splits the path on '/', picks the folder title, wires the root icon
 * and rebuilds one BreadCrumbSegment per non-empty part. Each segment calls back into
 * SegmentClickedAsync, which raises BreadcrumbClickedAsync with that segment's index, while the
 * root icon raises it with a null index. Initialize must run before the container and icon fields
 * are used, since they are only assigned there.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.FileExplorer;
using Com.TalmeRex.Launcher.WinX.Utility;
using Java.Lang;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
	public class BreadCrumbControl : LinearLayout
    {
        /// <summary>
        /// Reads the static activity instance on each access; nothing is cached in this control.
        /// </summary>
        private MainActivity MainActivity { get { return MainActivity.MainActivityInstance; } }
        private static readonly string TAG = "TalmeRexWinX_" + typeof(BreadCrumbControl).Name;
        public BreadCrumbControl(Context context) : base(context)
        {
            DrawViews(context);
        }

        public BreadCrumbControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
        }

        public BreadCrumbControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
        }

        /// <summary>
        /// Used by the Android runtime when wrapping an existing Java-side view; no layout is
        /// inflated on this path.
        /// </summary>
        protected BreadCrumbControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        LinearLayout breadCrumbContainer;
        ImageView myPcIcon;

        /// <summary>
        /// Path parts in order; a doubled slash leaves an empty entry here, which gets no segment
        /// view but still takes up an index.
        /// </summary>
        public string[] Segments { get; private set; }

        public string CurrentFolderName { get; private set; }

        private void DrawViews(Context context)
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.control_breadcrumb, this);
        }

        internal void Initialize(string path)
        {
            // Leading and trailing slashes are dropped, so "/a/b/" and "a/b" both give {"a","b"};
            // a path of only slashes becomes empty and means the root. The path must not be null.
            path = path.Trim('/');
            if (!string.IsNullOrEmpty(path))
            {
                Segments = path.Split("/");
            }
            else
            {
                Segments = new string[0];
            }

            breadCrumbContainer = FindViewById<LinearLayout>(Resource.Id.control_breadcrumb_linearLayout);

            TextView textViewFolderName = FindViewById<TextView>(Resource.Id.control_breadcrumb_folderTitleTextView);

            // At the root the title text view is shown and the name comes from the file explorer
            // service; otherwise the title is hidden and the last part names the folder, e.g.
            // "a/b" gives "b".
            if (Segments.Length == 0)
            {
                textViewFolderName.Visibility = ViewStates.Visible;
                CurrentFolderName = MainActivity.FileExplorerService.ThisPCFolderName;
            }
            else
            {
                textViewFolderName.Visibility = ViewStates.Gone;
                CurrentFolderName = Segments[Segments.Length - 1];
            }

            myPcIcon = FindViewById<ImageView>(Resource.Id.control_breadcrumb_rootImageView);
            myPcIcon.ConfigureAsyncButtonHandlers(OnRootFolderButtonClicked);

            InflateBreadCrums(Segments);
        }

        private async void OnRootFolderButtonClicked(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync((View)sender);
            if (BreadcrumbClickedAsync != null)
            {
                // A null index in the event args marks the root rather than any segment.
                var args = new BreadcrumbClickedEventArgs(null);
                await BreadcrumbClickedAsync(this, args);
            }
        }

        /// <summary>
        /// Each segment view gets its index i in the full array, so skipped empty parts keep later
        /// indices aligned with Segments: for "a//b" the views get indices 0 and 2.
        /// </summary>
        private void InflateBreadCrums(string[] segments)
        {
            // Old segments are disposed before removal, which runs their own Dispose and unhooks
            // their tap handlers.
            DisposeExistingBreadcrumbSegments();
            breadCrumbContainer.RemoveAllViews();
            if (segments != null)
            {
                //Inflating and adding breadcrumb segements
                for (int i = 0; i < segments.Length; i++)
                {
                    string segment = segments[i];
                    if (!string.IsNullOrEmpty(segment))
                    {
                        BreadCrumbSegment breadcrumSegment = new BreadCrumbSegment(this.MainActivity);
                        breadcrumSegment.Initialize(this, segment, i);
                        breadCrumbContainer.AddView(breadcrumSegment);
                    }
                }
                AlignBreadCrumsToRight();
            }
        }
        /// <summary>
        /// Scrolls to the end holding the deepest folder: right normally, left for right-to-left
        /// layouts. The scroll is posted with a 10 ms delay rather than run at once, so the
        /// just-added segment views can be laid out first.
        /// </summary>
        public void AlignBreadCrumsToRight()
        {
            HorizontalScrollView scrollView = FindViewById<HorizontalScrollView>(Resource.Id.control_breadcrumb_horizontalScrollView);

            Action scrollHorizontally = () =>
            {
                scrollView.FullScroll(this.MainActivity.DeviceConstants.IsRtl ? FocusSearchDirection.Left : FocusSearchDirection.Right);
            };
            scrollView.PostDelayed(scrollHorizontally, 10);
        }

        /// <summary>
        /// Forwards the tapped segment's index to subscribers; a null segment yields a null index,
        /// the same value the root icon sends.
        /// </summary>
        internal async Task SegmentClickedAsync(BreadCrumbSegment breadCrumbSegment)
        {
            int? segmentIndex = breadCrumbSegment?.SegmentIndex;
            if (BreadcrumbClickedAsync != null)
            {
                var args = new BreadcrumbClickedEventArgs(segmentIndex);
                await BreadcrumbClickedAsync(this, args);
            }
        }

        /// <summary>
        /// Unhooks the icon handler and clears all event subscribers before disposing the child
        /// segments.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                myPcIcon.RemoveButtonHandlers(OnRootFolderButtonClicked);
                BreadcrumbClickedAsync = null;
                DisposeExistingBreadcrumbSegments();
                myPcIcon?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void DisposeExistingBreadcrumbSegments()
        {
            breadCrumbContainer.DisposeAndRemoveChildren();
        }

        /// <summary>
        /// When several subscribers are attached, invoking this delegate returns only the last
        /// one's Task, so only that one is awaited.
        /// </summary>
        public event BreadcrumClickedEventHandlerAsync BreadcrumbClickedAsync;
        public delegate Task BreadcrumClickedEventHandlerAsync(object sender, BreadcrumbClickedEventArgs e);
    }
}
