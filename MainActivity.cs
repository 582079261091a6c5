using System;
using System.Threading.Tasks;
using AndroidX.AppCompat.App;
using AndroidX.ViewPager2.Widget;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.InputMethodServices;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.IO;
using Java.Lang;
using Com.TalmeRex.Launcher.WinX.Data;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Services;
using Com.TalmeRex.Launcher.WinX.Utility;
using Com.TalmeRex.Launcher.WinX.Views;
using Com.TalmeRex.Launcher.WinX.Views.Controls;
using Environment = Android.OS.Environment;
using R = Com.TalmeRex.Launcher.WinX.Resource.Id;
using Layout = Com.TalmeRex.Launcher.WinX.Resource.Layout;

namespace Com.TalmeRex.Launcher.WinX
{    
    /// <summary>
    /// Single-task launch plus ClearTaskOnLaunch keeps one launcher instance per task, and the
    /// listed configuration changes are handled without recreating the activity, so rotation or
    /// keyboard changes do not rerun OnCreate and rebuild every service.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.Wallpaper", MainLauncher = true, LaunchMode = LaunchMode.SingleTask, Exported = true, WindowSoftInputMode = SoftInput.AdjustNothing, StateNotNeeded = true, ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Navigation | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.UiMode | ConfigChanges.ScreenSize | ConfigChanges.LayoutDirection, ClearTaskOnLaunch = true)]
    [IntentFilter(new[] { Intent.ActionMain, "android.content.pm.action.CONFIRM_PIN_SHORTCUT" }, Categories = new[] { Intent.CategoryHome, Intent.CategoryDefault })]
    public class MainActivity : MainActivityBase
    {
        #region [Variables]                
        private static readonly string TAG = $"TalmeRexWinX_{typeof(MainActivity).Name}";
        private MainLayout mainLayout;
        private DesktopView desktopView;        
        private AppChangeReceiver appChangeReceiver;
        public delegate void SystemAlertsEventHandler(object sender, SystemAlertsEventArgs e);

        public event SystemAlertsEventHandler SystemAlertsReceived;
        #endregion

        #region [Getters / Setters]
        public static MainActivity MainActivityInstance { get; private set; }
        public WindowsTaskBarLayout WindowsTaskBarLayout { get; private set; }
        public KeyboardService KeyboardService { get; private set; }
        public GooglePlayCoreService GooglePlayCoreService { get; private set; }
        public SystemAlertsReceiver AlertsReceiver { get; private set; }
        #endregion

        #region [Constructors]
        public MainActivity() { }
        protected MainActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }        
        #endregion

        #region [Overriden Methods]
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            try
            {
                return KeyboardService.OnKeyDown(keyCode, e) || base.OnKeyDown(keyCode, e);
            }
            catch (System.Exception ex)
            {
                Log.Error(TAG, $"OnKeyDown. Exception: {ex}");
            }
            return false;
        }

        public override bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            try
            {
                return KeyboardService.OnKeyUp(keyCode, e) || base.OnKeyUp(keyCode, e);
            }
            catch (System.Exception ex)
            {
                Log.Error(TAG, $"OnKeyUp. Exception: {ex}");
            }
            return false;
        }

        /// <summary>
        /// Permission requests are made on this activity; their results go to the
        /// PermissionsManager.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            try
            {
                await this.PermissionsManager.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
            catch (System.Exception ex)
            {
                Log.Error(TAG, $"OnRequestPermissionsResult. Exception: {ex}");
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {                       
            Log.Debug(TAG, "Inside OnCreate.");

            // Only one instance is kept in the static field. A previous instance is disposed
            // before this one replaces it, so its receivers, views and services are released and
            // not left registered alongside the new ones.
            MainActivityInstance?.Dispose();
            MainActivityInstance = this;

            // The storage service is assigned before base.OnCreate, so anything the base class
            // reads during creation can already use it.
            this.LocalStorageService = new LocalStorageService(this);

            base.OnCreate(savedInstanceState);

            // This call is not awaited, so OnCreate returns before setup finishes. Exceptions
            // thrown inside the task are not observed here, and key events that arrive before
            // KeyboardService is assigned will throw and be caught in OnKeyDown or OnKeyUp.
            OnCreateAsync();
        }

        private async Task OnCreateAsync()
        {
            // Background setup has to complete before the UI pass, because InitializeLayouts and
            // the key handlers depend on services created there.
            await this.OnCreateOnBackgroundThread();
            this.OnCreateOnUIThread();
        }

        private async Task OnCreateOnBackgroundThread()
        {

            // Receivers are registered from this worker thread, and their handlers are attached
            // here too. The event wiring for alerts therefore exists before the views that
            // subscribe to SystemAlertsReceived are built.
            await Task.Factory.StartNew(() =>
            {                
                this.RegisterBroadcastReceivers();

                this.InitializeServicesOnBackgroundThread();

                //needs to be called on background thread because it performs additional setups like setting the background color blur listeners
                ThemeUtilities.OnActivityCreateSetTheme(this);
            });
        }

        protected override void OnCreateOnUIThread()
        {
            // Everything that touches views is marshalled to the UI thread, because the caller
            // resumes on the background task's thread.
            this.RunOnUiThread(() =>
            {
                base.OnCreateOnUIThread();

                base.FullScreenImmersive();
                // The content view has to be set before InitializeLayouts, since FindViewById
                // returns null until the layout is inflated.
                this.SetContentView(Layout.main_layout);
                this.InitializeLayouts();

                //needs to also be called from the UI thread because most of it required UI thread. It will do nothing if not applicable.
                this.PopulateLatestFeatureVersion();
                
                //needed to fix weird issue on API 28? clicking on homescreen while in app brought the user to the homescreen, but never back to wos
                StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());                
            });                      
        }        

        protected override void PopulateLatestFeatureVersion()
        {
            //get latest feature change
            LocalStorageService.FeatureVersion = 8;            
        }

        protected override void InitializeServicesOnBackgroundThread()
        {
            //Animations are required for dismissMenu 
            this.DefineAnimations();

            //Run some additional operations (for example, onPause needs to be called after OnCreate)
            base.InitializeServicesOnBackgroundThread();
            
            //Initialize external/system services. Billing will check for IAPs
            this.GooglePlayCoreService = new GooglePlayCoreService(this);

            //the following services are kept as static: this means they are created for the first time
            //and held in memory for the entire lifetime of the application. This allows faster load times
            //as long as we manage memory pressure properly. Please use caution when adding to this list.
            //App service and Lock Service are both unbound [not from an activity] so full deconstruction is impossible. 
            InitializeStaticServices();

            this.BillingService = new BillingService();
            this.KeyboardService = new KeyboardService(this);

            //Initialize system services
            this.StartSystemServices();
            
            //Check if there was a crash
            UnhandledExceptionHandler.CheckLastLoadCrashMessageAndAskEmailPermission();
        }

        private void InitializeStaticServices()
        {
            // Cached services are keyed by device size, so a size change gets its own AppService
            // and icon pack service, while reopening at the same size reuses the cached ones.
            int deviceSize = this.DeviceConstants.DeviceSize;
            
            //App Service - used for populating the app drawer
            if (!MainActivityBase.appServiceBaseCache.ContainsKey(deviceSize) || this.AppServiceNeedsDisposingBeforeRestart)
            {
                var appService = new AppService();
                MainActivityBase.appServiceBaseCache[deviceSize] = appService;
            }
            this.AppService = MainActivityBase.appServiceBaseCache[deviceSize];
            // Events are re-registered every time, because the cached service outlives the
            // activity that last registered them.
            this.AppService.RegisterOrUnRegisterEvents(true);

            
            //icon pack service - needs to be reinit on onStart because for some reason it is freed from memory 
            //on some phones when going to the settings. gets bound again but icon pack choice is not saved
            if (!MainActivityBase.iconPackServiceCache.ContainsKey(deviceSize) || this.IconPackServiceNeedsDisposingBeforeRestart)
            {
                var iconPackService = new WinXIconPackService();
                MainActivityBase.iconPackServiceCache[deviceSize] = iconPackService;
            }
            this.IconPackService = MainActivityBase.iconPackServiceCache[deviceSize];
            this.IconPackService.RegisterOrUnRegisterEvents(true);
        }

        private void StartSystemServices()
        {
            //start services
            try
            {                                
                //start notification listener service
                this.StartService(new Intent(this, typeof(LauncherNotificationListenerService)));
            }
            catch (System.Exception ex)
            {
                Log.Error(TAG, $"StartSystemServices. Exception: {ex}");
            }
            
        }
        
        protected override void InitializeLayouts()
        {
            // The desktop view is initialised before the taskbar, and WindowsManager is created
            // only after both exist. base.InitializeLayouts runs last so the base class sees
            // completed views.
            this.mainLayout = this.FindViewById<MainLayout>(R.main_layout);
            this.desktopView = this.FindViewById<DesktopView>(R.view_desktop);
            this.desktopView.Initialize();

            //WindowsManager
            this.WindowsTaskBarLayout = this.FindViewById<WindowsTaskBarLayout>(R.wintaskbar_layout);
            this.WindowsTaskBarLayout.Initialize(this);

            this.WindowsManagerBase = new WindowsManager(this);

            base.InitializeLayouts();
        }

        private void RegisterBroadcastReceivers()
        {
            // Each receiver is created once per activity instance but registered on every call.
            // Calling this twice without unregistering registers the same receiver twice and also
            // adds the alert handler twice.
            if (this.appChangeReceiver == null)
            {
                this.appChangeReceiver = new AppChangeReceiver();
            }
            this.RegisterReceiver(this.appChangeReceiver, this.appChangeReceiver.IntentFilter);

            if (this.AlertsReceiver == null)
            {
                this.AlertsReceiver = new SystemAlertsReceiver();
            }
            this.RegisterReceiver(this.AlertsReceiver, this.AlertsReceiver.IntentFilter);
            this.AlertsReceiver.SystemAlertsReceived += this.AlertsReceiver_SystemAlertsReceived;
        }

        private void AlertsReceiver_SystemAlertsReceived(object sender, SystemAlertsEventArgs e)
        {
            // Alerts are re-raised with the activity as the sender, so subscribers only depend on
            // this activity and not on the receiver instance.
            this.SystemAlertsReceived?.Invoke(this, e);
        }
        
        protected override void OnPause()
        {
            try
            {
                base.OnPause();                
                // Leaving the launcher triggers the taskbar's home-button action, so the launcher
                // comes back in that state. The null check covers a pause that happens before
                // layouts exist.
                this.WindowsTaskBarLayout?.OnHomeButtonClick();
            }
            catch (System.Exception ex)
            {
                Log.Error(TAG, $"OnPause. Exception: {ex}");
            }
                     
        }
        
        protected override void OnDestroy()
        {
            // Receivers are unregistered before the views are disposed, so no broadcast reaches a
            // disposed view.
            this.UnregisterBroadcastReceivers();
            this.DisposeAllViews();
            base.OnDestroy();
        }
        
        // Base is not called, so the framework does not restore saved view state.
        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {                        
            //Do not use data from default on restore, as this can cause a crash on low ram phones
            //Data is unpersisted temporarily, so it doesnt make sense to call it every time user 
            //navigates within an app!   
        }

        #endregion

        #region [Unregister events]
        private void UnregisterBroadcastReceivers()
        {
            Log.Info(TAG, $"Inside UnregisterBroadcastReceivers");
            //unregister receiver
            try
            {
                // Each step has its own try block so that one failure, such as a receiver that was
                // never registered, does not stop the remaining steps.
                this.UnregisterReceiver(this.appChangeReceiver);
            }
            catch
            {
            }

            //unregister receiver
            try
            {
                this.UnregisterReceiver(this.AlertsReceiver);
            }
            catch
            {
            }

            try
            {
                this.LauncherWifiService.Unregister();
            }
            catch
            {
            }

            //notification listener service - stop
            try
            {                
                this.StopService(new Intent(this, typeof(LauncherNotificationListenerService)));
            }
            catch
            {
            }
        }

        protected override void DisposeAllServices()
        {
            Log.Info(TAG, $"Inside DisposeAllServices");
            
            try
            {
                
                //dispose services
                base.DisposeAllServices();

                this.GooglePlayCoreService?.Dispose();
                this.GooglePlayCoreService = null;

                
                // All outside subscribers are cleared first, then the activity's own handler is
                // detached from the receiver, so nothing is invoked on released objects.
                this.SystemAlertsReceived = null;
                if (this.AlertsReceiver != null)
                {
                    this.AlertsReceiver.SystemAlertsReceived -= this.AlertsReceiver_SystemAlertsReceived;
                }
                this.AlertsReceiver?.Dispose();
                this.AlertsReceiver = null;


                this.KeyboardService?.Dispose();
                this.KeyboardService = null;
            }
            catch (System.Exception ex)
            {
                Log.Error(TAG, $"DisposeAllServices Exception: {ex}");
            }
        }

        protected override void DisposeAllViews()
        {
            try
            {
                //dispose views
                Log.Info(TAG, "Inside DisposeAllViews");

                //if wintaskbar menu is open - close it
                IconizedMenu.DismissCurrentMenu();
                // The desktop is shown before the dynamic views are torn down, which resets window
                // state while the views still exist.
                this.WindowsManagerBase?.ShowDesktop(false, false);

                // Each dynamic view is detached from its parent before it is disposed, so the view
                // tree holds no reference to a disposed object. Ids that are not present are
                // skipped.
                foreach (int dynamicViewId in Utilities.DynamicViewsList)
                {
                    var dynamicView = this.FindViewById<DynamicViewLayoutBase>(dynamicViewId);
                    if (dynamicView != null)
                    {
                        IViewParent dynamicViewParent = dynamicView.Parent;
                        if (dynamicViewParent != null)
                        {
                            ((ViewGroup)dynamicViewParent).RemoveView(dynamicView);
                        }
                        dynamicView.Dispose();
                        dynamicView = null;
                    }
                }

                // The taskbar is removed from its parent before Dispose for the same reason as the
                // dynamic views.
                if (this.WindowsTaskBarLayout != null)
                {
                    IViewParent wintaskbarParent = this.WindowsTaskBarLayout.Parent;
                    if (wintaskbarParent != null)
                    {
                        ((ViewGroup)wintaskbarParent).RemoveView(this.WindowsTaskBarLayout);
                    }
                }               
                this.WindowsTaskBarLayout?.Dispose();
                this.WindowsTaskBarLayout = null;

                base.DisposeAllViews();

                //Dispose of the main layout after all the views inside it
                this.desktopView?.Dispose();
                this.mainLayout?.Dispose();
                this.mainLayout = null;
                
            }
            catch (System.Exception ex)
            {
                Log.Info(TAG, $"DisposeAllViews Exception: {ex}");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Log.Info(TAG, "Inside Dispose");

                // Receivers and views are only released here when the activity was not already
                // destroyed, since OnDestroy has already done this and would otherwise do it
                // twice. Services are always disposed.
                if (!this.isDestroyed)
                {
                    this.UnregisterBroadcastReceivers();
                    this.DisposeAllViews();
                }

                this.DisposeAllServices();
            }
            
            base.Dispose(disposing);
        }
        #endregion
    }
}
