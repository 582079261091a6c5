/*
 * Shows a hidden app as a full-width list row whose long-press menu can unhide it; any other menu
 * choice goes to the base handler.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.FileExplorer;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class HiddenAppControl : AppControlBase
    {
        public HiddenAppControl(MainActivity context) : base(context)
        {
        }

        public HiddenAppControl(MainActivity context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public HiddenAppControl(MainActivity context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected HiddenAppControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Removes the label's width cap and keeps it on one line, cutting long names with a
        /// trailing ellipsis. The row stretches to the parent's width.
        /// </summary>
        protected override void SetCustomConfiguration()
        {
            base.SetCustomConfiguration();
            this.labelTextView.SetMaxWidth(int.MaxValue);
            this.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            labelTextView.SetHorizontallyScrolling(true);
            labelTextView.Ellipsize = TextUtils.TruncateAt.End;
        }

        public override bool OnLongClick(View v)
        {
            this.menu = new IconizedMenu(this.MainActivity, this);
            this.menu.SetMenuItemClickedEventHandler(this.OnMenuItemClick);
            // The package name is passed so the menu can be set up for this specific app.
            this.menu.Inflate(Resource.Menu.hidden_app_control_menu, this.PackageName);

            this.menu.Show();
            return true;
        }

        protected override void OnMenuItemClick(object sender, EventArgs e)
        {
            int itemId = ((PopupMenuItemControl)sender).ItemId;

            // Only unhide is handled here, by package name, so the app service can find the app
            // even after this row goes away.
            if (itemId == Resource.Id.hidden_menu_unhide)
            {
                this.MainActivity.AppService.UnhideApp(this.PackageName);
            }
            else
            {
                base.OnMenuItemClick(sender, e);
            }
        }
    }
}
