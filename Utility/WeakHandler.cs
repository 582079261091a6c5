using Android.OS;
using Android.Util;
using System;

namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// Runs one action on the UI thread after a delay; a new post replaces the pending one.
    /// Dispose drops the pending post and the action, so a view's timer does not outlive it.
    /// </summary>
    public class WeakHandler : IDisposable
    {
        static readonly string TAG = "TalmeRexWinX_" + typeof(WeakHandler).Name;

        Handler handler;
        Action action;
        readonly Action runnable;

        /// <summary>
        /// The action may be null and given later through UpdateRunnable.
        /// </summary>
        public WeakHandler(Action action)
        {
            this.handler = new Handler(Looper.MainLooper);
            this.action = action;
            this.runnable = Run;
        }

        void Run()
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"Run. Exception: {exception}");
            }
        }

        /// <summary>
        /// Replaces the action; a pending post runs the new one.
        /// </summary>
        public void UpdateRunnable(Action action)
        {
            this.action = action;
        }

        /// <summary>
        /// Runs the action once after the delay, in place of any pending run.
        /// </summary>
        public void PostDelayed(int delayInMilliseconds)
        {
            if (handler == null)
            {
                return;
            }
            handler.RemoveCallbacks(runnable);
            handler.PostDelayed(runnable, Math.Max(0, delayInMilliseconds));
        }

        /// <summary>
        /// Cancels the pending run; with clearAction the action is dropped too.
        /// </summary>
        public void RemoveCallbacks(bool clearAction)
        {
            handler?.RemoveCallbacks(runnable);
            if (clearAction)
            {
                action = null;
            }
        }

        public void Dispose()
        {
            RemoveCallbacks(true);
            handler?.Dispose();
            handler = null;
        }
    }
}
