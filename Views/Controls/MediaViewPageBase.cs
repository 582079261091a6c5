/*
 * Common base for media viewer pages. Initialize stores the viewer, file name, URI and media type,
 * looks up the shared progress bar and, for every type except folders, calls the subclass's
 * InitializeChild, which relies on those fields. OnSelection and OnUnselection are hooks for page
 * changes, and OnDestroyPage disposes the page. Dispose runs its cleanup once and sets isDisposed,
 * which subclasses check before touching views from async work.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public abstract class MediaViewPageBase : LinearLayout
    {
        protected ProgressBar mediaViewerProgressBar;
        protected MediaViewer mediaViewer;
        protected string fileName;
        protected string fileUri;
        protected StorageMediaType mediaType;
        /// <summary>
        /// Set only in Dispose here. Subclasses check it to skip UI updates or a second cleanup.
        /// </summary>
        protected bool isDisposed;

        protected abstract void InitializeChild();

        /// <summary>
        /// Read from a static instance on each access, not from the view's own context.
        /// </summary>
        protected MainActivity mainActivity => MainActivity.MainActivityInstance;
        public MediaViewPageBase(Context context) : base(context)
        {
        }

        public MediaViewPageBase(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            //Required for inflating xml as a view
        }

        public MediaViewPageBase(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected MediaViewPageBase(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public void Initialize(MediaViewer mediaViewer, string fileName, string fileUri,StorageMediaType mediaType)
        {
            this.mediaViewer = mediaViewer;
            this.fileName = fileName;
            this.fileUri = fileUri;
            this.mediaType = mediaType;

            mediaViewerProgressBar = FindViewById<ProgressBar>(Resource.Id.mediaViewerProgressBar);

            // Folder pages get no InitializeChild call, so any subclass fields set there stay
            // null.
            if (mediaType != StorageMediaType.Folder)
            {
                InitializeChild();
            }
        }

        internal virtual void OnDestroyPage()
        {
            this.Dispose();
        }

        public virtual void OnSelection()
        {
        }

        public virtual void OnUnselection()
        {
        }

        #region IDisposable

        /// <summary>
        /// isDisposed is set before the cleanup, so a repeated call returns early. After this,
        /// mediaViewer is null for any later subclass code.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            isDisposed = true;
            //Lets do this in Dispose() method to prevent memory leak
            if (disposing)
            {
                mediaViewerProgressBar?.Dispose();
                mediaViewerProgressBar = null;
                this.mediaViewer = null;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
