/*
 * Computes this screen's layout values once, in the constructor, from the activity's resources.
 * These are the size class and its name, the layout direction, and pixel sizes converted from dp
 * through a local rounding helper. Panel and start-menu defaults also depend on the screen's pixel
 * width and height, each capped by a dp limit or taken as a share of the screen. Every property is
 * get-only, so the values stay as computed for the life of the instance. An exception during
 * construction is logged, and any property not yet assigned stays at 0, or at its initializer for
 * those that have one.
 */
using Android.Graphics;
using Android.Util;
using System;

namespace Com.TalmeRex.Launcher.WinX.Utility
{
    /// <summary>
    /// Sizes, margins and limits of this screen, read once when the activity is created. Sizes
    /// are pixels made from density-independent values through the screen's DisplayMetrics,
    /// except the text sizes, which are sp, and the counts and percentages.
    /// </summary>
    public class DeviceConstants
    {
        /// <summary>
        /// Log tag used by the constructor's error log.
        /// </summary>
        private static readonly string TAG = "TalmeRexWinX_" + typeof(DeviceConstants).Name;

        /// <summary>
        /// The screen-size class from the resources: its number keys the per-screen caches and
        /// settings, its name shows on the About page.
        /// </summary>
        public DeviceSize DeviceSize { get; }

        public bool IsRtl { get; }

        public Color HyperLinkColor { get; } = Color.ParseColor("#0078D7");

        // Text sizes, in sp.
        public float SmallTextSize { get; } = 10f;
        public float TextSize { get; } = 14f;
        public float LargeTextSize { get; } = 20f;

        // Margins and radii.
        public int TinyMargin { get; }
        public int ControlMargin { get; }
        public int SideMargin { get; }
        public int MediumMargin { get; }
        public int WideMargin { get; }
        public int ExtraWideMargin { get; }
        public int NarrowRadius { get; }
        public int WideRadius { get; }
        public int DefaultDesktopPadding { get; }

        // Taskbar.
        public int ButtonSize { get; }
        public int TaskBarMinSize { get; }
        public int TaskBarMaxSize { get; }
        public int PinnedAppSize { get; }

        // App icons (pixels) and their labels (sp). One step serves both.
        public int AppSize { get; }
        public int AppDefaultSize { get; }
        public int AppMinSize { get; }
        public int AppMaxSize { get; }
        public int AppSizeIncrement { get; } = 2;
        public int AppLabelDefaultSize { get; } = 12;
        public int AppLabelMinSize { get; } = 8;
        public int AppLabelMaxSize { get; } = 20;

        // Start panel.
        public int PinnedAppsColumnsCountMin { get; } = 2;
        public int PinnedAppsColumnsCountMax { get; } = 8;
        public int PinnedAppsColumnsCountDefault { get; } = 4;
        public int TileControlTileWidth { get; }
        public int TileControlTileHeight { get; }
        public int StartViewDefaultWidth { get; }
        public int StartViewDefaultHeight { get; }
        public int StartViewWin11DefaultWidth { get; }
        public int StartViewWin11DefaultHeight { get; }
        public int StartViewAppListWidth { get; }

        // Panels.
        public int DefaultCalendarWidth { get; }
        public int DefaultCalendarHeight { get; }
        public int DefaultCalendarAgendaViewSize { get; }
        public int DefaultSearchViewWidth { get; }
        public int DefaultSearchViewHeight { get; }
        public int MinSearchViewSize { get; }
        public int DefaultWidgetViewWidth { get; }
        public int DefaultWidgetViewHeight { get; }
        public int DefaultContactsViewWidth { get; }
        public int DefaultContactsViewHeight { get; }
        public int DefaultNotificationHeight { get; }
        public int ResizeStep { get; }
        /// <summary>
        /// At this limit ThemeUtilities.WithTransparency gives an alpha of 255 * 10 / 100 = 25, so
        /// a colour is never made fully clear by it.
        /// </summary>
        public int MaxTransparencyPercentage { get; } = 90;

        // Touch.
        public int DistanceThresholdForAppMotion { get; }
        public int MinDistanceToTriggerMove { get; }

        public int ThumbnailPalatteSize { get; }

        public DeviceConstants(MainActivityBase mainActivity)
        {
            try
            {
                var resources = mainActivity.Resources;
                int deviceSize = resources.GetInteger(Resource.Integer.deviceSize);
                // The integer indexes the names array, so the array needs an entry at that
                // position; otherwise the lookup throws, and through the catch every property
                // assigned after this line stays 0.
                DeviceSize = new DeviceSize(deviceSize, resources.GetStringArray(Resource.Array.deviceSize_names)[deviceSize]);
                IsRtl = resources.Configuration.LayoutDirection == Android.Views.LayoutDirection.Rtl;

                DisplayMetrics displayMetrics = resources.DisplayMetrics;
                // A zero or negative density falls back to 1, so Dp then returns the dp figure
                // unchanged as pixels instead of 0 or a negative size.
                float density = displayMetrics.Density > 0 ? displayMetrics.Density : 1f;
                // Math.Round rounds halves to the even neighbour: at density 2.25, Dp(2) is 4.5
                // and becomes 4, and Dp(10) is 22.5 and becomes 22.
                int Dp(float dp) => (int)Math.Round(dp * density);
                int screenWidth = displayMetrics.WidthPixels;
                int screenHeight = displayMetrics.HeightPixels;

                TinyMargin = Dp(2);
                ControlMargin = Dp(4);
                SideMargin = Dp(8);
                MediumMargin = Dp(8);
                WideMargin = Dp(12);
                ExtraWideMargin = Dp(24);
                NarrowRadius = Dp(4);
                WideRadius = Dp(8);
                DefaultDesktopPadding = Dp(8);

                ButtonSize = Dp(48);
                TaskBarMinSize = Dp(36);
                TaskBarMaxSize = Dp(72);
                PinnedAppSize = Dp(32);

                AppDefaultSize = Dp(48);
                // The current icon size starts equal to the default, and with no setter it stays
                // there for this instance.
                AppSize = AppDefaultSize;
                AppMinSize = Dp(32);
                AppMaxSize = Dp(80);

                TileControlTileWidth = Dp(72);
                TileControlTileHeight = Dp(72);
                // The start panels take the screen's width (up to 480 dp) and three fifths of its
                // height; the app list takes half the width (up to 260 dp).
                StartViewDefaultWidth = Math.Min(screenWidth, Dp(480));
                // Multiplies before dividing, so integer division truncates only the final
                // quotient: a 2340-pixel height gives 7020 / 5 = 1404.
                StartViewDefaultHeight = screenHeight * 3 / 5;
                StartViewWin11DefaultWidth = Math.Min(screenWidth, Dp(480));
                StartViewWin11DefaultHeight = screenHeight * 3 / 5;
                // At density 2.75 on a 1080-pixel-wide screen, Dp(260) is 715, so the app list
                // takes 540, half the width.
                StartViewAppListWidth = Math.Min(screenWidth / 2, Dp(260));

                // One width and height serve the calendar, search, widget and contacts panels. At
                // density 2.75 and width 1080, Dp(360) is 990, which is below the screen width, so
                // each panel is 990 pixels wide.
                int panelWidth = Math.Min(screenWidth, Dp(360));
                int panelHeight = screenHeight * 3 / 5;
                DefaultCalendarWidth = panelWidth;
                DefaultCalendarHeight = panelHeight;
                DefaultCalendarAgendaViewSize = Dp(200);
                DefaultSearchViewWidth = panelWidth;
                DefaultSearchViewHeight = panelHeight;
                MinSearchViewSize = Dp(200);
                DefaultWidgetViewWidth = panelWidth;
                DefaultWidgetViewHeight = panelHeight;
                DefaultContactsViewWidth = panelWidth;
                DefaultContactsViewHeight = panelHeight;
                // Notifications share the panels' three-fifths height.
                DefaultNotificationHeight = panelHeight;
                ResizeStep = Dp(8);

                // Both touch thresholds equal the same 10 dp distance in pixels.
                DistanceThresholdForAppMotion = Dp(10);
                MinDistanceToTriggerMove = Dp(10);
                ThumbnailPalatteSize = Dp(40);
            }
            catch (Exception exception)
            {
                // Only logged; the constructor still completes, with the unassigned sizes at 0.
                Log.Error(TAG, $"DeviceConstants. Exception: {exception}");
            }
        }
    }
}
