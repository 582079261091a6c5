/*
 * Adapts an Android VideoView to the shared playback-control contract by forwarding position,
 * duration, start, pause, seek and playing-state calls to the view. Each call catches exceptions
 * from the view and falls back to a neutral result (position 0, duration -1, not playing) or does
 * nothing. Dispose drops the view reference, after which every call hits a null reference and
 * takes those same fallbacks.
 */
using System;
using System.Threading.Tasks;
using Android.Widget;

namespace Com.TalmeRex.Launcher.WinX.Data.MediaPlayback
{
    public class VideoPlaybackControlData : PlaybackControlDataBase, IMediaPlaybackControlData, IDisposable
    {
        private VideoView mediaViewerVideoView;
        private bool disposedValue;

        public VideoPlaybackControlData(VideoView mediaViewerVideoView)
        {
            this.mediaViewerVideoView = mediaViewerVideoView;
        }

        public override int GetCurrentMediaPosition()
        {
            try
            {
                return mediaViewerVideoView.CurrentPosition;
            }
            catch
            {
                return 0;
            }
        }

        public override int GetMediaDuration()
        {
            try
            {
                return mediaViewerVideoView.Duration;
            }
            catch
            {
                // -1 keeps an unknown duration apart from a real zero-length one.
                return -1;
            }
        }

        public override async Task PrepareAndStartMediaAsync(bool startMedia)
        {
            // Nothing is prepared here, so with startMedia false the returned task completes at
            // once.
            if (startMedia)
            {
                StartMedia();
                // The brief delay yields after Start before the task completes.
                await Task.Delay(10);
            }
        }

        public override void PauseMedia()
        {
            try
            {
                mediaViewerVideoView.Pause();
            }
            catch { }
        }

        public override void StartMedia()
        {
            try
            {
                mediaViewerVideoView.Start();
            }
            catch { }
        }

        public override bool IsPlaying()
        {
            try
            {
                return mediaViewerVideoView.IsPlaying;
            }
            catch
            {
                // Not playing when the view fails or has been released.
                return false;
            }
        }

        public override void SeekMediaPositionTo(int newPosition)
        {
            try
            {
                mediaViewerVideoView.SeekTo(newPosition);
            }
            catch { }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only the reference is cleared; the view itself is not stopped or released
                    // here.
                    mediaViewerVideoView = null;
                }
                // This is set whether or not disposing is true, so any later call does nothing.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
