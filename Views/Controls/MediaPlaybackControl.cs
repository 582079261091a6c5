/*
 * Shows a seek bar, two time labels and rewind, forward and play/stop buttons, and drives an
 * IMediaPlaybackControlData source with them. The layout is inflated at construction, but the
 * views are looked up and the handlers wired only in Initialize, so Initialize must run before
 * SetDataAndPlayAsync or the Playing setter, both of which touch the buttons. Setting Playing to
 * true asks a WeakHandler built around RecurringCallback to post after a 500 delay.
 * RecurringCallback refreshes the labels and seek bar and assigns Playing again, so it reposts
 * while media is still playing. The loop ends when playback stops, the control is Gone, the data
 * is missing or a refresh fails.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Data.MediaPlayback;
using Com.TalmeRex.Launcher.WinX.Utility;
using AndroidX.AppCompat.Widget;
using Java.Lang;
using Android.Runtime;
using static Android.Widget.SeekBar;

namespace Com.TalmeRex.Launcher.WinX.Views.Controls
{
    public class MediaPlaybackControl : LinearLayout, IOnSeekBarChangeListener
    {
        /// <summary>
        /// Set by casting the constructor's context, and cleared in Dispose.
        /// </summary>
        protected MainActivity mainActivity;
        private AppCompatSeekBar seekbar;
        private TextView currentPlayTime;
        private TextView totalPlayTime;
        /// <summary>
        /// Holds the last value given to Playing; only the getter reads it.
        /// </summary>
        private bool playingField;
        private IconizedButton playStopButton;
        private WeakHandler handler;
        private IconizedButton rewindButton;
        /// <summary>
        /// Stays null until SetDataAndPlayAsync runs, which is why every handler checks it or
        /// catches.
        /// </summary>
        private IMediaPlaybackControlData playbackControlData;
        private IconizedButton forwardButton;

        public bool Playing
        {
            get
            {
                return playingField;
            }

            set
            {
                playingField = value;
                // The icon shows the action a press would take: the pause icon while playing, the
                // play icon otherwise.
                int buttonTextResId = playingField ? Resource.String.Icon_SegoeMDL2_Pause : Resource.String.Icon_SegoeMDL2_Play;
                playStopButton.ButtonIcon = mainActivity.GetString(buttonTextResId);
                if (playingField)
                {
                    // Each true assignment schedules one more refresh. The null check covers a
                    // handler that Initialize has not made yet or that Dispose has cleared.
                    handler?.PostDelayed(500);
                }
            }
        }

        public MediaPlaybackControl(Context context) : base(context)
        {
            DrawViews(context);
        }

        public MediaPlaybackControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DrawViews(context);
        }

        public MediaPlaybackControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            DrawViews(context);
        }

        /// <summary>
        /// The JNI constructor does not inflate the layout or set mainActivity.
        /// </summary>
        protected MediaPlaybackControl(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private void DrawViews(Context context)
        {
            // Throws InvalidCastException if the control is created with any context that is not a
            // MainActivity.
            mainActivity = (MainActivity)context;
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            // Passing this as the root attaches the inflated children directly to this control.
            inflater.Inflate(Resource.Layout.media_playback_control, this);
            this.Orientation = Orientation.Vertical;
        }

        public override ViewStates Visibility
        {
            get
            {
                return base.Visibility;
            }

            set
            {
                base.Visibility = value;
                if (value == ViewStates.Visible)
                {
                    // Becoming visible triggers one refresh at once, and that refresh restarts the
                    // timed loop if media is playing.
                    RecurringCallback();
                }
            }
        }

        public void Initialize()
        {
            seekbar = FindViewById<AppCompatSeekBar>(Resource.Id.mediaPlaybackControlSeekbar);
            // A maximum of 100 makes seek bar progress a whole-number percentage of the duration.
            seekbar.Max = 100;
            seekbar.SetOnSeekBarChangeListener(this);
            currentPlayTime = FindViewById<TextView>(Resource.Id.mediaPlaybackControlCurrentTime);
            totalPlayTime = FindViewById<TextView>(Resource.Id.mediaPlaybackControlTotalTime);
            handler = new WeakHandler(() => RecurringCallback());
            
            rewindButton = FindViewById<IconizedButton>(Resource.Id.mediaPlaybackControlRewindButton);
            BaseUtilities.ConfigureAsyncButtonHandlers(rewindButton, OnRewindButtonClick);
            forwardButton = FindViewById<IconizedButton>(Resource.Id.mediaPlaybackControlForwardButton);
            BaseUtilities.ConfigureAsyncButtonHandlers(forwardButton, OnForwardButtonClick);
            playStopButton = FindViewById<IconizedButton>(Resource.Id.mediaPlaybackControlPlayStopButton);
            BaseUtilities.ConfigureAsyncButtonHandlers(playStopButton, OnPlayStopButtonClick);
        }

        internal async System.Threading.Tasks.Task SetDataAndPlayAsync(IMediaPlaybackControlData playbackControlData)
        {
            try
            {
                this.playbackControlData = playbackControlData;
                var controlsLayout = FindViewById<LinearLayout>(Resource.Id.mediaPlaybackControlTimestampAndButtonsContainer);
                // Invisible keeps the timestamp row's space in the layout, while the rewind and
                // forward buttons collapse fully with Gone.
                controlsLayout.Visibility = playbackControlData.ShowTimeFlowControls() ? ViewStates.Visible : ViewStates.Invisible;
                rewindButton.Visibility = playbackControlData.ShowForwardRewindControls() ? ViewStates.Visible : ViewStates.Gone;
                // The forward button always copies the rewind button's visibility.
                forwardButton.Visibility = rewindButton.Visibility;

                // If preparing throws, the catch swallows it and Playing is never set, so no
                // refresh loop starts.
                await this.playbackControlData.PrepareAndStartMediaAsync(false);
                this.Playing = true;
            }
            catch
            {
                // ignored
            }
        }

        private async void OnForwardButtonClick(object sender, System.EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync((View)sender);

            try
            {
                // The refresh runs right away so the labels and seek bar jump with the position
                // rather than waiting for the next tick.
                playbackControlData?.ChangeMediaCurrentPosition(true);
                TryToUpdateTimestampsAndSeekbarPosition();
            }
            catch
            {
                // ignored
            }
        }

        private async void OnRewindButtonClick(object sender, System.EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync((View)sender);

            try
            {
                playbackControlData?.ChangeMediaCurrentPosition(false);
                TryToUpdateTimestampsAndSeekbarPosition();
            }
            catch
            {
                // ignored
            }
        }

        private async void OnPlayStopButtonClick(object sender, System.EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync((View)sender);

            try
            {
                if (playbackControlData != null)
                {
                    // The choice follows the data source's own IsPlaying, not playingField, so a
                    // stale icon does not invert the action.
                    if (!playbackControlData.IsPlaying())
                    {
                        this.Start();
                    }
                    else
                    {
                        this.Pause();
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        private void RecurringCallback()
        {
            try
            {
                // A false result means there is no data, the control is Gone, the duration is
                // negative or a read failed; returning here leaves Playing untouched, so nothing
                // is reposted and the loop stops.
                if (!TryToUpdateTimestampsAndSeekbarPosition())
                {
                    return;
                }

                // Reassigning Playing updates the icon, and it reposts the callback only when the
                // source still reports playing.
                this.Playing = playbackControlData.IsPlaying();
            }
            catch
            {
                // ignored
            }
        }

        private bool TryToUpdateTimestampsAndSeekbarPosition()
        {
            try
            {
                // Only Gone stops updates; an Invisible control keeps refreshing.
                if ((Visibility == ViewStates.Gone) || (playbackControlData == null))
                {
                    return false;
                }

                int totalMs = playbackControlData.GetMediaDuration();
                // The total-time label is written before the duration check, so it updates even
                // when the duration is negative.
                totalPlayTime.Text = playbackControlData.GetMediaDurationDisplayable();

                if (totalMs < 0)
                {
                    return false;
                }
                if (totalMs == 0)
                {
                    // A zero duration becomes 1000 so the division below cannot divide by zero.
                    // For example, a position of 250 then shows 25 percent.
                    totalMs = 1000;
                }

                int currentMs = playbackControlData.GetCurrentMediaPosition();
                currentPlayTime.Text = playbackControlData.GetCurrentMediaPositionDisplayable();
                // Integer math truncates toward zero: a position of 30000 in a duration of 120000
                // gives 3000000 / 120000 = 25.
                int currentPercent = currentMs * 100 / totalMs;
                // Setting Progress raises OnProgressChanged. There the thumb equals the computed
                // percent, so it stays inside the five-point band and no seek occurs.
                seekbar.Progress = currentPercent;

                return true;
            }
            catch
            {
                return false;
            }
        }

        internal void Pause()
        {
            try
            {
                if (playbackControlData != null)
                {
                    playbackControlData.PauseMedia();
                    this.Playing = false;
                }
            }
            catch
            {
                // ignored
            }
        }

        internal void Start()
        {
            try
            {
                if (playbackControlData != null)
                {
                    playbackControlData.StartMedia();
                    this.Playing = true;
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The views are let go only when disposing, not from the finalizer; a control that
        /// Initialize never ran for has no seek bar or buttons to let go.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                handler?.Dispose();
                handler = null;
                mainActivity = null;

                BaseUtilities.RemoveButtonHandlers(rewindButton, OnRewindButtonClick);
                BaseUtilities.RemoveButtonHandlers(forwardButton, OnForwardButtonClick);
                BaseUtilities.RemoveButtonHandlers(playStopButton, OnPlayStopButtonClick);
                rewindButton?.Dispose();
                forwardButton?.Dispose();
                playStopButton?.Dispose();

                seekbar?.SetOnSeekBarChangeListener(null);
                seekbar?.Dispose();
                playbackControlData = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs for both user drags and programmatic Progress changes; fromUser is ignored, and the
        /// dead band below keeps refreshes from seeking.
        /// </summary>
        void IOnSeekBarChangeListener.OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {
            try
            {
                if (playbackControlData != null)
                {
                    int thumbProgress = progress;

                    int totalMs = playbackControlData.GetMediaDuration();
                    if (totalMs == 0)
                    {
                        // A zero duration becomes 100 here to avoid dividing by zero.
                        totalMs = 100;
                    }

                    int currentMs = playbackControlData.GetCurrentMediaPosition();
                    int currentPercent = currentMs * 100 / totalMs;
                    // Maps the thumb percent back to milliseconds. For example, a duration of
                    // 200000 at thumb 40 gives a target of 80000.
                    int targetMs = totalMs * thumbProgress / 100;

                    // Seeks only on a gap of more than five points. With the media at 25 percent,
                    // thumb 28 is ignored and thumb 40 seeks.
                    if (System.Math.Abs(currentPercent - thumbProgress) > 5)
                    {
                        playbackControlData.SeekMediaPositionTo(targetMs);
                        // Resyncs the labels and thumb to the position after the seek.
                        TryToUpdateTimestampsAndSeekbarPosition();
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        void IOnSeekBarChangeListener.OnStartTrackingTouch(SeekBar seekBar)
        {
        }

        void IOnSeekBarChangeListener.OnStopTrackingTouch(SeekBar seekBar)
        {
        }
    }
}
