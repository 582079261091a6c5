/*
 * Recognised gesture motions.
 */
namespace Com.TalmeRex.Launcher.WinX.Utility
{
    public enum GestureMotion
    {
        SwipeUpFromLeft, SwipeUpFromRight, SwipeDownFromLeft, SwipeDownFromRight, Up, Down,
        /// <summary>
        /// These aliases share the values of the matching Swipe members, so they compare equal to
        /// them.
        /// </summary>
        UpFromLeft = SwipeUpFromLeft, UpFromRight = SwipeUpFromRight, DownFromLeft = SwipeDownFromLeft, DownFromRight = SwipeDownFromRight
    }
}
