/*
 * Forms one row of a popup menu: an icon and a label inflated into the control, with the whole row
 * acting as a button. A press plays a press effect and then raises the single handler given to
 * SetClickedEventHandler. Label and Icon are write-only and write straight into the child views,
 * so they work only after DrawViews, which every public constructor calls. ShortcutPackage,
 * ShortcutId and ItemId are only stored, for callers to read.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;
using Android.Runtime;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class PopupMenuItemControlDynamic : LinearLayout
    {
        private ImageView menuIcon;
        private TextView menuLabel;
        private string label;
        private bool isDisposed;

        public string ShortcutPackage { get; set; }
        public string ShortcutId { get; set; }

        public string Label
        {
            set
            {
                label = value;
                // The label is kept in a field and shown through GetLabelText, so null displays as
                // empty text.
                menuLabel.Text = GetLabelText();
            }
        }

        public Drawable Icon
        {
            set
            {
                menuIcon.SetImageDrawable(value);
            }
        }

        public int ItemId { get; set; }
        /// <summary>
        /// Private and assigned rather than added to, so only one handler is attached at a time.
        /// </summary>
        private event EventHandler MenuItemClicked;

        public PopupMenuItemControlDynamic(MainActivityBase context) : base(context)
        {
            DrawViews(context);
        }

        public PopupMenuItemControlDynamic(MainActivityBase context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
        }

        public PopupMenuItemControlDynamic(MainActivityBase context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
        }

        protected PopupMenuItemControlDynamic(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private void DrawViews(MainActivityBase context)
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.popup_menu_item_control_dynamic, this);

            this.menuIcon = FindViewById<ImageView>(Resource.Id.PopupMenuItemControlDynamic_Icon);
            this.menuLabel = FindViewById<TextView>(Resource.Id.PopupMenuItemControlDynamic_Label);

            BaseUtilities.ConfigureAsyncButtonHandlers(this, OnPopupMenuItemControlClickAsync);
        }

        private string GetLabelText()
        {
            if (string.IsNullOrEmpty(label))
            {
                return string.Empty;
            }

            return label;
        }

        public void SetClickedEventHandler(EventHandler clickHandler)
        {
            // Replaces any earlier handler instead of chaining it.
            MenuItemClicked = clickHandler;
        }

        private async void OnPopupMenuItemControlClickAsync(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync((View)sender);

            // The sender passed on is always this row, whatever view reported the click.
            MenuItemClicked?.Invoke(this, new EventArgs());
        }

        internal void Disable()
        {
            // Disabling only dims the label color; the click handler stays attached, so the row
            // still raises its event.
            menuLabel.SetTextColor(ThemeUtilities.MyDullTextColor);
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here.
            if (this.isDisposed)
            {
                return;
            }

            if (disposing)
            {
                BaseUtilities.RemoveButtonHandlers(this, OnPopupMenuItemControlClickAsync);
                MenuItemClicked = null;

                menuIcon.Dispose();
                menuIcon = null;

                menuLabel.Dispose();
                menuLabel = null;
            }

            // The flag is set on the finalizer path too, although views are released only when
            // disposing.
            this.isDisposed = true;
            base.Dispose(disposing);
        }
    }
}
