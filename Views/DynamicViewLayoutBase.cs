/*
 * A base for launcher panels that style themselves from launcher settings once inflated and can
 * re-run populate work on a repeating timer. OnFinishInflate calls Initialize, which applies
 * margins, corner radius and theme color and then subscribes to settings-change events so that
 * styling is reapplied; Dispose removes the same subscriptions. PopulateViewAsync runs one-time
 * work and, when no chain is running, posts to a WeakHandler whose callback does the recurring
 * work and posts itself again. The timerStarted flag is shared by both paths so that only one
 * chain runs at a time. IsDisposed is set first in Dispose and ends the chain.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    public abstract class DynamicViewLayoutBase : LinearLayout
    {
        private static readonly string TAG = "TalmeRexWinX_" + nameof(DynamicViewLayoutBase);

        /// <summary>
        /// True while a chain of delayed posts is pending or running. PopulateViewAsync sets it,
        /// and RecurringCallbackAsync clears it when the chain stops, so a later populate call can
        /// start a new chain.
        /// </summary>
        protected bool timerStarted = false;
        /// <summary>
        /// Created in Initialize only when the interval is positive, so it stays null otherwise;
        /// PopulateViewAsync checks the same interval before posting to it.
        /// </summary>
        private WeakHandler handler;
        protected bool initialized = false;

        /// <summary>
        /// Zero or a negative value turns the recurring timer off entirely. A positive value is the
        /// delay between the end of one recurring run and the start of the next.
        /// </summary>
        protected abstract int RecurringIntervalInMilliSeconds { get; }

        /// <summary>
        /// Read on every access from the static MainActivityInstance rather than from this view's
        /// Context.
        /// </summary>
        protected MainActivityBase MainActivityBase
        {
            get
            {
                return MainActivityBase.MainActivityInstance;
            }
        }

        public bool IsDisposed { get; private set; }

        public DynamicViewLayoutBase(Context context) : base(context)
        {

        }

        public DynamicViewLayoutBase(Context context, IAttributeSet attrs) : base(context, attrs)
        {

        }

        public DynamicViewLayoutBase(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {

        }

        protected DynamicViewLayoutBase(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        /// <summary>
        /// Any exception from Initialize is logged and swallowed, so a failure part way through
        /// skips the later steps, such as the event subscriptions.
        /// </summary>
        protected override void OnFinishInflate()
        {
            try
            {
                Initialize();
            }
            catch (Exception exc)
            {
                Log.Error(TAG, string.Format("OnFinishInflate. Exception: {0}", exc));
            }
        }

        protected virtual void Initialize()
        {
            Log.Info(TAG, "Inside Initialize");
            initialized = true;

            if (RecurringIntervalInMilliSeconds > 0)
            {
                // The handler takes a plain Action, so the async callback runs fire-and-forget;
                // each PostDelayed call on this handler schedules it.
                Action action = async () =>
                {
                    await RecurringCallbackAsync();
                };
                this.handler = new WeakHandler(action);
            }

            if (!IsDisposed)
            {
                // Styling is applied once straight away and then again whenever any of the four
                // appearance events fire. A position change goes through its own handler because
                // it must also move the view.
                WinXSettingsChanged();
                this.MainActivityBase.LauncherSettings.TransparencyChanged += WinXSettingsChanged;
                this.MainActivityBase.LauncherSettings.ThemeColorChanged += WinXSettingsChanged;
                this.MainActivityBase.LauncherSettings.LauncherStyleChanged += WinXSettingsChanged;
                this.MainActivityBase.LauncherSettings.TaskbarThicknessChanged += WinXSettingsChanged;
                this.MainActivityBase.LauncherSettings.CurrentTaskbarPositionChanged += LauncherSettings_CurrentTaskbarPositionChanged;
            }
            // Places the view on the current taskbar side. Because that handler ends by calling
            // WinXSettingsChanged, styling is applied a second time after the move.
            LauncherSettings_CurrentTaskbarPositionChanged();
        }

        /// <summary>
        /// The default null parameters let the method be called directly as well as serve as an
        /// event handler.
        /// </summary>
        private void LauncherSettings_CurrentTaskbarPositionChanged(object sender = null, EventArgs e = null)
        {
            BaseUtilities.SetLayoutPositionBasedOnTaskbarPosition(
                MainActivityBase,
                this);
            WinXSettingsChanged();
        }

        /// <summary>
        /// Each run does the recurring work and then schedules the next run after the interval. The
        /// chain stops and clears timerStarted when the view is disposed, hidden, or the work
        /// returns false. If the view is disposed while the work is being awaited, nothing is
        /// rescheduled.
        /// </summary>
        private async Task RecurringCallbackAsync()
        {
            if (IsDisposed)
            {
                this.timerStarted = false;
                return;
            }
            var success = await this.RecurringPopulationWorkAsync();
            if (!IsDisposed)
            {
                if (this.Visibility == ViewStates.Visible && success)
                {
                    handler.PostDelayed(this.RecurringIntervalInMilliSeconds);
                }
                else
                {
                    this.timerStarted = false;
                }
            }
        }

        protected abstract Task OneTimePopulationWorkAsync();

        /// <summary>
        /// Returning false stops the repeating chain until PopulateViewAsync starts it again.
        /// </summary>
        protected abstract Task<bool> RecurringPopulationWorkAsync();

        /// <summary>
        /// With a bottom taskbar the bottom margin is set, and with a top taskbar the top margin;
        /// the margin on the other side is cleared.
        /// </summary>
        protected virtual void WinXSettingsChanged(object sender = null, EventArgs e = null)
        {
            // Example: outside legacy mode with SideMargin 8 and thickness 48, the sides get 8 and
            // the taskbar side gets 56, which clears the taskbar plus the same gap. In legacy mode
            // the sides get 0, the taskbar side gets 48 and the corner radius is 0.
            var isLegacyWindows10Mode = this.MainActivityBase.LauncherSettings.IsLegacyWindows10Mode;

            // The cast requires this view to sit in a RelativeLayout; any other parent's layout
            // params make it throw.
            var lp = (RelativeLayout.LayoutParams)this.LayoutParameters;

            var horizontalMargin = isLegacyWindows10Mode ? 0 : this.MainActivityBase.DeviceConstants.SideMargin;
            var thickness = this.MainActivityBase.LauncherSettings.TaskbarThickness;
            var verticalMargin = isLegacyWindows10Mode ? thickness : thickness + horizontalMargin;

            lp.MarginEnd = horizontalMargin;
            // The relative margins (start, end) and the absolute margins (left, right) are both
            // set, so the same gap applies in either layout direction.
            lp.RightMargin = horizontalMargin;
            lp.MarginStart = horizontalMargin;
            lp.LeftMargin = horizontalMargin;

            if (this.MainActivityBase.LauncherSettings.CurrentTaskbarPosition == TaskbarPosition.Bottom)
            {
                lp.BottomMargin = verticalMargin;
                lp.TopMargin = 0;
            }
            else
            {
                lp.TopMargin = verticalMargin;
                lp.BottomMargin = 0;
            }

            // Assigning LayoutParameters again makes the view request a new layout, which applies
            // the changed margins.
            this.LayoutParameters = lp;

            var radius = isLegacyWindows10Mode ? 0 : this.MainActivityBase.DeviceConstants.WideRadius;

            var backgroundColor = GetThemeColorWithTransparency();
            BaseUtilities.SetRoundedViewColorAndRadius(this, backgroundColor, radius, ThemeUtilities.DynamicViewOutlineColor);
        }

        /// <summary>
        /// A virtual hook so that subclasses can use a different background color.
        /// </summary>
        protected virtual Android.Graphics.Color GetThemeColorWithTransparency()
        {
            return ThemeUtilities.ThemeColorWithTransparency;
        }

        /// <summary>
        /// Work runs only while visible. The timer is started at most once, guarded by
        /// timerStarted. Any exception is logged.
        /// </summary>
        public async Task PopulateViewAsync()
        {
            try
            {
                // OnPopulateView runs before the visibility check, so it also runs for hidden
                // views.
                this.OnPopulateView();

                if (this.Visibility != ViewStates.Visible)
                {
                    return;
                }

                await this.OneTimePopulationWorkAsync();

                if (!this.timerStarted && this.RecurringIntervalInMilliSeconds > 0 && !IsDisposed)
                {
                    // A delay of 0 runs the first recurring pass right away; every later pass
                    // waits the full interval.
                    this.handler.PostDelayed(0);
                    this.timerStarted = true;
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"PopulateViewAsync. Exception: {exception}");
            }
        }

        protected virtual void OnPopulateView()
        {

        }

        /// <summary>
        /// With a bottom taskbar, showing slides the panel up and hiding slides it down. With a top
        /// taskbar the directions are reversed, so the panel always moves toward or away from the
        /// taskbar edge.
        /// </summary>
        public virtual void ChangeVisibilityWithAnimation(ViewStates visibilityState)
        {
            if (this.MainActivityBase.LauncherSettings.CurrentTaskbarPosition == TaskbarPosition.Bottom)
            {
                DynamicViewLayoutBase.ChangeVisibilityWithAnimation(
                    this,
                    visibilityState,
                    visibilityState == ViewStates.Visible ? this.MainActivityBase.SlideUpBottomAnimation : this.MainActivityBase.SlideDownBottomAnimation);
            }
            else
            {
                DynamicViewLayoutBase.ChangeVisibilityWithAnimation(
                    this,
                    visibilityState,
                    visibilityState == ViewStates.Visible ? this.MainActivityBase.SlideDownTopAnimation : this.MainActivityBase.SlideUpTopAnimation);
            }
        }

        /// <summary>
        /// Acts only when the state actually changes. Invisible is treated as Gone, showing also
        /// brings the view in front of its siblings, and any exception is swallowed.
        /// </summary>
        protected static void ChangeVisibilityWithAnimation(View view, ViewStates visibilityState, Animation animation)
        {
            try
            {
                switch (visibilityState)
                {
                    case ViewStates.Visible:
                        if (view.Visibility != ViewStates.Visible)
                        {
                            view.Visibility = ViewStates.Visible;
                            view.BringToFront();
                            view.StartAnimation(animation);
                        }
                        break;

                    case ViewStates.Invisible:
                    case ViewStates.Gone:
                        if (view.Visibility != ViewStates.Gone)
                        {
                            view.Visibility = ViewStates.Gone;
                            view.StartAnimation(animation);
                        }
                        break;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// IsDisposed is set before anything is released, so a callback that is already queued sees
        /// it. The subscriptions are removed only while the activity and its settings still exist.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            IsDisposed = true;
            if (disposing)
            {
                handler?.Dispose();
                handler = null;
                if (this.MainActivityBase != null && this.MainActivityBase.LauncherSettings != null)
                {
                    this.MainActivityBase.LauncherSettings.TransparencyChanged -= WinXSettingsChanged;
                    this.MainActivityBase.LauncherSettings.ThemeColorChanged -= WinXSettingsChanged;
                    this.MainActivityBase.LauncherSettings.LauncherStyleChanged -= WinXSettingsChanged;
                    this.MainActivityBase.LauncherSettings.TaskbarThicknessChanged -= WinXSettingsChanged;
                    this.MainActivityBase.LauncherSettings.CurrentTaskbarPositionChanged -= LauncherSettings_CurrentTaskbarPositionChanged;
                }
            }
            base.Dispose(disposing);
        }

    }
}
