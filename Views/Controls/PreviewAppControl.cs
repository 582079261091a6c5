/*
 * Shows one app with a given bitmap as its icon, at full width with an unlimited label width and
 * landscape text gravity. A normal click does nothing, a long press opens a preview context menu,
 * and the caller decides at Initialize whether the checkbox shows.
 */
using Android.Content;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Data.App;
using System;

using Android.Views;

using Android.Util;
using Android.Graphics;
using Android.Content.Res;
using Android.Runtime;
using Android.Widget;
using BaseUtilities = Com.TalmeRex.Launcher.WinX.Utility.BaseUtilities;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class PreviewAppControl : DemoAppControl
    {
        public PreviewAppControl(Context context) : base(context) { }
        public PreviewAppControl(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public PreviewAppControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected PreviewAppControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected override void SetCustomConfiguration()
        {
            base.SetCustomConfiguration();

            labelTextView.SetMaxWidth(int.MaxValue);
            SetTextViewGravity(Android.Content.Res.Orientation.Landscape);
            LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            // A preview app control is only used for previewing an app icon,
            // so a click does nothing and the checkbox is shown
            SetCheckBoxVisibility(true);
        }

        public void Initialize(App app, Bitmap bitmapIcon, bool showCheckbox)
        {
            // The bitmap and checkbox visibility are set after the base Initialize call, so these
            // values are the ones applied last.
            Initialize(app, true);
            IconView.SetImageBitmap(bitmapIcon);
            SetCheckBoxVisibility(showCheckbox);
        }

        public override bool OnLongClick(View v)
        {
            // A new menu is made on each long press, and any failure while inflating or showing it
            // is ignored; returning true marks the long click as handled.
            menu = new IconizedMenu(MainActivity, this);
            menu.SetMenuItemClickedEventHandler(OnMenuItemClick);
            try
            {   menu.Inflate(Resource.Menu.preview_app_context_menu);
                menu.Show();
            }
            catch (Exception) { }
            return true;
        }

        public override void OnClick(View v)
        {
        }

        protected override void OnCheckBoxCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            base.OnCheckBoxCheckedChange(sender, e);
        }
    }
}
