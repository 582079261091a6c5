/*
 * Derives every colour from the live LauncherSettings of the running main activity. Small helpers
 * parse a hex string with a fallback, and replace a colour's alpha either from a transparency
 * percentage or from a fixed byte. Light, dark and super-dark variants are chosen per property,
 * with super-dark checked first where it applies. With no activity or settings, dark mode is
 * assumed, super-dark is off, transparencies are 0, and the theme and tile colours fall back to
 * #0078D7.
 */
using Android.Graphics;
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Data.Settings;
using System;

namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// The launcher's colours, read from the current LauncherSettings (theme and tile colour,
    /// transparencies, dark and super-dark mode) each time, so a changed setting shows at once.
    /// </summary>
    public static class ThemeUtilities
    {
        static readonly string TAG = "TalmeRexWinX_" + typeof(ThemeUtilities).Name;

        /// <summary>
        /// Null when no main activity instance exists yet, which sends each property below to its
        /// fallback.
        /// </summary>
        static LauncherSettings Settings => MainActivityBase.MainActivityInstance?.LauncherSettings;

        static bool IsDarkMode => Settings?.IsDarkMode ?? true;

        static bool IsSuperDark => Settings?.IsSuperDarkModeActive ?? false;

        /// <summary>
        /// A null or empty string uses the fallback directly. A string ParseColor rejects throws
        /// and is caught, and the fallback is parsed instead, so the fallback itself has to be a
        /// valid colour.
        /// </summary>
        static Color Parse(string color, string fallback)
        {
            try
            {
                return Color.ParseColor(string.IsNullOrEmpty(color) ? fallback : color);
            }
            catch
            {
                return Color.ParseColor(fallback);
            }
        }

        /// <summary>
        /// The colour with the given transparency percentage (0 = opaque).
        /// </summary>
        static Color WithTransparency(Color color, int transparencyPercentage)
        {
            // The percentage is clamped to 0..100 and the multiplication comes first: 30 percent
            // gives 255 * 70 / 100 = 178, 0 gives 255, and 150 is clamped to 100 and gives 0.
            var alpha = 255 * (100 - Math.Clamp(transparencyPercentage, 0, 100)) / 100;
            return Color.Argb(alpha, color.R, color.G, color.B);
        }

        /// <summary>
        /// Keeps the red, green and blue channels and sets the alpha byte as given.
        /// </summary>
        static Color WithAlpha(Color color, int alpha) => Color.Argb(alpha, color.R, color.G, color.B);

        public static Color ThemeColor => Parse(Settings?.ThemeColor, "#0078D7");

        public static Color ThemeColorWithTransparency => WithTransparency(ThemeColor, Settings?.TransparencyPercentage ?? 0);

        public static Color TaskbarColorWithTransparency => WithTransparency(ThemeColor, Settings?.TaskbarTransparencyPercentage ?? 0);

        public static Color TileColor => Parse(Settings?.TilesColor, "#0078D7");

        /// <summary>
        /// Super-dark takes precedence over dark mode here, and it is read independently of
        /// IsDarkMode.
        /// </summary>
        public static Color WindowColor => IsSuperDark ? Color.Black : IsDarkMode ? Color.ParseColor("#202020") : Color.ParseColor("#F3F3F3");

        public static Color WindowColorWithTransparency => WithTransparency(WindowColor, Settings?.TransparencyPercentage ?? 0);

        /// <summary>
        /// The gradients and outline follow IsDarkMode alone, without a super-dark variant.
        /// </summary>
        public static Color WindowColorGradient1 => IsDarkMode ? Color.ParseColor("#2B2B2B") : Color.ParseColor("#EBEBEB");

        public static Color WindowColorGradient2 => IsDarkMode ? Color.ParseColor("#323232") : Color.ParseColor("#E3E3E3");

        public static Color WindowContentColor => IsSuperDark ? Color.ParseColor("#101010") : IsDarkMode ? Color.ParseColor("#2B2B2B") : Color.White;

        public static Color OutlineColor1 => IsDarkMode ? Color.ParseColor("#3D3D3D") : Color.ParseColor("#D0D0D0");

        /// <summary>
        /// Legacy Windows 10 panels have no outline.
        /// </summary>
        public static Color DynamicViewOutlineColor => Settings?.IsLegacyWindows10Mode == true ? Color.Transparent : OutlineColor1;

        /// <summary>
        /// 0xCC is 204 of 255, so a pressed button shows the theme colour at about 80 percent
        /// opacity.
        /// </summary>
        public static Color PressedButtonColor => WithAlpha(ThemeColor, 0xCC);

        public static Color UnpressedButtonColor => IsDarkMode ? Color.ParseColor("#3A3A3A") : Color.ParseColor("#E1E1E1");

        public static Color MyTextColor => IsDarkMode ? Color.White : Color.Black;

        public static Color MyTextContrastColor => IsDarkMode ? Color.Black : Color.White;

        public static Color MyDullTextColor => IsDarkMode ? Color.ParseColor("#A0A0A0") : Color.ParseColor("#5F5F5F");

        public static Color MyDullTextContrastColor => IsDarkMode ? Color.ParseColor("#5F5F5F") : Color.ParseColor("#A0A0A0");

        /// <summary>
        /// 0x33 is 51, so the divider is the text colour at about 20 percent opacity.
        /// </summary>
        public static Color DividerMask => WithAlpha(MyTextColor, 0x33);

        /// <summary>
        /// Called once at start; the colours are read from the settings on each use, so this only
        /// logs the scheme in use.
        /// </summary>
        public static void OnActivityCreateSetTheme(MainActivityBase mainActivity)
        {
            // Reads IsDarkMode at call time, so the log reflects the settings present at that
            // moment.
            Log.Info(TAG, $"OnActivityCreateSetTheme. Dark mode: {IsDarkMode}");
        }
    }
}
