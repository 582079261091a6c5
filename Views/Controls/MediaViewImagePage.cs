/*
 * Displays one image inside a media viewer page. On initialization it loads the file in the
 * background and shows it in a ZoomableImageView. GIF files are passed to the view as a stream;
 * other images are decoded to a bitmap, from the media store or from a file depending on the
 * storage type. The zoom view's swipe events turn the viewer's page swiping off and on, so
 * dragging a zoomed image does not change the page. The file fields, mainActivity, mediaViewer and
 * the progress bar all come from the base page.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.FileExplorer;
using Com.TalmeRex.Launcher.WinX.Utility;
using BaseUtilities = Com.TalmeRex.Launcher.WinX.Utility.BaseUtilities;
using Java.Lang;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class MediaViewImagePage : MediaViewPageBase
    {
        private LinearLayout imageViewLinearLayout;
        private ZoomableImageView imageView;

        public MediaViewImagePage(Context context) : base(context) { }
        public MediaViewImagePage(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public MediaViewImagePage(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected MediaViewImagePage(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected override void InitializeChild()
        {
            imageViewLinearLayout = FindViewById<LinearLayout>(Resource.Id.imageViewLinearLayout);
            // The load is started without awaiting it, and its true or false result is discarded;
            // every failure is caught inside.
            _ = TryPopulatingMediaViewAsync(fileName, fileUri, mediaType);
        }

        private async Task<bool> TryPopulatingMediaViewAsync(string fileName, string fileUri, StorageMediaType storageMediaType)
        {
            try
            {
                mediaViewerProgressBar.Visibility = ViewStates.Visible;

                // GIFs are detected by file name. A null or empty stream returns false, and no
                // image view is created.
                if (MimeHelper.IsGifImageFile(fileName))
                {
                    using (Stream fileStream = await FileExplorerService.LoadStreamAsync(mainActivity, fileUri, storageMediaType))
                    {
                        if (fileStream != null && fileStream.Length > 0) { await SetGifImageViewInsideContainerAsync(fileStream); return true; }
                        else return false;
                    }
                }

                // The Media storage type decodes through the media API; every other type is read
                // as a file.
                using (Bitmap bitmap = storageMediaType == StorageMediaType.Media ? await FileExplorerService.GetBitmapFromMediaAsync(mainActivity, storageMediaType, fileUri) : await FileExplorerService.GetBitmapFromFilesAsync(mainActivity, fileUri, false))
                    if (bitmap != null) { SetImageViewInsideContainer(bitmap); return true; } else return false;
            }
            catch { return false; }
            finally { if (!isDisposed) mediaViewerProgressBar.Visibility = ViewStates.Gone; }
        }

        void SetImageViewInsideContainer(Bitmap bitmap)
        {
            CreateAndConfigureZoomableImageView();
            imageView?.SetImageBitmap(bitmap);
        }

        void CreateAndConfigureZoomableImageView()
        {
            imageView = new ZoomableImageView(mainActivity);
            imageViewLinearLayout.AddView(imageView);

            mediaViewer?.SetLayoutParamsForDynamicView(imageView);

            // Removing each handler before adding it keeps it attached only once to this view.
            imageView.OnEnableSwipe -= ImageView_OnEnableSwipe;
            imageView.OnDisableSwipe -= ImageView_OnDisableSwipe;
            imageView.OnEnableSwipe += ImageView_OnEnableSwipe;
            imageView.OnDisableSwipe += ImageView_OnDisableSwipe;
        }

        private void ImageView_OnDisableSwipe(object sender, EventArgs e)
        {
            mediaViewer?.EnableViewPagerSwiping(false);
        }

        private void ImageView_OnEnableSwipe(object sender, EventArgs e)
        {
            mediaViewer?.EnableViewPagerSwiping(true);
        }

        async Task SetGifImageViewInsideContainerAsync(Stream stream)
        {
            CreateAndConfigureZoomableImageView();
            if (imageView != null)
            {
                await imageView.SetGIFImageStreamAsync(stream);
            }
        }

        public void RotateMedia()
        {
            try { imageView?.RotateView(); }
            catch { }
        }

        internal void ResetZoom()
        {
            imageView?.ResetZoom();
        }

        internal bool IsZoomedIn()
        {
            return imageView != null && imageView.IsZoomedIn();
        }

        public override void OnUnselection()
        {
            // Swiping is turned back on when the page is left, so a zoomed state does not carry
            // over.
            if (imageView != null)
            {
                imageView.SwipingEnabled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Swipe handlers are detached before the image view is disposed, and the field is
            // nulled so that later zoom or rotate calls do nothing.
            if (isDisposed) return;
            if (disposing)
            {
                if (imageView != null)
                {
                    imageView.OnEnableSwipe -= ImageView_OnEnableSwipe;
                    imageView.OnDisableSwipe -= ImageView_OnDisableSwipe;
                }
                imageViewLinearLayout?.RemoveAllViews();
                mediaViewerProgressBar?.Dispose();
                imageView?.Dispose(); imageView = null;
            }
            base.Dispose(disposing);
        }
    }
}
