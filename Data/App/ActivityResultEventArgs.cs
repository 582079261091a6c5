/*
 * Event arguments for one activity result: the request code the activity was started with, the
 * result code it returned and its returned intent. All three are set once in the constructor and
 * cannot be changed afterwards.
 */
using System;
using Android.App;
using Android.Content;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{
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
