using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// A frameless transparent dialog that shows one given view (the resize controls). When the
    /// dialog goes away by any path, a view that is an IDialogInnerControl is told once.
    /// </summary>
    public class TransparentDialogFragment : LauncherDialogBase
    {
        static readonly string TAG = "TalmeRexWinX_" + typeof(TransparentDialogFragment).Name;

        View innerView;
        bool dismissNotified;

        public TransparentDialogFragment(View innerView)
        {
            this.innerView = innerView;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                (innerView?.Parent as ViewGroup)?.RemoveView(innerView);
                return innerView;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnCreateView. Exception: {exception}");
                return null;
            }
        }

        /// <summary>
        /// Dismissed by code (the inner control closing itself): the inner control is not told
        /// again.
        /// </summary>
        public override void Dismiss()
        {
            dismissNotified = true;
            base.Dismiss();
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            try
            {
                base.OnDismiss(dialog);
                if (!dismissNotified && innerView is IDialogInnerControl innerControl)
                {
                    dismissNotified = true;
                    innerControl.OnDialogDismiss();
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnDismiss. Exception: {exception}");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                innerView = null;
            }
            base.Dispose(disposing);
        }
    }
}
