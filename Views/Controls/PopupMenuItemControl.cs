/*
 * Provides one row of the popup menu: an icon glyph beside a text label that may carry a trailing
 * shortcut hint. The constructors inflate the row layout and wire a click handler that plays a
 * press effect and then raises the row's own click event with the row as sender. Label and
 * Shortcut each rebuild the same label text, so they can be set in any order. Dispose detaches the
 * handlers and child views once, even if called repeatedly.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class PopupMenuItemControl : LinearLayout
    {

        #region Controls and Widgets

        private CustomFontTextView menuIcon;
        private TextView menuLabel;
        private string label;
        private string shortcut;

        #endregion

        #region Member Variables

        private bool isDisposed;
        private event EventHandler MenuItemClicked;

        #endregion

        #region Properties

        /// <summary>
        /// Write-only. It writes through menuLabel, so it needs the views that DrawViews creates.
        /// The JNI handle constructor does not create them.
        /// </summary>
        public string Label
        {
            set
            {
                label = value;
                menuLabel.Text = GetLabelText();
            }
        }

        public string Shortcut
        {
            set
            {
                shortcut = value;
                menuLabel.Text = GetLabelText();
            }
        }

        public string Icon
        {
            set
            {
                // Null or empty values leave the glyph from the inflated layout unchanged.
                if (!string.IsNullOrEmpty(value))
                {
                    menuIcon.Text = value;
                }
            }
        }

        /// <summary>
        /// Holds the menu resource id. Menu handlers switch on it to know which row was clicked.
        /// </summary>
        public int ItemId { get; set; }

        #endregion

        public PopupMenuItemControl(MainActivityBase context)
            : base(context)
        {
            DrawViews(context);
        }

        public PopupMenuItemControl(MainActivityBase context, IAttributeSet attrs)
            : base(context, attrs)
        {
            DrawViews(context);
        }

        public PopupMenuItemControl(MainActivityBase context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
        }

        /// <summary>
        /// Only wraps an existing Java object. DrawViews is not run, so the label and icon fields
        /// stay null here.
        /// </summary>
        protected PopupMenuItemControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        #region Constructor(s)

        private void DrawViews(MainActivityBase context)
        {
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.popup_menu_item, this);
            menuIcon = FindViewById<CustomFontTextView>(Resource.Id.menu_item_icon);
            menuLabel = FindViewById<TextView>(Resource.Id.menu_item_label);
            // Clicks go through the asynchronous handler, which BaseUtilities detaches again in
            // Dispose.
            BaseUtilities.ConfigureAsyncButtonHandlers(this, OnPopupMenuItemControlClickAsync);
        }
        #endregion

        #region Private Method(s)

        private string GetLabelText()
        {
            var labelText = !string.IsNullOrEmpty(label) ? label : string.Empty;
            // Joins the label and the shortcut with one space. For example, "Copy" and "Ctrl+C"
            // give "Copy Ctrl+C", and an empty shortcut gives just "Copy".
            var shortcutText = !string.IsNullOrEmpty(shortcut) ? " " + shortcut : string.Empty;
            return labelText + shortcutText;
        }
        #endregion

        #region Public Instance Method(s)

        public void SetClickedEventHandler(EventHandler clickHandler)
        {
            MenuItemClicked = clickHandler;
        }

        async void OnPopupMenuItemControlClickAsync(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync((View)sender);
            // The row itself is passed as sender rather than the clicked view, so receivers can
            // cast it back to read ItemId. The event fires only after the press effect has
            // finished.
            MenuItemClicked?.Invoke(this, new EventArgs());
        }

        internal void Disable()
        {
            menuLabel.SetTextColor(ThemeUtilities.MyDullTextColor);
            menuIcon.SetTextColor(ThemeUtilities.MyDullTextColor);
        }
        #endregion

        #region Overrides

        protected override void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls a no-op.
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                BaseUtilities.RemoveButtonHandlers(this, OnPopupMenuItemControlClickAsync);
                MenuItemClicked = null;
                menuIcon?.Dispose();
                menuIcon = null;
                menuLabel?.Dispose();
                menuLabel = null;
            }

            isDisposed = true;
            base.Dispose(disposing);
        }
        #endregion
    }
}
