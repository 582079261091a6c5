/*
 * Watches the hinge angle sensor of a foldable device, sorts each reading into Closed, HalfOpen or
 * FullOpen, and saves changes of that status into the launcher's agnostic settings. The
 * constructor decides whether the device folds and stores that flag in the settings.
 * StartListening registers the nested HingeAngleListener, which passes the first value of each
 * sensor event to OnHingeAngleChanged, and StopListening unregisters it. The isListening flag
 * keeps the pair balanced, so repeated starts or stops do nothing. Dispose stops listening before
 * it releases the sensor objects.
 */
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.Util;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    /// <summary>
    /// Follows the fold posture of a foldable device through its hinge angle sensor and keeps
    /// LauncherAgnosticSettings.DeviceFoldStatusSetting up to date (the storage uses it to pick the
    /// cover-screen layout). On a device without a hinge (not a folding device) StartListening and
    /// StopListening do nothing.
    /// </summary>
    public class FoldingDeviceService : IDisposable
    {
        #region Variables
        private static readonly string TAG = "TalmeRexWinX_" + typeof(FoldingDeviceService).Name;

        /// <summary>
        /// Below this hinge angle the device counts as closed, above FullOpenAngle as fully open.
        /// </summary>
        private const float ClosedAngle = 30f;
        private const float FullOpenAngle = 150f;

        private MainActivityBase mainActivity;
        private SensorManager sensorManager;
        private Sensor hingeAngleSensor;
        private HingeAngleListener hingeAngleListener;
        private bool isListening;
        private bool disposedValue;
        #endregion

        #region Getters / Setters
        /// <summary>
        /// True only when the system reports the hinge feature and a default hinge angle sensor
        /// exists; any exception in the constructor forces it to false.
        /// </summary>
        public bool IsFoldingDevice { get; private set; }

        /// <summary>
        /// Starts at FullOpen, so a first reading above 150 saves nothing, while a first reading of
        /// 20 becomes Closed and is saved.
        /// </summary>
        public DeviceFoldStatus FoldStatus { get; private set; } = DeviceFoldStatus.FullOpen;
        #endregion

        #region Constructors
        public FoldingDeviceService(MainActivityBase mainActivity)
        {
            this.mainActivity = mainActivity;
            try
            {
                IsFoldingDevice = mainActivity.PackageManager.HasSystemFeature(PackageManager.FeatureSensorHingeAngle);
                if (IsFoldingDevice)
                {
                    sensorManager = (SensorManager)mainActivity.GetSystemService(Context.SensorService);
                    hingeAngleSensor = sensorManager?.GetDefaultSensor(SensorType.HingeAngle);
                    // The feature flag alone is not enough, because without a default sensor there
                    // would be nothing to register for.
                    IsFoldingDevice = hingeAngleSensor != null;
                }

                // The storage keeps separate cover-screen layouts only on folding devices.
                var agnosticSettings = mainActivity.LauncherAgnosticSettings;
                // Writes only when the stored flag differs, so building the service again on the
                // same device does not save the settings each time.
                if (agnosticSettings != null && agnosticSettings.IsFoldingDevice != IsFoldingDevice)
                {
                    agnosticSettings.IsFoldingDevice = IsFoldingDevice;
                    mainActivity.LocalStorageService.SaveSettings(agnosticSettings);
                }
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"FoldingDeviceService. Exception: {exception}");
                // Setup may have got partway, but with this false StartListening and StopListening
                // return before they touch sensorManager.
                IsFoldingDevice = false;
            }
        }
        #endregion

        #region Public methods
        public void StartListening()
        {
            try
            {
                if (!IsFoldingDevice || isListening)
                {
                    return;
                }
                // The same listener object is reused across start and stop cycles, so
                // UnregisterListener always receives the instance that was registered.
                hingeAngleListener ??= new HingeAngleListener(this);
                // A refused registration leaves isListening false, so a later StartListening tries
                // again.
                isListening = sensorManager.RegisterListener(hingeAngleListener, hingeAngleSensor, SensorDelay.Normal);
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"StartListening. Exception: {exception}");
            }
        }

        public void StopListening()
        {
            try
            {
                if (!IsFoldingDevice || !isListening)
                {
                    return;
                }
                sensorManager.UnregisterListener(hingeAngleListener);
                isListening = false;
            }
            catch (Exception exception)
            {
                Log.Error(TAG, $"StopListening. Exception: {exception}");
            }
        }
        #endregion

        #region Private methods
        private void OnHingeAngleChanged(float angle)
        {
            // The bounds are strict, so 30 and 150 both count as HalfOpen, 29.9 as Closed and
            // 150.1 as FullOpen.
            DeviceFoldStatus foldStatus = angle < ClosedAngle ? DeviceFoldStatus.Closed
                : angle > FullOpenAngle ? DeviceFoldStatus.FullOpen
                : DeviceFoldStatus.HalfOpen;
            // The sensor keeps reporting inside one band, so only a change of band goes on to
            // write settings.
            if (foldStatus == FoldStatus)
            {
                return;
            }

            FoldStatus = foldStatus;
            var agnosticSettings = mainActivity?.LauncherAgnosticSettings;
            // Also compared with the stored value, so a status already saved, for example by an
            // earlier run, is not saved again.
            if (agnosticSettings != null && agnosticSettings.DeviceFoldStatusSetting != foldStatus)
            {
                agnosticSettings.DeviceFoldStatusSetting = foldStatus;
                mainActivity.LocalStorageService?.SaveSettings(agnosticSettings);
            }
        }
        #endregion

        #region Dispose
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Must come before sensorManager is set to null, because StopListening
                    // unregisters through it.
                    StopListening();
                    hingeAngleListener?.Dispose();
                    hingeAngleListener = null;
                    hingeAngleSensor = null;
                    sensorManager = null;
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
        /// Passes hinge angle readings (degrees, 0 closed to 180 flat) to the service.
        /// </summary>
        private class HingeAngleListener : Java.Lang.Object, ISensorEventListener
        {
            private readonly FoldingDeviceService service;

            public HingeAngleListener(FoldingDeviceService service)
            {
                this.service = service;
            }

            public void OnSensorChanged(SensorEvent e)
            {
                try
                {
                    if (e?.Values != null && e.Values.Count > 0)
                    {
                        // Only the first value is used; it is the angle in degrees.
                        service.OnHingeAngleChanged(e.Values[0]);
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, $"OnSensorChanged. Exception: {exception}");
                }
            }
        }
    }
}
