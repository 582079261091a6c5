/*
 * Header row for one group of the expandable app list. Initialize fills an already inflated layout
 * with the group label and id. It turns the label and a dismiss button into press-animated
 * buttons, and these raise events for the list to handle. Only the updated-apps group shows the
 * dismiss button. Dispose detaches the handlers and clears subscribers.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Services;
using Com.TalmeRex.Launcher.WinX.Utility;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class AppListHeader : LinearLayout
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(AppListHeader).Name;

        public AppListHeader(Context context) : base(context)
        {
        }

        public AppListHeader(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AppListHeader(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected AppListHeader(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }


        public int GroupId { get; private set; }
        private IconizedButton dismissbutton;

        private TextView labelTextView;

        /// <summary>
        /// Expects the header layout already inflated into this view and a MainActivity as Context,
        /// since the cast throws otherwise. Handlers are added on each call.
        /// </summary>
        public void Initialize(string label, int groupId)
        {
            var mainActivity = (MainActivity) Context;

            labelTextView = FindViewById<TextView>(Resource.Id.textViewId);
            labelTextView.Text = label;
            labelTextView.ConfigureAsyncButtonHandlers(OnLabelClickAsync);

            this.GroupId = groupId;

            dismissbutton = FindViewById<IconizedButton>(Resource.Id.imgButtonClear);

            // Only the updated-apps group shows the dismiss button and gets its handler; other
            // groups hide it.
            if (GroupId == Adapters.AppExpandableListAdapter.UpdatedAppsGroupId)
            {
                dismissbutton.Visibility = ViewStates.Visible;

                dismissbutton.ConfigureAsyncButtonHandlers(OnClearButtonClick);
            }
            else
                dismissbutton.Visibility = ViewStates.Gone;
        }

        public event EventHandler OnClearButtonPressed; 
        public event EventHandler OnLabelButtonClicked;

        /// <summary>
        /// Each handler awaits the press effect before raising its event, so listeners run after
        /// the animation, and the header rather than the pressed view is the sender.
        /// </summary>
        private async void OnLabelClickAsync(object sender, EventArgs e)
        {
            await ((View)sender).ShowPressEffectAsync();
            OnLabelButtonClicked?.Invoke(this, new EventArgs());
        }

        private async void OnClearButtonClick(object sender, EventArgs e)
        {
            await ((View)sender).ShowPressEffectAsync();
            OnClearButtonPressed?.Invoke(this, new EventArgs());
        }

        public bool ShowClearButton
        {
            set
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Log.Debug(TAG, "Disposing");

                labelTextView.RemoveButtonHandlers(OnLabelClickAsync);
                dismissbutton.RemoveButtonHandlers(OnClearButtonClick);

                dismissbutton?.Dispose();

                // Setting the events to null drops every subscriber at once.
                OnClearButtonPressed = null;
                OnLabelButtonClicked = null;

                Log.Debug(TAG, "Disposed");
            }

            base.Dispose(disposing);
        }
    }
}
