/*
 * Handles the Start view's resize buttons by mapping the base's direction ids to height, width and
 * tile-width changes in the launcher settings. Each press moves one value by ResizeStep and clamps
 * it to a device-derived bound, and reset writes the device defaults after the base reset. Ids
 * this class does not map fall through to the base.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using System;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class StartViewWin10ResizeControl : StartViewResizeControlBase
    {
        /// <summary>
        /// Aliases of the base ids: up grows height, down shrinks it, left narrows the width and
        /// right widens it, for both the view and the tiles.
        /// </summary>
        private const int HeightPlusButtonId = UpButtonId;
        private const int HeightMinusButtonId = DownButtonId;
        private const int WidthMinusButtonId = LeftButtonId;
        private const int WidthPlusButtonId = RightButtonId;
        private const int TileWidthMinusButtonId = TileLeftButtonId;
        private const int TileWidthPlusButtonId = TileRightButtonId;

        public StartViewWin10ResizeControl(Context context) : base(context)
        {
        }

        public StartViewWin10ResizeControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public StartViewWin10ResizeControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected StartViewWin10ResizeControl(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void ResetToDefaultButton_Click(
            object sender,
            EventArgs e)
        {
            // The base reset runs first, then these three settings are overwritten with device
            // defaults.
            base.ResetToDefaultButton_Click(sender, e);

            var launcherSettings = MainActivity.LauncherSettings;
            launcherSettings.SetStartViewHeight(MainActivity.DeviceConstants.StartViewDefaultHeight);
            launcherSettings.SetStartViewWidth(MainActivity.DeviceConstants.StartViewDefaultWidth);
            launcherSettings.SetTileWidth(MainActivity.DeviceConstants.TileControlTileWidth);
        }

        protected override void OnButtonClicked(MainActivity mainActivity, int buttonId)
        {
            var launcherSettings = MainActivity.LauncherSettings;
            var resizeStep = MainActivity.DeviceConstants.ResizeStep;
            int minHeightSize;

            switch (buttonId)
            {
                case WidthMinusButtonId:
                    // Clamped from below. For example, width 380, step 40 and floor 360 give
                    // Max(340, 360) = 360.
                    launcherSettings.SetStartViewWidth(Math.Max(launcherSettings.StartViewWidth - resizeStep, MainActivity.DeviceConstants.AppDefaultSize));
                    break;
                case WidthPlusButtonId:
                    launcherSettings.SetStartViewWidth(Math.Min(launcherSettings.StartViewWidth + resizeStep, MainActivity.WindowsManagerBase.DesktopWidth));
                    break;
                case HeightPlusButtonId:
                    // The height may reach the desktop height plus one button size.
                    int maxStartViewHeight = MainActivity.WindowsManagerBase.DesktopHeight + MainActivity.DeviceConstants.ButtonSize;
                    launcherSettings.SetStartViewHeight(Math.Min(launcherSettings.StartViewHeight + resizeStep, maxStartViewHeight));
                    break;
                case HeightMinusButtonId:
                    // The height floor is four button sizes.
                    minHeightSize = MainActivity.DeviceConstants.ButtonSize * 4;
                    launcherSettings.SetStartViewHeight(Math.Max(launcherSettings.StartViewHeight - resizeStep, minHeightSize));
                    break;
                case TileWidthMinusButtonId:
                    launcherSettings.SetTileWidth(Math.Max(launcherSettings.TileWidth - resizeStep, MainActivity.DeviceConstants.AppMinSize));
                    break;
                case TileWidthPlusButtonId:
                    // Tile width has no upper clamp here, only the floor on shrinking.
                    launcherSettings.SetTileWidth(launcherSettings.TileWidth + resizeStep);
                    break;
                default:
                    base.OnButtonClicked(mainActivity, buttonId);
                    break;
            }
        }
    }
}
