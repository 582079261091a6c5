/*
 * Lists the hidden apps as rows inside a scroll view and rebuilds the whole list whenever the app
 * service reports apps added or removed. The base constructor runs DrawViews and then
 * InitializeView, so the layout exists before the first fill. Each rebuild disposes the former
 * rows before creating new ones, and Dispose drops the subscription made in InitializeView.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Views.Controls;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// Personalize page 8, apps customization: the hidden apps, one HiddenAppControl row each. A
    /// row's menu unhides its app, and the list follows the app list's changes.
    /// </summary>
    public class PersonalizeAppsCustomizationSettings : PersonalizeSettingsBase
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(PersonalizeAppsCustomizationSettings).Name;

        private LinearLayout hiddenAppsLayout;
        /// <summary>
        /// These are the rows now in the layout, kept so the next rebuild or Dispose can clear
        /// their listeners and dispose them.
        /// </summary>
        private readonly List<HiddenAppControl> hiddenAppControls = new List<HiddenAppControl>();

        public PersonalizeAppsCustomizationSettings(Context context) : base(context) { }
        public PersonalizeAppsCustomizationSettings(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public PersonalizeAppsCustomizationSettings(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected PersonalizeAppsCustomizationSettings(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected override void DrawViews(Context context)
        {
            base.DrawViews(context);
            Orientation = Orientation.Vertical;
            LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            hiddenAppsLayout = new LinearLayout(context) { Orientation = Orientation.Vertical };
            var scrollView = new ScrollView(context);
            scrollView.AddView(hiddenAppsLayout);
            AddView(scrollView, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        protected override void InitializeView()
        {
            Log.Info(TAG, "Inside InitializeView");
            PopulateHiddenApps();
            // The subscription is made after the first fill and removed in Dispose.
            MainActivity.AppService.AppsRemovedOrAdded += AppService_AppsRemovedOrAdded;
        }

        private void AppService_AppsRemovedOrAdded(object sender, EventArgs e)
        {
            // The rebuild changes views, so it is moved to the UI thread whatever thread raised
            // the event.
            MainActivity.RunOnUiThread(PopulateHiddenApps);
        }

        private void PopulateHiddenApps()
        {
            try
            {
                // A rebuild queued on the UI thread can run after the page was disposed, and it
                // stops here.
                if (isDisposed)
                {
                    return;
                }

                RemoveHiddenAppControls();
                foreach (var app in MainActivity.AppService.GetHiddenApps())
                {
                    var control = new HiddenAppControl(MainActivity);
                    control.Initialize(app);
                    hiddenAppsLayout.AddView(control);
                    hiddenAppControls.Add(control);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"PopulateHiddenApps. Exception: {exception}");
            }
        }

        /// <summary>
        /// The views leave the layout first, then each row has its listeners cleared and is
        /// disposed. Clearing the list last keeps it in step with the layout.
        /// </summary>
        private void RemoveHiddenAppControls()
        {
            hiddenAppsLayout?.RemoveAllViews();
            foreach (var control in hiddenAppControls)
            {
                control.ClearEventListners();
                control.Dispose();
            }

            hiddenAppControls.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            // The base Dispose sets isDisposed, so a second call skips the unsubscription and the
            // row removal.
            if (disposing && !isDisposed)
            {
                if (MainActivity?.AppService != null)
                {
                    MainActivity.AppService.AppsRemovedOrAdded -= AppService_AppsRemovedOrAdded;
                }

                RemoveHiddenAppControls();
                hiddenAppsLayout = null;
            }

            base.Dispose(disposing);
        }
    }
}
