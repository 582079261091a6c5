/*
 * Wraps a MediaPlayer that the page owns and passes in. PrepareAndStartMediaAsync sets the data
 * source and prepares it on a pool thread, guarded by the prepared flag. Every other member checks
 * prepared before touching the player and falls back to a fixed value on error: -1 for the
 * duration, 0 for the position, false for IsPlaying. The startWhenPrepared flag carries a start or
 * pause that comes before preparation ends, so the last call of either one wins once the file is
 * ready.
 */
using System;
using System.Threading.Tasks;
using Android.Media;
using Android.Util;

namespace Com.TalmeRex.Launcher.WinX.Data.MediaPlayback
{
    /// <summary>
    /// Playback of an audio file through the page's MediaPlayer: the file is set as the data
    /// source and prepared once, then started, paused and sought. A start asked for while it is
    /// preparing happens once it is prepared.
    /// </summary>
    public class AudioPlaybackControlData : PlaybackControlDataBase, IMediaPlaybackControlData, IDisposable
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(AudioPlaybackControlData).Name;

        private MainActivityBase mainActivity;
        private MediaPlayer mediaPlayer;
        private readonly string fileUri;
        private bool prepared;
        private bool startWhenPrepared;
        private bool disposedValue;

        public AudioPlaybackControlData(MainActivityBase mainActivity, MediaPlayer mediaPlayer, string fileUri)
        {
            this.mainActivity = mainActivity;
            this.mediaPlayer = mediaPlayer;
            this.fileUri = fileUri;
        }

        public override async Task PrepareAndStartMediaAsync(bool startMedia)
        {
            try
            {
                // Once prepared is true, a later call skips SetDataSource and Prepare and goes
                // straight to the start check.
                if (!prepared)
                {
                    mediaPlayer.SetDataSource(fileUri);
                    // Prepare blocks until the file is read, so it runs on a pool thread; prepared
                    // is set only after the await returns.
                    await Task.Run(() => mediaPlayer.Prepare());
                    prepared = true;
                }

                // The flag is true when StartMedia was called before prepared became true, for
                // example a play tap during the await above.
                if (startMedia || startWhenPrepared)
                {
                    StartMedia();
                }
            }
            catch (Exception exception)
            {
                // When SetDataSource or Prepare throws, prepared stays false, so the other members
                // keep returning their fallback values.
                Log.Error(TAG, $"PrepareAndStartMediaAsync. Exception: {exception}");
            }
        }

        public override int GetMediaDuration()
        {
            try
            {
                // The base class shows -1 as 0:00 and clamps seeks to at least 0 with it.
                return prepared ? mediaPlayer.Duration : -1;
            }
            catch
            {
                return -1;
            }
        }

        public override int GetCurrentMediaPosition()
        {
            try
            {
                return prepared ? mediaPlayer.CurrentPosition : 0;
            }
            catch
            {
                return 0;
            }
        }

        public override void SeekMediaPositionTo(int newPosition)
        {
            try
            {
                if (prepared)
                {
                    mediaPlayer.SeekTo(newPosition);
                }
            }
            catch { }
        }

        public override void PauseMedia()
        {
            // Clearing the flag cancels a start asked for during preparation, so a pause before
            // the file is ready leaves it paused.
            startWhenPrepared = false;
            try
            {
                if (prepared && mediaPlayer.IsPlaying)
                {
                    mediaPlayer.Pause();
                }
            }
            catch { }
        }

        public override void StartMedia()
        {
            // Before preparation the call only records the wish; once prepared, it clears the flag
            // and starts the player.
            startWhenPrepared = !prepared;
            try
            {
                if (prepared)
                {
                    mediaPlayer.Start();
                }
            }
            catch { }
        }

        public override bool IsPlaying()
        {
            try
            {
                return prepared && mediaPlayer.IsPlaying;
            }
            catch
            {
                return false;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The page owns and releases the player; only the references are dropped.
                    mediaPlayer = null;
                    mainActivity = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
