namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// Swipe gestures named by direction and starting side.
    /// </summary>
    public enum GestureMotion
    {
        SwipeUpFromLeft, SwipeUpFromRight, SwipeDownFromLeft, SwipeDownFromRight
    }
}
