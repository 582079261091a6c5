/*
 * Base launcher activity that owns the app's service objects and ties them to the Android
 * lifecycle. OnCreate publishes the instance through the static MainActivityInstance, sets the
 * culture and exception handler, then builds the first services. Subclasses add the rest through
 * virtual hooks for the background thread and the UI thread, and DisposeAllServices tears them
 * down. AppService and IconPackService instances live in static caches keyed by
 * DeviceConstants.DeviceSize, so they can outlive a Recreate, and per-size flags decide whether
 * teardown disposes them or only detaches their events. Activity results, home-button double
 * clicks and start/stop are rebroadcast as events, and two helpers start activities while turning
 * failures into toasts and error reports.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using AndroidX.AppCompat.App;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Data.Lists;
using Com.TalmeRex.Launcher.WinX.Data.Settings;
using Com.TalmeRex.Launcher.WinX.FileExplorer;
using Com.TalmeRex.Launcher.WinX.Services;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Widgets;
using Java.IO;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Com.TalmeRex.Launcher.WinX
{
    public abstract class MainActivityBase : AppCompatActivity
    {
        /// <summary>
        /// Set to true only at the end of OnDestroy, and set even when base.OnDestroy throws.
        /// </summary>
        protected bool isDestroyed;

        private static readonly string TAG = $"TalmeRexWinX_{typeof(MainActivityBase).Name}";

        /// <summary>
        /// Assigned first thing in OnCreate, before any service is built, because constructors such
        /// as LauncherAppWidgetHost's read it; each newly created activity replaces it.
        /// </summary>
        public static MainActivityBase MainActivityInstance { get; private set; }
        /// <summary>
        /// Per-size flag kept in a static dictionary keyed by DeviceConstants.DeviceSize, so it
        /// survives activity recreation. Reading a size that was never written gives false. Both
        /// accessors need DeviceConstants to be non-null.
        /// </summary>
        public bool AppServiceNeedsDisposingBeforeRestart
        {
            protected get
            {
                int deviceSize = DeviceConstants.DeviceSize;
                if (!appServiceNeedsDisposingBeforeRestart.ContainsKey(deviceSize))
                {
                    return false;
                }
                return appServiceNeedsDisposingBeforeRestart[deviceSize];
            }
            set
            {
                int deviceSize = DeviceConstants.DeviceSize;
                appServiceNeedsDisposingBeforeRestart[deviceSize] = value;
            }
        }

        /// <summary>
        /// Same per-size scheme as AppServiceNeedsDisposingBeforeRestart, read by
        /// DisposeIconPackService.
        /// </summary>
        public bool IconPackServiceNeedsDisposingBeforeRestart
        {
            protected get
            {
                int deviceSize = DeviceConstants.DeviceSize;
                if (!iconPackServiceNeedsDisposingBeforeRestart.ContainsKey(deviceSize))
                {
                    return false;
                }
                return iconPackServiceNeedsDisposingBeforeRestart[deviceSize];
            }
            set
            {
                int deviceSize = DeviceConstants.DeviceSize;
                iconPackServiceNeedsDisposingBeforeRestart[deviceSize] = value;
            }
        }

        public CultureInfo CurrentCulture { get; private set; }

        public Android.Views.Animations.Animation SlideUpBottomAnimation { get; private set; }
        public Android.Views.Animations.Animation SlideDownBottomAnimation { get; private set; }
        public Android.Views.Animations.Animation SlideRightAnimation { get; private set; }
        public Android.Views.Animations.Animation SlideLeftAnimation { get; private set; }
        public Android.Views.Animations.Animation ShakeAnimation { get; private set; }
        public Android.Views.Animations.Animation SlideUpTopAnimation { get; private set; }
        public Android.Views.Animations.Animation SlideDownTopAnimation { get; private set; }
        public OneDriveService OneDriveService { get; private set; }
        public FileExplorerService FileExplorerService { get; private set; }
        public CustomFontService CustomFontService { get; private set; }
        public DeviceConstants DeviceConstants { get; private set; }
        public LocalStorageServiceBase LocalStorageService { get; protected set; }
        public LauncherSettings LauncherSettings { get; private set; }
        public RecycleBinSerializableData RecycleBinMappingData { get; private set; }
        public NotificationSerializableData NotificationDataList { get; private set; }
        public MemoryService MemoryService { get; private set; }
        public DeviceAdminService DeviceAdminService { get; private set; }
        public IBillingService BillingService { get; protected set; }
        public AppServiceBase AppService { get; protected set; }
        public PermissionsManager PermissionsManager { get; private set; }
        public ContactsService ContactsService { get; private set; }
        public TelephoneService TelephoneService { get; private set; }
        public LauncherWifiService LauncherWifiService { get; private set; }
        public LauncherAudioService LauncherAudioService { get; private set; }
        public SecurityService FingerPrintService { get; private set; }
        public LauncherClipboardService LauncherClipboardService { get; private set; }
        public WindowsManagerBase WindowsManagerBase { get; protected set; }
        public IconPackService IconPackService { get; protected set; }
        public WinXWallpaperService WinXWallpaperService { get; private set; }
        public LauncherAppWidgetHost AppWidgetHost { get; private set; }
        public LauncherAgnosticSettings LauncherAgnosticSettings { get; private set; }
        public FoldingDeviceService FoldingDeviceService { get; private set; }
        public event ActivityResultEventHandler ActivityResultCalled;
        public event EventHandler DoubleClickOnHomeButton;
        public event EventHandler ActivityStarted;
        public event EventHandler ActivityStopped;

        /// <summary>
        /// Static caches keyed by device size. Their instances outlive a Recreate, and in this
        /// class they are removed and disposed only by DisposeAppService or DisposeIconPackService
        /// when the matching flag is set.
        /// </summary>
        protected static readonly Dictionary<int, IconPackService> iconPackServiceCache = new Dictionary<int, IconPackService>();
        protected static readonly Dictionary<int, AppServiceBase> appServiceBaseCache = new Dictionary<int, AppServiceBase>();
        private static readonly Dictionary<int, bool> appServiceNeedsDisposingBeforeRestart = new Dictionary<int, bool>();
        private static readonly Dictionary<int, bool> iconPackServiceNeedsDisposingBeforeRestart = new Dictionary<int, bool>();

        protected ExceptionHandler UnhandledExceptionHandler;

        public MainActivityBase() : base()
        {
        }

        protected MainActivityBase(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected abstract void PopulateLatestFeatureVersion();

        /// <summary>
        /// Order matters here. MainActivityInstance is set first, then the culture and exception
        /// handler, then InitializeServices. base.OnCreate runs only after all of these, and
        /// Xamarin.Essentials is initialised last.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Android.Util.Log.Debug(TAG, "Inside OnCreate");
            MainActivityInstance = this;

            SetCurrentCulture();
            SetUncaughtExceptionHandler();
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            InitializeServices();
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
        }

        /// <summary>
        /// Empty and without a base call, so the default saving of view hierarchy state into the
        /// bundle is skipped.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
        }

        /// <summary>
        /// LocalStorageService is used before anything else and has only a protected setter, so a
        /// subclass must assign it before calling base.OnCreate. The widget host is created first;
        /// its constructor subscribes to ActivityResultCalled through MainActivityInstance.
        /// </summary>
        private void InitializeServices()
        {
            AppWidgetHost = new LauncherAppWidgetHost(this, Resource.Id.APPWIDGET_HOST_ID);

            LocalStorageService.GetDateOfInstallInUtc();
            LauncherAgnosticSettings = LauncherAgnosticSettings.GetInstance(LocalStorageService);
            CustomFontService = new CustomFontService(this);
            DeviceConstants = new DeviceConstants(this);
            LauncherSettings = LauncherSettings.GetInstance(LocalStorageService);
            //For some reason this event needs to be unsubscribed before restart.
            LauncherSettings.ShowAndroidNavigationBarSettingChanged += LauncherSettings_ShowAndroidNavigationBarSettingChanged;
            FoldingDeviceService = new FoldingDeviceService(this);
        }

        /// <summary>
        /// Virtual hook for the services a subclass builds off the UI thread. DisposeAllServices
        /// later calls Dispose on each of these without a null check, so teardown expects this hook
        /// to have run.
        /// </summary>
        protected virtual void InitializeServicesOnBackgroundThread()
        {
            RecycleBinMappingData = RecycleBinSerializableData.GetInstance(this, LocalStorageService);
            NotificationDataList = NotificationSerializableData.GetInstance(this, LocalStorageService);
            OneDriveService = new OneDriveService(this);
            FileExplorerService = new FileExplorerService(this);
            MemoryService = new MemoryService(this);
            PermissionsManager = new PermissionsManager(this);
            LauncherClipboardService = new LauncherClipboardService(this);
            WinXWallpaperService = new WinXWallpaperService(this);
            ContactsService = new ContactsService(this);
            LauncherWifiService = new LauncherWifiService(this);
            LauncherAudioService = new LauncherAudioService(this);
            FingerPrintService = new SecurityService(this);
            DeviceAdminService = new DeviceAdminService(this);
        }

        protected virtual void InitializeLayouts()
        {
        }

        /// <summary>
        /// UI-thread hook. It hands the launching Intent to AppService for shortcut pinning, so
        /// AppService must already be set. It also creates the TelephoneService that
        /// DisposeAllServices disposes.
        /// </summary>
        protected virtual void OnCreateOnUIThread()
        {
            AppService.ProcessShortcutPinning(Intent);
            TelephoneService = new TelephoneService();
        }

        /// <summary>
        /// Reapplies immersive mode whenever the navigation-bar setting changes. It is subscribed
        /// in InitializeServices and removed in DisposeAllServices.
        /// </summary>
        private void LauncherSettings_ShowAndroidNavigationBarSettingChanged(object sender, EventArgs e)
        {
            FullScreenImmersive();
        }

        private void SetUncaughtExceptionHandler()
        {
            UnhandledExceptionHandler = new ExceptionHandler(this);
        }

        public void FullScreenImmersive()
        {
            BaseUtilities.FullScreenImmersive(this, Window);
        }

        /// <summary>
        /// Writes both flags for every device size that currently has a cached AppService, so the
        /// next teardown at any of those sizes either disposes (true) or only detaches (false) the
        /// cached instances. Sizes present only in iconPackServiceCache are not visited.
        /// </summary>
        public void AllStaticServicesNeedsDisposingBeforeRestartForAllScreens(bool disposeAppService = true, bool disposeIconPackService = true)
        {
            foreach (var deviceSize in appServiceBaseCache.Keys)
            {
                appServiceNeedsDisposingBeforeRestart[deviceSize] = disposeAppService;
                iconPackServiceNeedsDisposingBeforeRestart[deviceSize] = disposeIconPackService;
            }
        }

        /// <summary>
        /// Recreate destroys and rebuilds this activity. The static caches and flags carry over;
        /// the instance services go through DisposeAllServices only if a subclass calls it.
        /// </summary>
        public void RestartLauncher()
        {
            Recreate();
        }

        protected void SetCurrentCulture()
        {
            // Any exception below is swallowed. If culture creation fails, CurrentCulture keeps
            // its previous value (null on a first run); if only a calendar constructor fails, the
            // culture is already set.
            try
            {
                var language = BaseUtilities.DeviceLocale(this).ToLanguageTag();
                // Rewrites every "in-" to "id-"; for example "in-ID" becomes "id-ID", the ISO code
                // for Indonesian, before the culture is created.
                language = language.Replace("in-", "id-");
                CurrentCulture = CultureInfo.CreateSpecificCulture(language);

                //For some reason i had to do this to fix bugs that i do not exactly know.
                //Just creating the calendars as above in different threads causes errors i do not know.
                new ChineseLunisolarCalendar();
                new HebrewCalendar();
                new HijriCalendar();
                new JapaneseCalendar();
                new JapaneseLunisolarCalendar();
                new KoreanCalendar();
                new KoreanLunisolarCalendar();
                new PersianCalendar();
                new TaiwanCalendar();
                new TaiwanLunisolarCalendar();
                new ThaiBuddhistCalendar();
                new UmAlQuraCalendar();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Loads the shared slide and shake animations from resources. The properties stay null
        /// until this is called.
        /// </summary>
        public void DefineAnimations()
        {
            SlideUpBottomAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(this, Resource.Animation.slide_up);
            SlideDownBottomAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(this, Resource.Animation.slide_down);
            SlideRightAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(this, Resource.Animation.slide_right);
            SlideLeftAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(this, Resource.Animation.slide_left);
            ShakeAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(this, Resource.Animation.shake_app);
            SlideUpTopAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(this, Resource.Animation.slide_up_top);
            SlideDownTopAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(this, Resource.Animation.slide_down_top);
        }

        /// <summary>
        /// When the flag is set for the current size, the cached AppService is taken out of the
        /// static cache and disposed, and the flag is cleared. For example, flag true at size 2
        /// removes and disposes entry 2 and sets flag 2 to false. Otherwise the instance stays in
        /// the cache and only has its events unregistered.
        /// </summary>
        private void DisposeAppService()
        {
            if (AppServiceNeedsDisposingBeforeRestart)
            {
                int deviceSize = DeviceConstants.DeviceSize;
                if (appServiceBaseCache.ContainsKey(deviceSize))
                {
                    AppServiceBase appServiceBase = appServiceBaseCache[deviceSize];
                    appServiceBaseCache.Remove(deviceSize);
                    appServiceBase.Dispose();
                }
                AppServiceNeedsDisposingBeforeRestart = false;
            }
            else
            {
                AppService.RegisterOrUnRegisterEvents(false);
            }
        }

        /// <summary>
        /// Same dispose-or-detach choice as DisposeAppService, applied to the cached
        /// IconPackService.
        /// </summary>
        private void DisposeIconPackService()
        {
            if (IconPackServiceNeedsDisposingBeforeRestart)
            {
                int deviceSize = DeviceConstants.DeviceSize;
                if (iconPackServiceCache.ContainsKey(deviceSize))
                {
                    IconPackService iconPackService = iconPackServiceCache[deviceSize];
                    iconPackServiceCache.Remove(deviceSize);
                    iconPackService.Dispose();
                }
                IconPackServiceNeedsDisposingBeforeRestart = false;
            }
            else
            {
                IconPackService.RegisterOrUnRegisterEvents(false);
            }
        }

        /// <summary>
        /// Event subscribers are dropped first. DisposeAppService and DisposeIconPackService read
        /// DeviceConstants.DeviceSize, so they must run before DeviceConstants is cleared.
        /// LocalStorageService is disposed last, after the settings objects obtained from it are
        /// released.
        /// </summary>
        protected virtual void DisposeAllServices()
        {
            ActivityResultCalled = null;
            DoubleClickOnHomeButton = null;
            LauncherSettings.ShowAndroidNavigationBarSettingChanged -= LauncherSettings_ShowAndroidNavigationBarSettingChanged;

            OneDriveService.Dispose();
            OneDriveService = null;
            FileExplorerService.Dispose();
            FileExplorerService = null;
            MemoryService.Dispose();
            MemoryService = null;
            DisposeAppService();
            DisposeIconPackService();
            // Clears the current size's AppService flag on both paths, including the detach-only
            // path where DisposeAppService left it unchanged.
            AppServiceNeedsDisposingBeforeRestart = false;
            DeviceConstants = null;
            PermissionsManager.Dispose();
            PermissionsManager = null;
            RecycleBinMappingData = null;
            NotificationDataList = null;
            DeviceAdminService.Dispose();
            DeviceAdminService = null;
            LauncherClipboardService.Dispose();
            LauncherClipboardService = null;
            WinXWallpaperService.Dispose();
            WinXWallpaperService = null;
            ContactsService.Dispose();
            ContactsService = null;
            TelephoneService.Dispose();
            TelephoneService = null;
            LauncherWifiService.Dispose();
            LauncherWifiService = null;
            LauncherAudioService.Dispose();
            LauncherAudioService = null;
            FingerPrintService.Dispose();
            FingerPrintService = null;

            // The widget host and folding service are stopped before disposal and are
            // null-checked, unlike most services above.
            AppWidgetHost?.StopListening();
            AppWidgetHost?.Dispose();
            AppWidgetHost = null;
            FoldingDeviceService?.StopListening();
            FoldingDeviceService?.Dispose();
            FoldingDeviceService = null;
            UnhandledExceptionHandler.Dispose();
            UnhandledExceptionHandler = null;
            BillingService?.Dispose();
            BillingService = null;
            CustomFontService?.Dispose();
            CustomFontService = null;
            LauncherSettings = null;
            LauncherAgnosticSettings = null;
            LocalStorageService?.Dispose();
            LocalStorageService = null;
        }

        protected virtual void DisposeAllViews()
        {
            WindowsManagerBase?.Dispose();
            WindowsManagerBase = null;
        }

        /// <summary>
        /// Widget updates and folding-state listening run only between OnStart and OnStop.
        /// Immersive mode is reapplied each time the activity becomes visible, before
        /// ActivityStarted subscribers run.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            AppWidgetHost?.StartListening();
            FoldingDeviceService?.StartListening();
            FullScreenImmersive();
            ActivityStarted?.Invoke(this, new EventArgs());
        }

        protected override void OnStop()
        {
            base.OnStop();
            AppWidgetHost?.StopListening();
            FoldingDeviceService?.StopListening();
            ActivityStopped?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Exceptions from base.OnDestroy are swallowed so that isDestroyed is always set.
        /// </summary>
        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();
            }
            catch
            {
            }
            isDestroyed = true;
        }

        public void OnDoubleClickOnHomeButton()
        {
            DoubleClickOnHomeButton?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Skips the base implementation. Every result goes to ActivityResultCalled subscribers,
        /// such as the widget host, which filter by request code themselves.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            ActivityResultCalled?.Invoke(this, new ActivityResultEventArgs(requestCode, resultCode, data));
        }

        /// <summary>
        /// Returns true once StartActivityForResult returns without throwing. On any exception it
        /// logs, shows the optional toast, optionally sends an error report, and returns false. The
        /// result itself arrives later through OnActivityResult.
        /// </summary>
        public bool TryStartActivityForResult(Intent intent, int requestCode, int? errorMessageResource, string additionalMessageToLog, bool sendEmailForError = true)
        {
            Android.Util.Log.Info(TAG, $"Inside {nameof(TryStartActivityForResult)}. Intent: {intent}");
            try
            {
                StartActivityForResult(intent, requestCode);
                return true;
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error(TAG, $"{nameof(TryStartActivityForResult)}. Exception: {ex}");
                if (errorMessageResource != null)
                {
                    BaseUtilities.ShowToast(this, (int)errorMessageResource);
                }
                if (sendEmailForError)
                {
                    BaseUtilities.SendEmailForBenignException(this, ex, additionalMessageToLog);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true only when a non-null intent starts. A null intent returns false with no
        /// toast or report. Only failures stored in exceptionToHandle get the generic toast and
        /// report at the end; recognised permission problems get a permission toast instead.
        /// </summary>
        public bool TryStartActivity(Intent intent, int? errorMessageResource, string additionalMessageToLog, bool sendEmailForError = true)
        {
            Android.Util.Log.Info(TAG, $"Inside {nameof(TryStartActivity)}. Intent: {intent}");
            Exception exceptionToHandle = null;
            try
            {
                if (intent != null)
                {
                    StartActivity(intent);
                    return true;
                }
            }
            catch (Java.Lang.SecurityException securityEx)
            {
                //Received very few comments that this permission is causing crashes when calling recieved calls.
                Android.Util.Log.Error(TAG, $"{nameof(TryStartActivity)}. SecurityException: {securityEx}");
                // A CALL_PHONE denial is checked through PermissionsManager. If the permission is
                // not granted, a toast names it; if it is granted, the exception is treated as an
                // unexpected failure.
                if (securityEx.Message.Contains("android.permission.CALL_PHONE"))
                {
                    bool permissionGranted = PermissionsManager.CheckPhoneCallPermission(PermissionsManager.CallPermissionRequestIdFromQuickActionView);

                    if (!permissionGranted)
                    {
                        string toastMessage = string.Format(GetString(Resource.String.permissionErrorFormat), "'Make and manage phone calls'");
                        BaseUtilities.ShowToast(this, toastMessage);
                    }
                    else
                        exceptionToHandle = securityEx;
                }
                else if (securityEx.Message.Contains("android.permission.WRITE_EXTERNAL_STORAGE") || securityEx.Message.Contains("android.permission.READ_EXTERNAL_STORAGE"))
                {
                    // Storage read or write denials are handled like CALL_PHONE: a toast when the
                    // permission is missing, generic reporting when it is granted.
                    bool permissionGranted = PermissionsManager.CheckWriteStoragePermission(113);

                    if (!permissionGranted)
                    {
                        string toastMessage = string.Format(GetString(Resource.String.permissionErrorFormat), "'Storage'");
                        BaseUtilities.ShowToast(this, toastMessage);
                    }
                    else
                        exceptionToHandle = securityEx;
                }
                else if (securityEx.Message.Contains("android.permission.DEVICE_POWER"))
                {
                    // Device-power and the vendor subscription permission only get a toast and are
                    // never reported.
                    string toastMessage = string.Format(GetString(Resource.String.permissionErrorFormat), "'Device Power'");
                    BaseUtilities.ShowToast(this, toastMessage);
                }
                else if (securityEx.Message.Contains("com.huawei.contacts.permission.CHOOSE_SUBSCRIPTION_HUAWEI"))
                {
                    BaseUtilities.ShowToast(this, string.Format(GetString(Resource.String.permissionErrorFormat), "com.huawei.contacts.permission.CHOOSE_SUBSCRIPTION_HUAWEI"));
                }
                else
                    exceptionToHandle = securityEx;
            }
            catch (Exception ex)
            {
                // This catch comes after the SecurityException one, so it sees only other
                // failures.
                Android.Util.Log.Error(TAG, $"{nameof(TryStartActivity)}. Exception: {ex}");
                exceptionToHandle = ex;
            }

            if(exceptionToHandle != null)
            {
                if (errorMessageResource != null)
                {
                    BaseUtilities.ShowToast(this, (int)errorMessageResource);
                }
                if (sendEmailForError)
                {
                    BaseUtilities.SendEmailForBenignException(this, exceptionToHandle, additionalMessageToLog);
                }
            }
            // Every path that did not return true inside the try ends here with false.
            return false;
        }

        /// <summary>
        /// Signature of ActivityResultCalled, which carries the request code, result code and data
        /// of each activity result.
        /// </summary>
        public delegate void ActivityResultEventHandler(object sender, ActivityResultEventArgs e);
    }
}
