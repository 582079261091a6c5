/*
 * A dialog fragment that builds its view in code: an IconChangeControl above a row of OK and
 * Cancel buttons, all inside a ScrollView. The control gets the dialog itself and can call
 * EnableOKButton or DisableOKButton, which do nothing while the buttons do not exist. OK writes
 * the picked icon pack and a bitmap into the app's custom metadata through the app service only
 * when the control reports a new pack, and the dialog dismisses in every case. OnDestroyView
 * unhooks both buttons and calls the control's OnDismiss.
 */
using System;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Data.App;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// The dialog that changes one app's icon: it hosts an IconChangeControl; OK stores the icon
    /// pack picked there and its icon in the app's custom metadata, saved and shown wherever the
    /// app shows (an image picked there is stored when it comes back); Cancel leaves the icon as
    /// it was.
    /// </summary>
    public class IconChangeDialog : LauncherDialogBase
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(IconChangeDialog).Name;

        /// <summary>
        /// The two identifiers of the app whose icon changes; they go to the control and to the
        /// icon pack and app services, unchanged for the dialog's life.
        /// </summary>
        private readonly IAppUniqueInfo appUniqueInfo;
        private readonly LauncherActivityInfo launcherActivityInfo;
        private IconChangeControl iconChangeControl;
        private IconizedButton okButton;
        private IconizedButton cancelButton;

        public IconChangeDialog(MainActivityBase mainActivity, IAppUniqueInfo appUniqueInfo, LauncherActivityInfo launcherActivityInfo)
        {
            this.appUniqueInfo = appUniqueInfo;
            this.launcherActivityInfo = launcherActivityInfo;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var context = MainActivity;
                var dialogView = new LinearLayout(context) { Orientation = Orientation.Vertical };

                okButton = new IconizedButton(context) { ButtonText = context.GetString(Resource.String.okay) };
                okButton.Click += OkButton_Click;
                cancelButton = new IconizedButton(context) { ButtonText = context.GetString(Resource.String.cancel) };
                cancelButton.Click += CancelButton_Click;

                // The control may disable OK while it initializes, so the buttons exist first.
                iconChangeControl = new IconChangeControl(context);
                dialogView.AddView(iconChangeControl);
                var buttons = new LinearLayout(context) { Orientation = Orientation.Horizontal };
                buttons.AddView(okButton);
                buttons.AddView(cancelButton);
                dialogView.AddView(buttons);
                // Receives this dialog as its owner; okButton is already set at this point.
                iconChangeControl.Initialize(MainActivity, appUniqueInfo, launcherActivityInfo, this);

                // The whole column sits in a ScrollView so it can scroll when it is taller than
                // the screen.
                var scrollView = new ScrollView(context);
                scrollView.AddView(dialogView);
                return scrollView;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnCreateView. Exception: {exception}");
                // On failure the dialog gets no view; the error is only logged.
                return null;
            }
        }

        public void EnableOKButton()
        {
            // okButton is null before OnCreateView and after OnDestroyView, so calls then are
            // ignored.
            if (okButton != null)
            {
                okButton.Enabled = true;
            }
        }

        public void DisableOKButton()
        {
            if (okButton != null)
            {
                okButton.Enabled = false;
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Comparing with true also covers a null control, which skips the update.
                if (iconChangeControl?.IsNewIconPackPicked == true)
                {
                    var pickedIconPack = iconChangeControl.PickedIconPackPackageName;
                    // A bitmap the control already holds for the new pack is used; otherwise the
                    // icon pack service fetches one for this app.
                    var bitmap = iconChangeControl.IconBitmapForAppUsingNewIconPack ?? MainActivity.IconPackService.FetchBitmapFromIconPack(pickedIconPack, appUniqueInfo, launcherActivityInfo);
                    MainActivity.AppService.UpdateIconOfCustomMetadata(appUniqueInfo, launcherActivityInfo, pickedIconPack, bitmap);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OkButton_Click. Exception: {exception}");
            }

            // Outside the try, so the dialog closes even when saving the icon failed.
            Dismiss();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            Dismiss();
        }

        public override void OnDestroyView()
        {
            if (okButton != null)
            {
                okButton.Click -= OkButton_Click;
                okButton = null;
            }

            if (cancelButton != null)
            {
                cancelButton.Click -= CancelButton_Click;
                cancelButton = null;
            }

            // The control is told of the dismissal before the reference is dropped.
            iconChangeControl?.OnDismiss();
            iconChangeControl = null;
            base.OnDestroyView();
        }
    }
}
