/*
 * Wraps Android's AudioManager for the launcher's sound controls. The constructor fetches the
 * manager from the activity and registers a RingerModeReceiver on that activity for the
 * ringer-mode-changed broadcast; each broadcast goes through OnRingerChanged to the RingerChanged
 * event, and handlers can read the new mode back through RingerMode. The volume methods map the
 * launcher's AudioType onto an Android stream with GetStream. When the manager is missing, because
 * construction failed or Dispose ran, reads fall back to Normal or 0 and writes do nothing.
 * Dispose unregisters the receiver from the activity and drops the service's references.
 */
using Android.Content;
using Android.Media;
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Sound state through Android's AudioManager: the ringer mode (normal, vibrate, silent),
    /// with RingerChanged raised whenever the system reports a change, and the volume of each
    /// stream.
    /// </summary>
    public class LauncherAudioService : IDisposable
    {
        #region Variables
        /// <summary>
        /// Static, so the nested receiver logs under the same tag as the service.
        /// </summary>
        private static readonly string TAG = "TalmeRexWinX_" + typeof(LauncherAudioService).Name;
        /// <summary>
        /// Kept so that Dispose unregisters the receiver from the same context it was registered
        /// on.
        /// </summary>
        private MainActivityBase mainActivity;
        private AudioManager audioManager;
        /// <summary>
        /// Null when construction failed before the receiver was created; Dispose then skips
        /// unregistering.
        /// </summary>
        private RingerModeReceiver ringerModeReceiver;
        /// <summary>
        /// Makes a second Dispose call do nothing.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Raised on the UI thread after the ringer mode changed.
        /// </summary>
        public event EventHandler RingerChanged;
        #endregion

        #region Getters / Setters
        /// <summary>
        /// Entering or leaving silent mode needs Do Not Disturb access; without it the change is
        /// logged and the mode stays.
        /// </summary>
        public RingerMode RingerMode
        {
            // With no manager, because construction failed or after Dispose, this reads as Normal
            // instead of throwing.
            get => audioManager?.RingerMode ?? RingerMode.Normal;
            set
            {
                try
                {
                    // After Dispose the manager is null, so setting the mode silently does
                    // nothing.
                    if (audioManager != null)
                    {
                        audioManager.RingerMode = value;
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, $"RingerMode. Exception: {exception}");
                }
            }
        }
        #endregion

        #region Constructors
        public LauncherAudioService(MainActivityBase mainActivity)
        {
            this.mainActivity = mainActivity;
            try
            {
                // If this throws, no receiver is created and the service keeps a null manager:
                // reads return Normal or 0 and writes are ignored.
                audioManager = (AudioManager)mainActivity.GetSystemService(Context.AudioService);
                ringerModeReceiver = new RingerModeReceiver(this);
                // The receiver stays registered on the activity until Dispose unregisters it.
                mainActivity.RegisterReceiver(ringerModeReceiver, new IntentFilter(AudioManager.RingerModeChangedAction));
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"LauncherAudioService. Exception: {exception}");
            }
        }
        #endregion

        #region Public methods
        public int GetVolume(AudioType audioType)
        {
            try
            {
                // The fallback covers a null manager: after Dispose, GetVolume(AudioType.Media)
                // returns 0.
                return audioManager?.GetStreamVolume(GetStream(audioType)) ?? 0;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"GetVolume. Exception: {exception}");
                return 0;
            }
        }

        public int GetMaxVolume(AudioType audioType)
        {
            try
            {
                // A result of 0 is also what a missing manager or a failed lookup yields.
                return audioManager?.GetStreamMaxVolume(GetStream(audioType)) ?? 0;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"GetMaxVolume. Exception: {exception}");
                return 0;
            }
        }

        /// <summary>
        /// Sets a stream's volume (0 to GetMaxVolume). Changing the ringer stream can change the
        /// ringer mode, which then raises RingerChanged.
        /// </summary>
        public void SetVolume(AudioType audioType, int volume)
        {
            try
            {
                // ShowUi asks the system to show its own volume panel along with the change.
                audioManager?.SetStreamVolume(GetStream(audioType), volume, VolumeNotificationFlags.ShowUi);
            }
            catch (Exception exception)
            {
                // Changing the ringer while Do Not Disturb is on needs notification policy access.
                Log.Error(TAG, $"SetVolume. Exception: {exception}");
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Any AudioType not listed here goes to the ring stream; for example AudioType.Media maps
        /// to Stream.Music, and any unlisted value maps to Stream.Ring.
        /// </summary>
        private static Stream GetStream(AudioType audioType)
        {
            switch (audioType)
            {
                case AudioType.VoiceCall:
                    return Stream.VoiceCall;
                case AudioType.Media:
                    return Stream.Music;
                case AudioType.Notification:
                    return Stream.Notification;
                case AudioType.System:
                    return Stream.System;
                default:
                    return Stream.Ring;
            }
        }

        /// <summary>
        /// Called by the receiver; the service itself is passed as sender, and with no subscribers
        /// nothing happens.
        /// </summary>
        private void OnRingerChanged()
        {
            RingerChanged?.Invoke(this, new EventArgs());
        }
        #endregion

        #region Dispose
        /// <summary>
        /// With disposing false, nothing is released; only the disposed flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Unregistering can throw; the exception is caught so the references below are
                    // still cleared.
                    try
                    {
                        if (ringerModeReceiver != null)
                        {
                            mainActivity?.UnregisterReceiver(ringerModeReceiver);
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Error(TAG, $"Dispose. Exception: {exception}");
                    }
                    ringerModeReceiver = null;
                    // Dropping all subscribers means a later broadcast raises nothing and the
                    // service holds no handlers.
                    RingerChanged = null;
                    audioManager = null;
                    mainActivity = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Receives RINGER_MODE_CHANGED and passes it on to the service.
        /// </summary>
        private class RingerModeReceiver : BroadcastReceiver
        {
            /// <summary>
            /// Back reference used to raise the service's event.
            /// </summary>
            private readonly LauncherAudioService audioService;

            public RingerModeReceiver(LauncherAudioService audioService)
            {
                this.audioService = audioService;
            }

            /// <summary>
            /// The intent's content is not read; any matching broadcast just triggers the event,
            /// and the new mode is read through RingerMode.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                try
                {
                    // An exception thrown by an event handler is caught and logged here, so it
                    // does not escape OnReceive.
                    audioService.OnRingerChanged();
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, $"OnReceive. Exception: {exception}");
                }
            }
        }
    }
}
