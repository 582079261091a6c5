// Stand-in for Android.Widget of .NET for Android.
namespace Android.Widget
{
    public class VideoView : Android.Views.View
    {
        public int CurrentPosition { get; }
        public int Duration { get; }
        public bool IsPlaying { get; }
        public void Start() { }
        public void Pause() { }
        public void SeekTo(int msec) { }
    }
}
