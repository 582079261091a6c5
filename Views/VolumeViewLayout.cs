/*
 * Builds the taskbar volume panel. Initialize creates one label and one seek bar per AudioType,
 * and OneTimePopulationWorkAsync loads each bar's range and current value from
 * LauncherAudioService. User drags are sent back through SetVolume. The ringer button's text is
 * refreshed by the service's RingerChanged event and once during population, and its click goes to
 * the static StepRingerMode. Dispose unhooks the event, the button handlers and the seek-bar
 * listeners.
 */
using Android.Content;
using Android.Media;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.TalmeRex.Launcher.WinX.Services;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Com.TalmeRex.Launcher.WinX.Views
{
    /// <summary>
    /// The volume panel of the taskbar: a seek bar for each AudioType, reading and setting that
    /// stream's volume through LauncherAudioService, and a button that steps the ringer mode
    /// (normal, vibrate, silent). Entering or leaving silent mode asks for Do Not Disturb access
    /// first; once granted, the panel is opened again.
    /// </summary>
    public class VolumeViewLayout : DynamicViewLayoutBase, SeekBar.IOnSeekBarChangeListener
    {
        private static readonly string TAG = "TalmeRexWinX_" + typeof(VolumeViewLayout).Name;

        /// <summary>
        /// Filled in Initialize and emptied in Dispose; OnProgressChanged finds a stream by
        /// comparing the seek-bar reference.
        /// </summary>
        private readonly Dictionary<AudioType, SeekBar> seekBars = new Dictionary<AudioType, SeekBar>();
        private TextView ringerModeButton;

        public VolumeViewLayout(Context context) : base(context)
        {
        }

        public VolumeViewLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public VolumeViewLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected VolumeViewLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// No periodic work: RecurringPopulationWorkAsync returns false, and values are loaded once
        /// per population.
        /// </summary>
        protected override int RecurringIntervalInMilliSeconds => 0;

        protected override void Initialize()
        {
            base.Initialize();

            // Labels are indexed by the enum's integer value, so the array's order must follow
            // AudioType; a type with value 2 shows labels[2].
            var labels = Resources.GetStringArray(Resource.Array.volume_audioTypes);
            foreach (AudioType audioType in Enum.GetValues(typeof(AudioType)))
            {
                AddView(new TextView(Context) { Text = labels[(int)audioType] });
                // All seek bars share one Id, so they are reached through the dictionary, never
                // through FindViewById.
                var seekBar = new SeekBar(Context) { Id = Resource.Id.volumeSeekBar };
                seekBar.SetOnSeekBarChangeListener(this);
                AddView(seekBar, new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
                seekBars[audioType] = seekBar;
            }

            ringerModeButton = FindViewById<TextView>(Resource.Id.ringerModeButton);
            // The button stays last, under the seek bars.
            RemoveView(ringerModeButton);
            AddView(ringerModeButton);
            BaseUtilities.ConfigureAsyncButtonHandlers(ringerModeButton, RingerModeButton_Click);
            // Unsubscribed in Dispose.
            MainActivityBase.LauncherAudioService.RingerChanged += AudioService_RingerChanged;
        }

        protected override Task OneTimePopulationWorkAsync()
        {
            try
            {
                var audioService = MainActivityBase.LauncherAudioService;
                foreach (var pair in seekBars)
                {
                    // Max is set before Progress because a SeekBar clamps its progress to the
                    // current maximum.
                    pair.Value.Max = audioService.GetMaxVolume(pair.Key);
                    pair.Value.Progress = audioService.GetVolume(pair.Key);
                }
                // The handler ignores its arguments, so null ones just refresh the button text.
                AudioService_RingerChanged(null, null);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"OneTimePopulationWorkAsync. Exception: {exception}");
            }
            return Task.CompletedTask;
        }

        protected override Task<bool> RecurringPopulationWorkAsync()
        {
            return Task.FromResult(false);
        }

        public void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {
            // Setting Progress from code reports fromUser as false, so populating the bars never
            // writes volumes back.
            if (!fromUser)
            {
                return;
            }

            foreach (var pair in seekBars)
            {
                if (pair.Value == seekBar)
                {
                    // Only the stream whose bar moved is changed.
                    MainActivityBase.LauncherAudioService.SetVolume(pair.Key, progress);
                }
            }
        }

        public void OnStartTrackingTouch(SeekBar seekBar)
        {
        }

        public void OnStopTrackingTouch(SeekBar seekBar)
        {
        }

        private async void RingerModeButton_Click(object sender, EventArgs e)
        {
            await BaseUtilities.ShowPressEffectAsync(sender as View);
            // The static helper works from the activity alone, so the panel instance isn't needed.
            StepRingerMode(MainActivityBase);
        }

        /// <summary>
        /// Steps the ringer mode: normal, vibrate, silent and back to normal. Entering or leaving
        /// silent mode needs Do Not Disturb access; without it the request is made and the mode
        /// stays.
        /// </summary>
        public static void StepRingerMode(MainActivityBase mainActivity)
        {
            try
            {
                var audioService = mainActivity.LauncherAudioService;
                var current = audioService.RingerMode;
                // Normal goes to Vibrate, Vibrate goes to Silent, and any other mode goes to
                // Normal.
                var next = current == RingerMode.Normal ? RingerMode.Vibrate : current == RingerMode.Vibrate ? RingerMode.Silent : RingerMode.Normal;
                // Vibrate to Silent and Silent to Normal need Do Not Disturb access, while Normal
                // to Vibrate does not. When the check fails, the method returns and the mode stays
                // as it was.
                if ((current == RingerMode.Silent || next == RingerMode.Silent)
                    && !mainActivity.PermissionsManager.CheckDontDisurbPermission(PermissionsManager.DoNotDisturbPermissionRequestIdFromVolumeView))
                {
                    return;
                }
                audioService.RingerMode = next;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"StepRingerMode. Exception: {exception}");
            }
        }

        private void AudioService_RingerChanged(object sender, EventArgs e)
        {
            // The event can arrive after the panel is disposed or before the button is found.
            if (IsDisposed || ringerModeButton == null)
            {
                return;
            }
            var modes = Resources.GetStringArray(Resource.Array.volume_ringerModes);
            // The mode names are indexed by the RingerMode integer value, so volume_ringerModes
            // must follow that enum's order.
            ringerModeButton.Text = $"{Utilities.GetIconTextForVolumeButton(MainActivityBase)} {modes[(int)MainActivityBase.LauncherAudioService.RingerMode]}";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BaseUtilities.RemoveButtonHandlers(ringerModeButton, RingerModeButton_Click);
                // The null check covers a dispose that happens without an activity or service.
                if (MainActivityBase?.LauncherAudioService != null)
                {
                    MainActivityBase.LauncherAudioService.RingerChanged -= AudioService_RingerChanged;
                }
                foreach (var seekBar in seekBars.Values)
                {
                    seekBar.SetOnSeekBarChangeListener(null);
                }
                // Clearing the dictionary drops the references to the removed seek bars.
                seekBars.Clear();
                ringerModeButton = null;
            }
            base.Dispose(disposing);
        }
    }
}
