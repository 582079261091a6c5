/*
 * Provides the fragments that each host one page of a media viewer. The five subclasses differ
 * only in the layout they inflate and the page type they cast it to: image, notepad, video, audio
 * or not supported. The base keeps the viewer, file name, URI, media type and index. OnCreateView
 * inflates the page, initializes it with those values and reports the index to the viewer as
 * selected. OnDestroyView tears the page down, tells the viewer the page at that index is gone and
 * disposes the fragment, once.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using AndroidX.Fragment.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;

namespace Com.TalmeRex.Launcher.WinX.Views.Adapters
{
    public class MediaViewPageImageFragment : MediaViewPageFragmentBase
    {
        #region constructors
        /// <summary>
        /// Android recreates fragments through the parameterless constructor. Fields then keep
        /// their defaults, so the page is initialized with a null viewer and null file values, and
        /// the viewer callbacks are skipped.
        /// </summary>
        public MediaViewPageImageFragment()
        {
        }

        public MediaViewPageImageFragment(MediaViewer mediaViewer, string fileName, string fileUri,
            Utility.StorageMediaType mediaType, int indexPosition) :
            base(mediaViewer, fileName, fileUri, mediaType, indexPosition) { }

        protected MediaViewPageImageFragment(IntPtr javaReference, JniHandleOwnership transfer) :
            base(javaReference, transfer) { }
        #endregion constructors

        protected override MediaViewPageBase InflateMediaViewPageBase(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container)
        {
            // The layout root must be a MediaViewImagePage; otherwise the cast throws and
            // OnCreateView returns null. Passing false inflates with the container's layout
            // parameters without attaching the view to it.
            return (MediaViewImagePage?)inflater.Inflate(Resource.Layout.mediaViewImagePage, container, false);
        }
    }

    public class MediaViewPageNotepadFragment : MediaViewPageFragmentBase
    {
        #region constructors
        public MediaViewPageNotepadFragment()
        {
        }

        public MediaViewPageNotepadFragment(MediaViewer mediaViewer, string fileName, string fileUri,
            Utility.StorageMediaType mediaType, int indexPosition) :
            base(mediaViewer, fileName, fileUri, mediaType, indexPosition)
        { }

        protected MediaViewPageNotepadFragment(IntPtr javaReference, JniHandleOwnership transfer) :
            base(javaReference, transfer)
        { }
        #endregion constructors

        protected override MediaViewPageBase InflateMediaViewPageBase(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container)
        {
            // The notepad layout root must be a MediaViewNotepadPage for the cast to succeed.
            return (MediaViewNotepadPage?)inflater.Inflate(Resource.Layout.mediaViewNotepadPage, container, false);
        }
    }

    public class MediaViewPageVideoFragment : MediaViewPageFragmentBase
    {
        #region constructors
        public MediaViewPageVideoFragment()
        {
        }

        public MediaViewPageVideoFragment(MediaViewer mediaViewer, string fileName, string fileUri,
            Utility.StorageMediaType mediaType, int indexPosition) :
            base(mediaViewer, fileName, fileUri, mediaType, indexPosition) { }

        protected MediaViewPageVideoFragment(IntPtr javaReference, JniHandleOwnership transfer) :
            base(javaReference, transfer) { }
        #endregion constructors

        protected override MediaViewPageBase InflateMediaViewPageBase(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container)
        {
            // The video layout root must be a MediaViewVideoPage for the cast to succeed.
            return (MediaViewVideoPage?)inflater.Inflate(Resource.Layout.mediaViewVideoPage, container, false);
        }
    }

    public class MediaViewPageAudioFragment : MediaViewPageFragmentBase
    {
        #region constructors
        public MediaViewPageAudioFragment()
        {
        }

        public MediaViewPageAudioFragment(MediaViewer mediaViewer, string fileName, string fileUri,
            Utility.StorageMediaType mediaType, int indexPosition) :
            base(mediaViewer, fileName, fileUri, mediaType, indexPosition) { }

        protected MediaViewPageAudioFragment(IntPtr javaReference, JniHandleOwnership transfer) :
            base(javaReference, transfer) { }
        #endregion constructors

        protected override MediaViewPageBase InflateMediaViewPageBase(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container)
        {
            // The audio layout root must be a MediaViewAudioPage for the cast to succeed.
            return (MediaViewAudioPage?)inflater.Inflate(Resource.Layout.mediaViewAudioPage, container, false);
        }
    }

    public class MediaViewPageNotSupportedFragment : MediaViewPageFragmentBase
    {
        #region constructors
        public MediaViewPageNotSupportedFragment()
        {
        }

        public MediaViewPageNotSupportedFragment(MediaViewer mediaViewer, string fileName, string fileUri,
            Utility.StorageMediaType mediaType, int indexPosition) :
            base(mediaViewer, fileName, fileUri, mediaType, indexPosition) { }

        protected MediaViewPageNotSupportedFragment(IntPtr javaReference, JniHandleOwnership transfer) :
            base(javaReference, transfer) { }
        #endregion constructors

        protected override MediaViewPageBase InflateMediaViewPageBase(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container)
        {
            // The fallback layout root must be a MediaViewNotSupportedPage for the cast to
            // succeed.
            return (MediaViewNotSupportedPage?)inflater.Inflate(Resource.Layout.mediaViewNotSupportedPage, container, false);
        }
    }

    public abstract class MediaViewPageFragmentBase : Fragment
    {
        /// <summary>
        /// Cleared in OnDestroyView, so it receives no calls once the page is gone.
        /// </summary>
        private MediaViewer mediaViewer;
        /// <summary>
        /// Makes the teardown in OnDestroyView run at most once.
        /// </summary>
        private bool disposed = false;

        protected readonly string fileName;
        protected readonly string fileUri;
        protected readonly StorageMediaType mediaType;
        /// <summary>
        /// Null before OnCreateView and again after OnDestroyView.
        /// </summary>
        public MediaViewPageBase MediaViewPageBase { get; private set; }
        /// <summary>
        /// Identifies this page to the viewer in both the selected and the destroyed callbacks.
        /// </summary>
        public int IndexPosition { get; }

        #region constructors
        public MediaViewPageFragmentBase() { }

        public MediaViewPageFragmentBase(MediaViewer mediaViewer, string fileName, string fileUri,
            Utility.StorageMediaType mediaType, int indexPosition) : base()
        {
            this.mediaViewer = mediaViewer;
            this.fileName = fileName;
            this.fileUri = fileUri;
            this.mediaType = mediaType;
            IndexPosition = indexPosition;
        }

        protected MediaViewPageFragmentBase(IntPtr javaReference, JniHandleOwnership transfer) :
            base(javaReference, transfer) { }
        #endregion constructors

        /// <summary>
        /// Steps run in this order: inflate, initialize, then report selection. Any exception,
        /// including a failed cast, returns null, so the fragment gets no view.
        /// </summary>
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                MediaViewPageBase = InflateMediaViewPageBase(inflater, container);
                MediaViewPageBase.Initialize(mediaViewer, fileName, fileUri, mediaType);
                mediaViewer?.OnMediaPageSelected(IndexPosition);
                return MediaViewPageBase;
            }
            catch { return null; }
        }

        public override void OnDestroyView()
        {
            if (!disposed)
            {
                // Each teardown step has its own try so a failure in one does not skip the viewer
                // callback or base cleanup. The page's OnDestroyPage runs before it is disposed.
                try
                {
                    MediaViewPageBase?.OnDestroyPage();
                    MediaViewPageBase?.Dispose();
                    MediaViewPageBase = null;
                }
                catch { }
                try
                {
                    mediaViewer?.OnDestroyFragment(IndexPosition);
                }
                catch { }
                mediaViewer = null;
                try
                {
                    base.OnDestroyView();
                }
                catch { }
                // Disposes the fragment's managed wrapper after the base teardown; disposed is set
                // last, after all steps have been attempted.
                base.Dispose();
                disposed = true;
            }
        }

        /// <summary>
        /// Subclasses return their layout's root view as a page; OnCreateView then initializes it.
        /// </summary>
        protected abstract MediaViewPageBase InflateMediaViewPageBase(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container);
    }
}
