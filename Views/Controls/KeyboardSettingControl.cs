/*
 * Inflates a row layout into itself and, when built from XML, reads the icon, shortcut keys,
 * description, two sizes and an auto-link mode into fields, which OnFinishInflate then applies.
 * The public setters write straight to the child views found by id; most wrap the write in a try
 * block that silently drops failures, while the two size setters and AutoLink do not catch.
 * Description is the only value also kept in a field, so it is the only one that can be read back.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Api;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// A row showing a shortcut icon, the shortcut keys and a description, all settable from XML
    /// attributes.
    /// </summary>
    public class KeyboardSettingControl : RelativeLayout
    {
        /// <summary>
        /// Attribute values kept from construction until OnFinishInflate; strings are null and
        /// sizes -1 when the attribute is missing.
        /// </summary>
        private string shortcutFromAttr;
        private string descriptionFromAttr;
        private float iconSizeValueFromAttr;
        private float textSizeValueFromAttr;
        private string autoLinkFromAttr;
        private string iconFromAttr;
        /// <summary>
        /// Backing value for the Description getter; it stays null until a set succeeds, so text
        /// that comes only from the layout is not reported.
        /// </summary>
        private string description;
        /// <summary>
        /// Each lookup returns null before DrawViews has inflated the layout.
        /// </summary>
        private CustomFontTextView ShortcutIconView => FindViewById<CustomFontTextView>(Resource.Id.shortcutIcon);
        private CustomFontTextView ShortcutCommandIconView => FindViewById<CustomFontTextView>(Resource.Id.shortcutCommand);
        private TextView DescriptionTextView => FindViewById<TextView>(Resource.Id.shortcutDescription);
        public KeyboardSettingControl(Context context) : base(context)
        {
            DrawViews(context);
        }

        public KeyboardSettingControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
            ReadAttributeValues(attrs);
        }

        public KeyboardSettingControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
            ReadAttributeValues(attrs);
        }

        protected KeyboardSettingControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Failures, such as the view not being found, are swallowed and leave the icon as it was.
        /// </summary>
        public string ShortcutIcon
        {
            set
            {
                try
                {
                    ShortcutIconView.Text = value;
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Sizes are in pixels, matching the dimensions read from attributes.
        /// </summary>
        public float IconTextSize
        {
            set => ShortcutIconView.SetTextSize(ComplexUnitType.Px, value);
        }
        /// <summary>
        /// One size drives both the description and the shortcut keys so they match; for example a
        /// 42px text_size attribute sets both to 42px.
        /// </summary>
        public float TextViewSize
        {
            set
            {
                DescriptionTextView.SetTextSize(ComplexUnitType.Px, value);
                ShortcutCommandIconView.SetTextSize(ComplexUnitType.Px, value);
            }
        }

        /// <summary>
        /// A null value throws on ToLowerInvariant; OnFinishInflate calls this only with a
        /// non-empty string. For example "Web" lowercases to "web" and selects WebUrls.
        /// </summary>
        string AutoLink
        {
            set
            {
                // Only "email" and "web", in any case, are recognised; other values leave the
                // auto-link mask unchanged.
                if (value.ToLowerInvariant() == "email")
                {
                    DescriptionTextView.AutoLinkMask = MatchOptions.Email;
                }
                else if (value.ToLowerInvariant() == "web")
                {
                    DescriptionTextView.AutoLinkMask = MatchOptions.WebUrls;
                }
            }
        }
        public string Description
        {
            get => description;
            // The cached description is updated only if the view accepted the text.
            set
            {
                try
                {
                    DescriptionTextView.Text = value;
                    description = value;
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Only the description is recoloured; the icon and shortcut keys keep their layout
        /// colours.
        /// </summary>
        public Color TextColor
        {
            set
            {
                try
                {
                    DescriptionTextView.SetTextColor(value);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Writes the key combination text into the command view; errors are ignored and the old
        /// text stays.
        /// </summary>
        public string Shortcut
        {
            set
            {
                try
                {
                    ShortcutCommandIconView.Text = value;
                }
                catch
                {

                }
            }
        }

        void DrawViews(Context context)
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.KeyboardSettingControl, this);
        }

        void ReadAttributeValues(IAttributeSet attrs)
        {
            // Zero is passed for both the default style attribute and resource, so only the
            // element's own values and the theme supply these.
            TypedArray obtainStyledAttributes = Context.ObtainStyledAttributes(attrs, Resource.Styleable.keyboard_setting, 0, 0);
            try
            {
                iconFromAttr = obtainStyledAttributes.GetString(Resource.Styleable.keyboard_setting_icon);
                shortcutFromAttr = obtainStyledAttributes.GetString(Resource.Styleable.keyboard_setting_shortcut);
                descriptionFromAttr = obtainStyledAttributes.GetString(Resource.Styleable.keyboard_setting_description);
                // GetDimension converts the declared unit to pixels, which is why the size setters
                // use Px; -1 is returned when the attribute is missing.
                iconSizeValueFromAttr = obtainStyledAttributes.GetDimension(Resource.Styleable.keyboard_setting_icon_size, -1);
                // -1 marks an unset dimension; only positive sizes are applied.
                textSizeValueFromAttr = obtainStyledAttributes.GetDimension(Resource.Styleable.keyboard_setting_text_size, -1);
                autoLinkFromAttr = obtainStyledAttributes.GetString(Resource.Styleable.keyboard_setting_autoLink);
            }
            finally
            {
                obtainStyledAttributes.Recycle();
            }
        }
        protected override void OnFinishInflate()
        {
            // Auto-link is set before the description so the link mask is in place when the text
            // is assigned.
            if (!string.IsNullOrEmpty(autoLinkFromAttr))
            {
                AutoLink = autoLinkFromAttr;
            }
            if (!string.IsNullOrEmpty(shortcutFromAttr))
            {
                Shortcut = shortcutFromAttr;
            }
            if (!string.IsNullOrEmpty(descriptionFromAttr))
            {
                Description = descriptionFromAttr;
            }
            // A missing size (-1) or a zero size is skipped, so the layout's own size remains.
            if (iconSizeValueFromAttr > 0)
            {
                IconTextSize = iconSizeValueFromAttr;
            }
            if (textSizeValueFromAttr > 0)
            {
                TextViewSize = textSizeValueFromAttr;
            }
            // Null or empty strings leave the layout defaults unchanged.
            if (!string.IsNullOrEmpty(iconFromAttr))
            {
                ShortcutIcon = iconFromAttr;
            }
        }

        /// <summary>
        /// Only the managed child wrappers are released on the disposing path; base.Dispose runs on
        /// both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ShortcutCommandIconView?.Dispose();
                ShortcutIconView?.Dispose();
                DescriptionTextView?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
