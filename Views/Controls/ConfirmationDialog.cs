/*
 * Builds the dialog's view in OnCreateView from a ScrollView layout, filling in the stored title,
 * message and button texts, hooking both buttons and rounding the frame in the launcher's theme
 * colours. Only the six-argument constructor sets those values; the other constructors leave them
 * null. The OK and cancel handlers clear the cancel action before dismissing. OnDestroyView then
 * runs whatever cancel action is still set, unhooks and disposes the buttons and the view, so the
 * cancel action runs at most once per shown dialog.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// Dialog with an OK action and an optional cancel action: OK runs the OK action, cancel or a
    /// dismiss without a button runs the cancel action, each once.
    /// </summary>
    public class ConfirmationDialog : LauncherDialogBase
    {
        ScrollView confirmationDialogView;
        IconizedButton cancelButton = null;
        IconizedButton okButton = null;

        readonly string title;
        readonly string message;
        readonly string okButtonText;
        readonly string cancelButtonText;

        Action confirmationCallback;
        Action cancelCallback;

        /// <summary>
        /// Leaves every text and action null, so the layout's own texts stay in place and neither
        /// button has an action to run.
        /// </summary>
        public ConfirmationDialog()
        {
        }

        /// <summary>
        /// Used by the Xamarin.Android runtime when it wraps an existing Java instance; the text
        /// and action fields stay null.
        /// </summary>
        protected ConfirmationDialog(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Null or empty texts keep the layout's defaults; either action may be null, since every
        /// call site invokes them with ?.Invoke.
        /// </summary>
        public ConfirmationDialog(string title, string message, string okButtonText, string cancelButtonText, Action confirmationCallback, Action cancelCallback)
        {
            this.title = title;
            this.message = message;
            this.okButtonText = okButtonText;
            this.cancelButtonText = cancelButtonText;
            this.confirmationCallback = confirmationCallback;
            this.cancelCallback = cancelCallback;
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // Any failure while inflating or filling the layout is caught, and null is returned in
            // place of a view.
            try
            {               
                // attachToRoot is false because the fragment attaches the returned view itself;
                // the cast requires the layout's root to be a ScrollView.
                confirmationDialogView = (ScrollView)inflater.Inflate(Resource.Layout.ConfirmationDialog, container, false);

                TextView titleTV = confirmationDialogView.FindViewById<TextView>(Resource.Id.dialogTitle); 
                if (!string.IsNullOrEmpty(title))
                {
                    titleTV.Text = title;
                }

                TextView messageTV = confirmationDialogView.FindViewById<TextView>(Resource.Id.dialogMessage);
                if (!string.IsNullOrEmpty(message))
                {
                    messageTV.Text = message;
                }

                cancelButton = confirmationDialogView.FindViewById<IconizedButton>(Resource.Id.cancel_button);
                if (!string.IsNullOrEmpty(cancelButtonText))
                {
                    cancelButton.ButtonText = cancelButtonText;
                }
                // Removed again in OnDestroyView before the button is disposed.
                cancelButton.Click += CancelButton_Click;

                okButton = confirmationDialogView.FindViewById<IconizedButton>(Resource.Id.ok_button);
                if (!string.IsNullOrEmpty(okButtonText))
                {
                    okButton.ButtonText = okButtonText;
                }
                okButton.Click += OkButton_Click;

                if (confirmationCallback == null)
                {
                    cancelButton.Visibility = ViewStates.Gone;
                }

                RelativeLayout relativeLayout = confirmationDialogView.FindViewById<RelativeLayout>(Resource.Id.mainDialogLayout);
                // Legacy Windows 10 mode draws square corners (radius 0); otherwise the device's
                // wide radius is used, the same rule IconizedButton applies with its narrow
                // radius.
                int radius = MainActivity.LauncherSettings.IsLegacyWindows10Mode ? 0 : MainActivity.DeviceConstants.WideRadius;
                BaseUtilities.SetRoundedViewColorAndRadius(relativeLayout, ThemeUtilities.WindowColor, radius, ThemeUtilities.OutlineColor1);

                return confirmationDialogView;
            }
            catch
            {
                return null;
            }
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            // The callback runs before Dismiss, so it still sees the dialog open; the cancel action
            // is cleared so that OnDestroyView does not run it.
            confirmationCallback?.Invoke();
            cancelCallback = null;
            Dismiss();
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            // Cleared once run, so that OnDestroyView, which Dismiss reaches, does not run it again.
            cancelCallback?.Invoke();
            cancelCallback = null;
            Dismiss();
        }

        public override void OnDestroyView()
        {
            // A dismiss without a button (back, a tap outside) still runs the cancel action.
            cancelCallback?.Invoke();

            // Each button is unhooked before its wrapper is disposed, and the field is nulled, so
            // a second OnDestroyView skips it.
            if (cancelButton != null)
            {
                cancelButton.Click -= CancelButton_Click;
                cancelButton?.Dispose();
                cancelButton = null;
            }

            if (okButton != null)
            {
                okButton.Click -= OkButton_Click;
                okButton?.Dispose();
                okButton = null;
            }

            confirmationCallback = null;
            cancelCallback = null;

            // The view is released after the buttons it contains, and base.OnDestroyView comes
            // last because the base disposes this fragment.
            confirmationDialogView?.Dispose();
            confirmationDialogView = null;
            
            base.OnDestroyView();
        }
    }
}
