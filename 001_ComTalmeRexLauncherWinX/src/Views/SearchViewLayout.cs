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
    /// change the panel's width and height.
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

        private int Step => MainActivityBase.DeviceConstants.ControlMargin > 0 ? MainActivityBase.DeviceConstants.ControlMargin : 10;

        private void ChangeSize(int widthChange, int heightChange)
        {
            var layoutParams = LayoutParameters;
            if (layoutParams == null)
            {
                return;
            }

            layoutParams.Width = Math.Max(Step, (layoutParams.Width > 0 ? layoutParams.Width : Width) + widthChange);
            layoutParams.Height = Math.Max(Step, (layoutParams.Height > 0 ? layoutParams.Height : Height) + heightChange);
            LayoutParameters = layoutParams;
        }

        public void OnDialogLaunch() { }

        public void OnPressDownArrow() => ChangeSize(0, -Step);

        public void OnPressUpArrow() => ChangeSize(0, Step);

        public void OnPressLeftArrow() => ChangeSize(-Step, 0);

        public void OnPressRightArrow() => ChangeSize(Step, 0);

        public void OnResetSize()
        {
            var layoutParams = LayoutParameters;
            if (layoutParams != null)
            {
                layoutParams.Width = ViewGroup.LayoutParams.WrapContent;
                layoutParams.Height = ViewGroup.LayoutParams.WrapContent;
                LayoutParameters = layoutParams;
            }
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
