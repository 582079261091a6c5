using System;
using Android.App;
using Android.Content;
using Android.Graphics;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{
    /// <summary>
    /// Wraps the three values passed to an activity result so they can be forwarded through an
    /// event. Data can be null when the result carries no intent.
    /// </summary>
    public class ActivityResultEventArgs : EventArgs
    {
        public int RequestCode { get; private set; }
        public Result ResultCode { get; private set; }
        public Intent Data { get; private set; }

        public ActivityResultEventArgs(int requestCode, Result resultCode, Intent data)
        {
            RequestCode = requestCode;
            ResultCode = resultCode;
            Data = data;
        }
    }
}
