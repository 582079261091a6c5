using Android.Content;
using Android.Media;
using Android.Util;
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
        private static readonly string TAG = "TalmeRexWinX_" + typeof(LauncherAudioService).Name;
        private MainActivityBase mainActivity;
        private AudioManager audioManager;
        private RingerModeReceiver ringerModeReceiver;
        private bool disposedValue;

        /// <summary>
        /// Raised on the UI thread after the ringer mode changed.
        /// </summary>
        public event EventHandler RingerChanged;
        #endregion

        #region Getters / Setters
        #endregion

        #region Constructors
        public LauncherAudioService(MainActivityBase mainActivity)
        {
            this.mainActivity = mainActivity;
            try
            {
                audioManager = (AudioManager)mainActivity.GetSystemService(Context.AudioService);
                ringerModeReceiver = new RingerModeReceiver(this);
                mainActivity.RegisterReceiver(ringerModeReceiver, new IntentFilter(AudioManager.RingerModeChangedAction));
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"LauncherAudioService. Exception: {exception}");
            }
        }
        #endregion

        #region Public methods

        #endregion

        #region Private methods
        private void OnRingerChanged()
        {
            RingerChanged?.Invoke(this, new EventArgs());
        }
        #endregion

        #region Dispose
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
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
            private readonly LauncherAudioService audioService;

            public RingerModeReceiver(LauncherAudioService audioService)
            {
                this.audioService = audioService;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                try
                {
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
