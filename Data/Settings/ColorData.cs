/*
 * Holds the launcher's fixed palettes of hex color strings and its wallpaper resource lists as
 * static members shared by the whole app. It also maps a palette choice plus an index to a color
 * string.
 */
using System.Collections.Generic;

namespace Com.TalmeRex.Launcher.WinX.Data.Settings
{
    public class PersonalizeSettingsData
    {
        /// <summary>
        /// Nine theme colors. The list is static and settable, so replacing it changes what every
        /// caller of GetColor sees.
        /// </summary>
        public static List<string> ThemeColors { get; set; } = new List<string>() { "#1F1F1F", "#270001", "#002D4F", "#4C4A48", "#744DA9", "#363242", "#084234", "#2D0842", "#43003B" };
        public static List<string> TileColors { get; } = new List<string> { "#0056A3", "#1C87DB", "#BE0050", "#0097B9", "#677588", "#8764B8", "#1CBAA0" };
        public static List<string> DesktopColors { get; set; } = new List<string> { "#1C87DB", "#6DBCFF", "#DD3468", "#486860", "#7E735F", "#018574", "#CA5010", "#002D4F", "#9897D9", "#515C6B", "#314221" };
        public static List<string> BadgeColors { get; set; } = new List<string> { "#E81123", "#0078D7", "#107C10", "#FFB900", "#8764B8", "#FFFFFF" };

        /// <summary>
        /// WallPaperDrawables and WallPaperThumbnails each list three drawable resource ids.
        /// </summary>
        public static List<int> WallPaperDrawables { get; set; } = new List<int> { Resource.Drawable.bg_windows10,
                Resource.Drawable.bg_underwater_wall,
                Resource.Drawable.bg_random_wall };

        public static List<int> WallPaperThumbnails { get; set; } = new List<int> { Resource.Drawable.thumbnail_windows10wall, Resource.Drawable.thumbnail_underwater, Resource.Drawable.thumbnail_random_wall };

        /// <summary>
        /// Returns the color at colorPosition in the palette that colorEntity picks, and falls back
        /// to the first entry when the position is past the end. For example, Desktop with position
        /// 11 fails the test 11 &lt; 11 and returns "#1C87DB". Badge colors have no case here, so
        /// they and any other entity value give null.
        /// </summary>
        public static string GetColor(int colorPosition, Utility.ColorEntity colorEntity)
        {
            switch (colorEntity)
            {
                case Utility.ColorEntity.Desktop:
                    colorPosition = colorPosition < DesktopColors.Count
                        ? colorPosition 
                        : 0;
                    return DesktopColors[colorPosition];
                case Utility.ColorEntity.Theme:
                    colorPosition = colorPosition < ThemeColors.Count
                        ? colorPosition
                        : 0;
                    return  ThemeColors[colorPosition];
                case Utility.ColorEntity.Tiles:
                    colorPosition = colorPosition < TileColors.Count
                        ? colorPosition
                        : 0;
                    return TileColors[colorPosition];
                default:
                    return null;
            }
        }
    }

    public class ThemeColor

    {
        public int Id { get; set; }
        public string Color { get; set; }
    }

    public class WallpaperThumbnail
    {
        public int Id { get; set; }
        public int WallpaperResource { get; set; }
        public int WallpaperThumbnailResource { get; set; }
    }
}
