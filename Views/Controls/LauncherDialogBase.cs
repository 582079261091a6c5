/*
 * Base for the launcher's dialogs: frameless and transparent, retained across configuration
 * changes, dismissed whenever paused, and kept in immersive full-screen mode on resume and after
 * its view is destroyed.
 */
using Android.Views;
using AndroidX.AppCompat.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public abstract class LauncherDialogBase : AppCompatDialogFragment
    {
        protected MainActivityBase MainActivity => MainActivityBase.MainActivityInstance;

        public LauncherDialogBase()
        {
        }

        protected LauncherDialogBase(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetStyle(AndroidX.Fragment.App.DialogFragment.StyleNoFrame, Resource.Style.Theme_Transparent);
            RetainInstance = true;
        }

        public override void OnDestroyView()
        {
            if (Dialog != null && RetainInstance)
            {
                Dialog.SetDismissMessage(null);
            }
            MainActivity.FullScreenImmersive();
            base.OnDestroyView();
            // Disposes this fragment after each view teardown, so subclasses must finish their own
            // cleanup before calling this, as ConfirmationDialog does.
            Dispose();
        }

        public override void OnPause()
        {
            base.OnPause();
            // A paused dialog is always dismissed; for ConfirmationDialog this also runs any
            // cancel action still set.
            Dismiss();
        }

        public override void OnResume()
        {
            base.OnResume();
            if (Dialog != null)
            {                
                BaseUtilities.FullScreenImmersive(MainActivity, Dialog.Window);
            }
        }
    }
}
