using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Data.Settings;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// Base of the Personalize pages: the page draws its layout (DrawViews), then binds its
    /// controls to the settings (InitializeView); the window calls OnViewClosed when the page goes.
    /// </summary>
    public abstract class PersonalizeSettingsBase : LinearLayout
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(PersonalizeSettingsBase).Name;

        public PersonalizeSettingsBase(Context context) : base(context) { Initialize(context); }
        public PersonalizeSettingsBase(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(context); }
        public PersonalizeSettingsBase(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Initialize(context); }
        protected PersonalizeSettingsBase(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected MainActivity MainActivity => MainActivity.MainActivityInstance;

        protected LauncherSettings LauncherSettings => MainActivity.LauncherSettings;

        private void Initialize(Context context)
        {
            try
            {
                DrawViews(context);
                InitializeView();
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"Initialize. Exception: {exception}");
            }
        }

        protected virtual void DrawViews(Context context)
        {
        }

        protected abstract void InitializeView();

        public virtual void OnViewClosed()
        {
            Dispose();
        }

        /// <summary>
        /// Set once the page is disposed, so work that outlives it can stop.
        /// </summary>
        protected bool isDisposed;

        protected override void Dispose(bool disposing)
        {
            isDisposed = true;
            base.Dispose(disposing);
        }
    }
}
