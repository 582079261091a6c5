/*
 * Plays a video file in a VideoView inside the media viewer, with a playback control bar bound
 * through a VideoPlaybackControlData. InitializeChild finds the views, registers this page as the
 * completion and touch listener, initializes the control bar, and starts loading and playing
 * without awaiting it. Selection starts playback and unselection pauses it. A touch that moves
 * less than the device's minimum move distance toggles the control bar, and reaching the end of
 * the video asks the viewer to move on for continuous play. Dispose stops playback and releases
 * the data, the listener and the views, each step guarded separately.
 */
using Android.Content;
using Android.Media;
using Android.Runtime;
using Android.Sax;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Data.MediaPlayback;
using Com.TalmeRex.Launcher.WinX.Utility;
using Java.Lang;
using System;
using System.Drawing;
using System.Threading.Tasks;
using Exception = System.Exception;
using Math = System.Math;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class MediaViewVideoPage : MediaViewPageBase, View.IOnTouchListener, MediaPlayer.IOnCompletionListener
    {
        private VideoView mediaViewerVideoView;
        private FrameLayout videoViewFrameLayout;
        private MediaPlaybackControl videoPlaybackControl;

        private VideoPlaybackControlData videoPlaybackControlData;

        /// <summary>
        /// Raw screen coordinates of the touch-down and of the latest position. They are compared
        /// on touch-up to tell a tap from a drag.
        /// </summary>
        private Point locationBeforeMove;
        private Point locationDuringMove;

        public MediaViewVideoPage(Context context) : base(context)
        {
        }

        public MediaViewVideoPage(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            //Required for inflating xml as a view
        }

        public MediaViewVideoPage(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected MediaViewVideoPage(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void InitializeChild()
        {
            mediaViewerVideoView = FindViewById<VideoView>(Resource.Id.mediaViewerVideoView);
            videoViewFrameLayout = FindViewById<FrameLayout>(Resource.Id.videoViewFrameLayout);
            videoPlaybackControl = FindViewById<MediaPlaybackControl>(Resource.Id.videoPlaybackControl);

            mediaViewerVideoView.SetOnCompletionListener(this);
            InitializePlaybackControls();
            _ = TryPopulatingMediaViewAsync(fileName, fileUri, mediaType);
            SetOnTouchListener(this);
        }

        /// <summary>
        /// The file URI is handed straight to SetVideoPath, and any exception returns false. The
        /// progress bar is hidden in finally unless the page was disposed in the meantime.
        /// </summary>
        private async Task<bool> TryPopulatingMediaViewAsync(string fileName, string fileUri, StorageMediaType storageMediaType)
        {
            try
            {
                mediaViewerProgressBar.Visibility = ViewStates.Visible;
                mediaViewerVideoView.SetVideoPath(fileUri);

                videoPlaybackControlData = new VideoPlaybackControlData(mediaViewerVideoView);
                await videoPlaybackControl.SetDataAndPlayAsync(videoPlaybackControlData);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (isDisposed == false)
                {
                    mediaViewerProgressBar.Visibility = ViewStates.Gone;
                }
            }
        }

        private void InitializePlaybackControls()
        {
            videoPlaybackControl.Initialize();
        }

        public override void OnSelection()
        {
            StartPlayingVideo();
        }

        public override void OnUnselection()
        {
            PausePlayingVideo();
        }

        private void OnMoveBackOrMinimizeShell()
        {
            PausePlayingVideo();
        }

        /// <summary>
        /// The null checks cover calls made before InitializeChild has run, as on folder pages, and
        /// the control bar field that Dispose clears.
        /// </summary>
        private void StartPlayingVideo()
        {
            mediaViewerVideoView?.Start();
            if (videoPlaybackControl != null)
            {
                videoPlaybackControl.Start();
            }
        }

        private void PausePlayingVideo()
        {
            mediaViewerVideoView?.Pause();
            if (videoPlaybackControl != null)
            {
                videoPlaybackControl.Pause();
            }
        }

        /// <summary>
        /// Toggles the control bar only while the video frame is visible; otherwise a tap does
        /// nothing.
        /// </summary>
        private void OnTap()
        {
            if (videoViewFrameLayout.Visibility == ViewStates.Visible)
            {
                videoPlaybackControl.Visibility = videoPlaybackControl.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// Returns true for every event so this view keeps receiving the rest of the gesture. Move
        /// only records the position, and Up records the final position before evaluating the
        /// gesture.
        /// </summary>
        bool View.IOnTouchListener.OnTouch(View v, MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    locationBeforeMove = new Point((int)e.RawX, (int)e.RawY);
                    break;
                case MotionEventActions.Move:
                    locationDuringMove = new Point((int)e.RawX, (int)e.RawY);

                    break;
                case MotionEventActions.Up:
                    locationDuringMove = new Point((int)e.RawX, (int)e.RawY);
                    EvaluateSwipLeftOrRight();
                    break;
            }

            return true;
        }

        //This gets triggered when video has ended
        void MediaPlayer.IOnCompletionListener.OnCompletion(MediaPlayer mp)
        {
            mediaViewer.MoveToNextPageOnContinuousPlay();
        }

        #region Helper methods

        /// <summary>
        /// A gesture counts as a tap when both its horizontal and vertical movement are under
        /// MinDistanceToTriggerMove. With a threshold of 20, a move of (5, 12) is a tap, while (25,
        /// 0) is not, and then nothing happens here. Any exception is swallowed.
        /// </summary>
        private void EvaluateSwipLeftOrRight()
        {
            try
            {
                BaseUtilities.UpdateDynamicViewsVisibility(mainActivity, null, out bool isAnyVisible, false);

                var currLocation = locationDuringMove;
                var startLocation = locationBeforeMove;
                var diffX = currLocation.X - startLocation.X;
                var diffY = currLocation.Y - startLocation.Y;

                var minSwipeTriggerDistance = mainActivity.DeviceConstants.MinDistanceToTriggerMove;
                if (Math.Abs(diffX) < minSwipeTriggerDistance && Math.Abs(diffY) < minSwipeTriggerDistance)
                {
                    OnTap();
                }
            }
            catch
            {
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// The whole block is skipped when the video view was never found. Inside it, each release
        /// step has its own try, so a failure in one step still lets the next run. Playback is
        /// stopped before the listener is removed and the views are released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            //Lets do this in Dispose() method to prevent memory leak
            if (disposing && mediaViewerVideoView != null)
            {
                try
                {
                    if (mediaViewerVideoView.IsPlaying)
                    {
                        mediaViewerVideoView.StopPlayback();
                    }
                }
                catch
                {
                }
                
                try
                {
                    videoPlaybackControlData?.Dispose();
                }
                catch
                {
                }

                try
                {
                    mediaViewerVideoView?.SetOnCompletionListener(null);
                }
                catch
                {
                }

                try
                {
                    mediaViewerVideoView?.Dispose();
                }
                catch
                {
                }

                try
                {
                    videoPlaybackControl?.Dispose();
                }
                catch
                {
                }

                videoPlaybackControl = null;
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
