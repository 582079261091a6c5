/*
 * Contract behind a media playback control: asynchronous preparation with an optional start,
 * duration and position both as numbers and as display text, seeking, and stepping forward or
 * back. It also covers pause and start, and flags for which controls to show.
 */
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Data.MediaPlayback
{
    public interface IMediaPlaybackControlData
    {
        Task PrepareAndStartMediaAsync(bool startMedia);

        int GetMediaDuration();

        string GetMediaDurationDisplayable();

        int GetCurrentMediaPosition();

        string GetCurrentMediaPositionDisplayable();

        void SeekMediaPositionTo(int newPosition);

        void ChangeMediaCurrentPosition(bool forward);

        void PauseMedia();

        void StartMedia();

        bool IsPlaying();

        bool ShowTimeFlowControls();

        bool ShowForwardRewindControls();
    }
}
