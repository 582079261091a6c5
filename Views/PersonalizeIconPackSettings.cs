/*
 * Lists the installed icon packs as radio buttons and switches the launcher to the pack the user
 * clicks. Each button carries its pack's package name in Tag. The click handler compares that name
 * with the pack in use, saves a different one to the settings, and restarts the launcher. Dispose
 * removes the click handler from every button in the group.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// Personalize page 17, icon packs: the installed icon packs (IconPackService), one radio
    /// button each, the pack in use checked. Picking one makes it the pack in use, and the
    /// launcher restarts so every icon comes from it.
    /// </summary>
    public class PersonalizeIconPackSettings : PersonalizeSettingsBase
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(PersonalizeIconPackSettings).Name;

        private RadioGroup iconPacksRadioGroup;

        public PersonalizeIconPackSettings(Context context) : base(context) { }
        public PersonalizeIconPackSettings(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public PersonalizeIconPackSettings(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected PersonalizeIconPackSettings(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected override void DrawViews(Context context)
        {
            base.DrawViews(context);
            Orientation = Orientation.Vertical;
            LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            iconPacksRadioGroup = new RadioGroup(context);
            AddView(iconPacksRadioGroup, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
        }

        protected override void InitializeView()
        {
            Log.Info(TAG, "Inside InitializeView");
            var iconPackService = MainActivity.IconPackService;
            foreach (var iconPackApp in iconPackService.LoadInstalledIconPacks())
            {
                // Tag holds the package name, which the click handler reads back.
                var radioButton = new RadioButton(MainActivity) { Text = iconPackApp.Label, Tag = iconPackApp.PackageName };
                radioButton.SetTextColor(Utility.ThemeUtilities.MyTextColor);
                // Checked is set only after the button joins the group, so the group's
                // single-selection covers it.
                iconPacksRadioGroup.AddView(radioButton);
                // Only the button whose package name equals the pack in use is checked. If none
                // matches, none is checked.
                radioButton.Checked = iconPackApp.PackageName == iconPackService.IconPackPackageNameInUse;
                // The handler is attached to Click rather than a checked-change event, so setting
                // Checked on the line above does not trigger a switch.
                radioButton.Click += IconPackRadioButton_Click;
            }
        }

        private void IconPackRadioButton_Click(object sender, EventArgs e)
        {
            try
            {
                var packageName = (string)((RadioButton)sender).Tag;
                // Clicking the pack already in use returns early and avoids a restart.
                if (packageName == MainActivity.IconPackService.IconPackPackageNameInUse)
                {
                    return;
                }

                LauncherSettings.UpdateIconPackPackageNameInUseSetting(packageName);
                // The restart is what makes the saved pack take effect.
                MainActivity.RestartLauncher();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"IconPackRadioButton_Click. Exception: {exception}");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && iconPacksRadioGroup != null)
            {
                // InitializeView adds nothing but handler-bearing radio buttons to the group, so
                // every child is unhooked here.
                for (int i = 0; i < iconPacksRadioGroup.ChildCount; i++)
                {
                    iconPacksRadioGroup.GetChildAt(i).Click -= IconPackRadioButton_Click;
                }

                iconPacksRadioGroup = null;
            }

            base.Dispose(disposing);
        }
    }
}
