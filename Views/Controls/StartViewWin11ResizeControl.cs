/*
 * Handles the Windows 11 style start menu resize buttons by turning the base control's direction
 * button ids into changes to the Win11 height, width and tile width settings. Each click reads the
 * current setting, moves it by ResizeStep, clamps it to a device or desktop bound, and saves it
 * through the matching setter. Ids not aliased here go to the base OnButtonClicked. The reset
 * handler runs the base reset first, then writes the Win11 defaults, so these values replace any
 * the base set.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    /// <summary>
    /// Windows 11 style resize buttons; same ids as the Windows 10 control but they write the
    /// separate Win11 settings.
    /// </summary>
    public class StartViewWin11ResizeControl : StartViewResizeControlBase
    {
        /// <summary>
        /// The aliases map the base ids to size actions: up and down change height, left and right
        /// change width, and the tile left and right ids change tile width.
        /// </summary>
        private const int HeightPlusButtonId = UpButtonId;
        private const int HeightMinusButtonId = DownButtonId;
        private const int WidthMinusButtonId = LeftButtonId;
        private const int WidthPlusButtonId = RightButtonId;
        private const int TileWidthMinusButtonId = TileLeftButtonId;
        private const int TileWidthPlusButtonId = TileRightButtonId;

        public StartViewWin11ResizeControl(Context context) : base(context)
        {
        }

        public StartViewWin11ResizeControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public StartViewWin11ResizeControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected StartViewWin11ResizeControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Values come from MainActivity.LauncherSettings and DeviceConstants, not from the
        /// mainActivity parameter, which is only forwarded to the base in the default case.
        /// </summary>
        protected override void OnButtonClicked(MainActivity mainActivity, int buttonId)
        {
            var launcherSettings = MainActivity.LauncherSettings;
            // Example: with step 20, height 600, DesktopHeight 640 and ButtonSize 48, plus gives
            // min(620, 688) = 620.
            var resizeStep = MainActivity.DeviceConstants.ResizeStep;
            int maxHeightSize;
            int minHeightSize;

            switch (buttonId)
            {
                case HeightPlusButtonId:
                    // Cap is DesktopHeight + ButtonSize, the same as in the Windows 10 style.
                    maxHeightSize = MainActivity.WindowsManagerBase.DesktopHeight + MainActivity.DeviceConstants.ButtonSize;
                    launcherSettings.SetStartViewWin11Height(Math.Min(launcherSettings.StartViewWin11Height + resizeStep, maxHeightSize));
                    break;
                case HeightMinusButtonId:
                    // Floor of four button sizes, e.g. 4 × 48 = 192.
                    minHeightSize = MainActivity.DeviceConstants.ButtonSize * 4;
                    launcherSettings.SetStartViewWin11Height(Math.Max(launcherSettings.StartViewWin11Height - resizeStep, minHeightSize));
                    break;
                case WidthMinusButtonId:
                    // A clamp can make the last step shorter, e.g. width 300, step 20 and
                    // AppDefaultSize 290 give max(280, 290) = 290.
                    launcherSettings.SetStartViewWin11Width(Math.Max(launcherSettings.StartViewWin11Width - resizeStep, MainActivity.DeviceConstants.AppDefaultSize));
                    break;
                case WidthPlusButtonId:
                    // A width already above DesktopWidth is pulled down to DesktopWidth by this
                    // press instead of growing.
                    launcherSettings.SetStartViewWin11Width(Math.Min(launcherSettings.StartViewWin11Width + resizeStep, MainActivity.WindowsManagerBase.DesktopWidth));
                    break;
                case TileWidthMinusButtonId:
                    // The tile floor here is AppDefaultSize, whereas the Windows 10 control uses
                    // AppMinSize.
                    launcherSettings.SetTileWin11Width(Math.Max(launcherSettings.TileWin11Width - resizeStep, MainActivity.DeviceConstants.AppDefaultSize));
                    break;
                case TileWidthPlusButtonId:
                    // Tile width growth is unbounded.
                    launcherSettings.SetTileWin11Width(launcherSettings.TileWin11Width + resizeStep);
                    break;
                default:
                    // Any id without an alias above, including ids the base defines itself, is
                    // handled here.
                    base.OnButtonClicked(mainActivity, buttonId);
                    break;
            }
        }

        protected override void ResetToDefaultButton_Click(
           object sender,
           EventArgs e)
        {
            // Unlike the Windows 10 reset, this one also restores taskbar thickness to ButtonSize.
            base.ResetToDefaultButton_Click(sender, e);

            var launcherSettings = MainActivity.LauncherSettings;
            launcherSettings.SetStartViewWin11Height(MainActivity.DeviceConstants.StartViewWin11DefaultHeight);
            launcherSettings.SetStartViewWin11Width(MainActivity.DeviceConstants.StartViewWin11DefaultWidth);
            // The tile default is TileControlTileWidth, the same value the Windows 10 reset uses.
            launcherSettings.SetTileWin11Width(MainActivity.DeviceConstants.TileControlTileWidth);
            launcherSettings.SetTaskBarThickness(MainActivity.DeviceConstants.ButtonSize);
        }
    }
}
