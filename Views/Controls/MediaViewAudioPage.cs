/*
 * Plays one audio file as a page of a media viewer. It owns a MediaPlayer, wraps it with the file
 * URI in AudioPlaybackControlData, and hands that to a MediaPlaybackControl, which prepares,
 * starts and shows progress. Selecting the page starts playback through the control and
 * unselecting it pauses, and when a track completes the viewer is asked to move to the next page.
 * Dispose stops and releases the player before disposing the control and the data.
 */
using Android.Content;
using Android.Media;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Data.MediaPlayback;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class MediaViewAudioPage : MediaViewPageBase, MediaPlayer.IOnCompletionListener
    {
        private FrameLayout audioViewFrameLayout;
        private MediaPlayer audioMediaPlayer;
        private MediaPlaybackControl audioPlaybackControl;
        private AudioPlaybackControlData audioPlaybackControlData;

        public MediaViewAudioPage(Context context) : base(context)
        {
        }

        public MediaViewAudioPage(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public MediaViewAudioPage(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected MediaViewAudioPage(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void InitializeChild()
        {
            audioViewFrameLayout = FindViewById<FrameLayout>(Resource.Id.audioViewFrameLayout);

            audioMediaPlayer = new MediaPlayer();
            // The page itself receives the completion callback, which drives continuous play.
            audioMediaPlayer.SetOnCompletionListener(this);

            audioPlaybackControl = FindViewById<MediaPlaybackControl>(Resource.Id.audioViewPlaybackControl);
            // Must come before populating, because SetDataAndPlayAsync uses the buttons that the
            // control's Initialize looks up.
            InitializePlaybackControls();

            // The task is not awaited and its result is dropped; this runs until the first await
            // and then returns.
            TryPopulatingMediaViewAsync(fileUri, mediaType);
        }

        private async Task<bool> TryPopulatingMediaViewAsync(
            string fileUri,
            StorageMediaType storageMediaType)
        {
            try
            {
                // The progress bar stays up while the media prepares; the finally block hides it.
                mediaViewerProgressBar.Visibility = Android.Views.ViewStates.Visible;
                audioViewFrameLayout.Visibility = Android.Views.ViewStates.Visible;

                audioPlaybackControlData = new AudioPlaybackControlData(mainActivity, audioMediaPlayer, fileUri);
                await audioPlaybackControl.SetDataAndPlayAsync(audioPlaybackControlData);

                return true;
            }
            catch
            {
                // The control's SetDataAndPlayAsync swallows its own exceptions, so false comes
                // from failures outside that call, such as building the data.
                return false;
            }
            finally
            {
                // The page may be disposed while preparation is awaited, so the progress bar is
                // only touched if disposal has not happened.
                if (!isDisposed)
                {
                    mediaViewerProgressBar.Visibility = Android.Views.ViewStates.Gone;
                }
            }
        }

        private void InitializePlaybackControls()
        {
            audioPlaybackControl.Initialize();
        }

        private void StartPlayingAudio()
        {
            if (audioPlaybackControl != null)
            {
                audioPlaybackControl.Start();
            }
        }

        private void PausePlayingAudio()
        {
            if (audioPlaybackControl != null)
            {
                audioPlaybackControl.Pause();
            }
        }

        void MediaPlayer.IOnCompletionListener.OnCompletion(MediaPlayer mp)
        {
            // Fires when the player reaches the end of the track.
            mediaViewer.MoveToNextPageOnContinuousPlay();
        }

        public override void OnSelection()
        {
            StartPlayingAudio();
        }

        public override void OnUnselection()
        {
            PausePlayingAudio();
        }

        private void OnMoveBackOrMinimizeShell()
        {
            PausePlayingAudio();
        }

        protected override void Dispose(bool disposing)
        {
            // Calling Dispose again returns before touching the player a second time.
            if (isDisposed)
            {
                return;
            }

            // Each teardown step has its own try so one failure does not skip the rest. Stop is
            // called only while playing.
            if (disposing && audioMediaPlayer != null)
            {
                try
                {
                    if (audioMediaPlayer.IsPlaying)
                    {
                        audioMediaPlayer.Stop();
                    }
                }
                catch { /* ignore */ }

                try
                {
                    // The completion listener is cleared before Release so a finished track cannot
                    // call back into a page being torn down.
                    audioMediaPlayer?.SetOnCompletionListener(null);
                }
                catch { /* ignore */ }

                try
                {
                    audioMediaPlayer.Release();
                }
                catch { /* ignore */ }

                try
                {
                    audioMediaPlayer.Dispose();
                }
                catch { /* ignore */ }

                try
                {
                    audioPlaybackControl?.Dispose();
                }
                catch { /* ignore */ }

                audioPlaybackControlData?.Dispose();
                audioPlaybackControl = null;
            }

            base.Dispose(disposing);
        }
    }
}
