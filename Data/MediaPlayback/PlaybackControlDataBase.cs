using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Data.MediaPlayback
{
    /// <summary>
    /// What audio and video playback share: positions in milliseconds shown as m:ss (h:mm:ss past
    /// an hour), and forward and rewind steps of ten seconds kept within the media.
    /// </summary>
    public abstract class PlaybackControlDataBase : IMediaPlaybackControlData
    {
        protected const int MediaStepMilliseconds = 10000;

        public abstract Task PrepareAndStartMediaAsync(bool startMedia);
        public abstract int GetMediaDuration();
        public abstract int GetCurrentMediaPosition();
        public abstract void SeekMediaPositionTo(int newPosition);
        public abstract void PauseMedia();
        public abstract void StartMedia();
        public abstract bool IsPlaying();

        public virtual string GetMediaDurationDisplayable() => ToDisplayable(GetMediaDuration());

        public virtual string GetCurrentMediaPositionDisplayable() => ToDisplayable(GetCurrentMediaPosition());

        public virtual void ChangeMediaCurrentPosition(bool forward)
        {
            int newPosition = GetCurrentMediaPosition() + (forward ? MediaStepMilliseconds : -MediaStepMilliseconds);
            SeekMediaPositionTo(Math.Clamp(newPosition, 0, Math.Max(GetMediaDuration(), 0)));
        }

        public virtual bool ShowTimeFlowControls() => true;

        public virtual bool ShowForwardRewindControls() => true;

        /// <summary>
        /// An unknown (negative) length shows as 0:00.
        /// </summary>
        protected static string ToDisplayable(int milliseconds)
        {
            var time = TimeSpan.FromMilliseconds(Math.Max(milliseconds, 0));
            return time.TotalHours >= 1 ? time.ToString(@"h\:mm\:ss") : time.ToString(@"m\:ss");
        }
    }
}
