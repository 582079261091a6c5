using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views.Controls;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// The search panel of the taskbar. Its resize button opens the resize dialog, whose arrows
    /// change the panel's width and height; the size is kept in the launcher settings.
    /// </summary>
    public class SearchViewLayout : DynamicViewLayoutBase, IResizableControl
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(SearchViewLayout).Name;

        private ResizeControl resizeControl;
        private TransparentDialogFragment dialogFrag;

        public SearchViewLayout(Context context) : base(context) { }
        public SearchViewLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SearchViewLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected SearchViewLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected override int RecurringIntervalInMilliSeconds => 0;

        /// <summary>
        /// The panel takes the size stored in the launcher settings.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            try
            {
                ApplySize();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"Initialize. Exception: {exception}");
            }
        }

        protected override Task OneTimePopulationWorkAsync() => Task.CompletedTask;

        protected override Task<bool> RecurringPopulationWorkAsync() => Task.FromResult(false);

        public async void OnResizeButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (sender is View view)
                {
                    await BaseUtilities.ShowPressEffectAsync(view);
                }

                resizeControl?.Dispose();
                resizeControl = new ResizeControl(MainActivityBase);
                dialogFrag = new TransparentDialogFragment(resizeControl);
                resizeControl.Initialize(this);
                dialogFrag.Show(MainActivityBase.SupportFragmentManager, "SearchViewResize_fragment");
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OnResizeButtonClicked. Exception: {exception}");
            }
        }

        #region IResizableControl

        public bool SupportSmoothResize => true;

        public bool IsWidthChangeable => true;

        public bool SupportsResettingSize => true;

        /// <summary>
        /// Sets the panel's size, keeps it at least the smallest search view size and stores it in
        /// the launcher settings.
        /// </summary>
        private void ChangeSize(int width, int height)
        {
            try
            {
                var settings = MainActivityBase.LauncherSettings;
                int minSize = MainActivityBase.DeviceConstants.MinSearchViewSize;
                settings.SearchViewWidth = Math.Max(minSize, width);
                settings.SearchViewHeight = Math.Max(minSize, height);
                MainActivityBase.LocalStorageService.SaveSettings(settings);
                ApplySize();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"ChangeSize. Exception: {exception}");
            }
        }

        private void ApplySize()
        {
            var layoutParams = LayoutParameters;
            if (layoutParams == null)
            {
                return;
            }

            layoutParams.Width = MainActivityBase.LauncherSettings.SearchViewWidth;
            layoutParams.Height = MainActivityBase.LauncherSettings.SearchViewHeight;
            LayoutParameters = layoutParams;
        }

        private int Step => MainActivityBase.DeviceConstants.ResizeStep;

        private int StoredWidth => MainActivityBase.LauncherSettings.SearchViewWidth;

        private int StoredHeight => MainActivityBase.LauncherSettings.SearchViewHeight;

        public void OnDialogLaunch() { }

        /// <summary>
        /// As in the widgets picker: up grows the height, down shrinks it, left grows the width
        /// and right shrinks it.
        /// </summary>
        public void OnPressUpArrow() => ChangeSize(StoredWidth, StoredHeight + Step);

        public void OnPressDownArrow() => ChangeSize(StoredWidth, StoredHeight - Step);

        public void OnPressLeftArrow() => ChangeSize(StoredWidth + Step, StoredHeight);

        public void OnPressRightArrow() => ChangeSize(StoredWidth - Step, StoredHeight);

        public void OnResetSize()
        {
            ChangeSize(MainActivityBase.DeviceConstants.DefaultSearchViewWidth, MainActivityBase.DeviceConstants.DefaultSearchViewHeight);
        }

        public void OnDialogDismiss()
        {
            dialogFrag?.Dismiss();
            dialogFrag = null;
            resizeControl?.Dispose();
            resizeControl = null;
        }

        #endregion IResizableControl

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                resizeControl?.Dispose();
                resizeControl = null;
                dialogFrag = null;
            }

            base.Dispose(disposing);
        }
    }
}
