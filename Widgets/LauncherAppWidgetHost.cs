/*
 * Hosts third-party app widgets for the launcher and runs the flows that add one. A flow allocates
 * an id, binds it directly when allowed or asks the user through the bind activity, optionally
 * runs the widget's configure activity, then hands the id to AppService.AddAppWidgetToDesktopView.
 * The picker flow starts from SelectWidgetUsingAndroidDefaultDialog. Every activity result comes
 * back through MainActivityBase.ActivityResultCalled into one handler, which uses pendingWidgetId
 * to know which id to free on cancel, so only one flow is tracked at a time. Widgets are also
 * named by "id#package" strings that map back to their ids.
 */
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.Core.Content;
using Com.TalmeRex.Launcher.WinX.Api;
using Com.TalmeRex.Launcher.WinX.Data.App;
using Com.TalmeRex.Launcher.WinX.Utility;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Com.TalmeRex.Launcher.WinX.Widgets
{
    public class LauncherAppWidgetHost : AppWidgetHost
    {
        private static readonly string TAG = $"TalmeRexWinX_{typeof(LauncherAppWidgetHost).Name}";

        /// <summary>
        /// Holds at most one entry, because CheckWidgetBindPermission clears it before adding. So
        /// only the widget awaiting bind permission can be found by AddWidget(Intent).
        /// </summary>
        private Dictionary<int, LauncherAppWidgetInfo> widgetInfoTempStorage;
        private AppWidgetManager appWidgetManager;
        /// <summary>
        /// The id that the pick, bind or configure flow now open was started with; a cancelled
        /// flow frees it.
        /// </summary>
        private int pendingWidgetId = -1;
        /// <summary>
        /// Every use goes through the static instance rather than the Context given to the
        /// constructor. The host must therefore be created after MainActivityBase sets it, as
        /// OnCreate does before InitializeServices.
        /// </summary>
        private MainActivityBase MainActivity => MainActivityBase.MainActivityInstance;

        /// <summary>
        /// Subscribes to activity results for the lifetime of the host; Dispose removes the
        /// handler.
        /// </summary>
        public LauncherAppWidgetHost(Context context, int hostId) : base(context, hostId)
        {
            appWidgetManager = AppWidgetManager.GetInstance(MainActivity);
            widgetInfoTempStorage = new Dictionary<int, LauncherAppWidgetInfo>();
            MainActivity.ActivityResultCalled += MainActivity_ActivityResultCalled;
        }

        protected LauncherAppWidgetHost(nint javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Turns an "id#package" key into its id and asks the base host for a view. The base calls
        /// OnCreateView, which returns a LauncherAppWidgetHostView, so the cast holds.
        /// </summary>
        public LauncherAppWidgetHostView CreateView(string packageName)
        {
            Log.Info(TAG, $"{nameof(CreateView)}");
            int widgetId = GetWidgetIdFromPackageName(packageName);

            AppWidgetProviderInfo appWidget = appWidgetManager.GetAppWidgetInfo(widgetId);
            return (LauncherAppWidgetHostView)base.CreateView(MainActivity.ApplicationContext, widgetId, appWidget);
        }

        public LauncherAppWidgetInfo GetWidgetInfoFromCache(int widgetId)
        {
            if (widgetInfoTempStorage.ContainsKey(widgetId))
            {
                return widgetInfoTempStorage[widgetId];
            }
            return null;
        }

        /// <summary>
        /// Returns false without asking the manager when the info or its provider is null.
        /// Otherwise Android binds silently only if the launcher already has bind permission. No
        /// options bundle is passed.
        /// </summary>
        public bool BindAppWidgetIdIfAllowed(int widgetId, LauncherAppWidgetInfo widgetInfo)
        {
            return widgetInfo != null && widgetInfo.AppWidgetProviderInfo.Provider != null && appWidgetManager.BindAppWidgetIdIfAllowed(widgetId, widgetInfo.AppWidgetProviderInfo.Profile, widgetInfo.AppWidgetProviderInfo.Provider, null);
        }

        public IList<AppWidgetProviderInfo> GetInstalledProviders()
        {
            return appWidgetManager.InstalledProviders;
        }

        /// <summary>
        /// Caches the info under the id, records the id as pending, and opens the system bind
        /// dialog. A granted result reaches AddWidget(Intent) through the handler; a refusal frees
        /// the id. No error report is sent if the dialog cannot open.
        /// </summary>
        public void CheckWidgetBindPermission(int widgetId, LauncherAppWidgetInfo widgetInfo)
        {
            widgetInfoTempStorage.Clear();
            widgetInfoTempStorage.Add(widgetId, widgetInfo);
            pendingWidgetId = widgetId;
            Intent intent = new Intent(AppWidgetManager.ActionAppwidgetBind);

            intent.PutExtra(AppWidgetManager.ExtraAppwidgetId, widgetId);
            intent.PutExtra(AppWidgetManager.ExtraAppwidgetProvider, widgetInfo.AppWidgetProviderInfo.Provider);
            MainActivity.TryStartActivityForResult(intent, ActivityRequestCodes.REQUEST_BIND_APPWIDGET, Resource.String.quick_action_errorMessage, string.Empty, false);
        }

        public AppWidgetProviderInfo GetAppWidgetInfo(int widgetId)
        {
            return appWidgetManager.GetAppWidgetInfo(widgetId);
        }

        public void SelectWidgetUsingAndroidDefaultDialog()
        {
            // The picker fills this id with the chosen widget. The handler frees it when the
            // result arrives, whether the pick was cancelled or not.
            var pickWidgetId = AllocateAppWidgetId();
            pendingWidgetId = pickWidgetId;
            Intent pickIntent = new Intent(AppWidgetManager.ActionAppwidgetPick);
            pickIntent.PutExtra(AppWidgetManager.ExtraAppwidgetId, pickWidgetId);
            //This fixes Exception related to samsung bixby widget selection bug.
            AddEmptyData(pickIntent);
            MainActivity.TryStartActivityForResult(pickIntent, ActivityRequestCodes.PICK_APPWIDGET, Resource.String.quick_action_errorMessage, string.Empty, false);
        }

        private void AddEmptyData(Intent pickIntent)
        {
            var customInfo = new List<IParcelable>();
            pickIntent.PutParcelableArrayListExtra(AppWidgetManager.ExtraCustomInfo, customInfo);
            var customExtras = new List<IParcelable>();
            pickIntent.PutParcelableArrayListExtra(AppWidgetManager.ExtraCustomExtras, customExtras);
        }

        /// <summary>
        /// The id that the user allowed to bind is placed (or configured first).
        /// </summary>
        public void AddWidget(Intent data)
        {
            // A missing extra gives -1, and an id with no cached info places nothing.
            var widgetId = data.Extras.GetInt(AppWidgetManager.ExtraAppwidgetId, -1);
            LauncherAppWidgetInfo launcherAppWidgetInfo = GetWidgetInfoFromCache(widgetId);
            if (launcherAppWidgetInfo != null)
            {
                AddAppWidget(widgetId, launcherAppWidgetInfo);
            }
        }

        public void AddPickedWidget(Intent data)
        {
            int widgetId = data.Extras.GetInt(AppWidgetManager.ExtraAppwidgetId, -1);
            var appWidget = GetAppWidgetInfo(widgetId);
            // Wraps the picked provider and goes through AddWidget(info), which allocates a fresh
            // id and may start the bind flow again.
            var launcherAppWidgetInfo = new LauncherAppWidgetInfo(MainActivity, appWidget);
            AddWidget(launcherAppWidgetInfo);
        }

        /// <summary>
        /// Tries a silent bind on a new id and opens the bind dialog if it is refused. Null info
        /// returns at once. Any exception is swallowed, which can leave an allocated id unplaced.
        /// </summary>
        public void AddWidget(LauncherAppWidgetInfo widgetProviderInfo)
        {
            try
            {
                if (widgetProviderInfo == null)
                {
                    return;
                }
                var widgetId = AllocateAppWidgetId();
                if (BindAppWidgetIdIfAllowed(widgetId, widgetProviderInfo))
                {
                    AddAppWidget(widgetId, widgetProviderInfo);
                }
                else
                {
                    CheckWidgetBindPermission(widgetId, widgetProviderInfo);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Does nothing when the provider cannot be found or has no configure activity.
        /// pendingWidgetId is set before launching so a cancelled configuration frees the id. The
        /// result returns with CONFIGURE_APPWIDGET, and a failed launch is reported.
        /// </summary>
        private void ConfigureAppWidget(int widgetId)
        {
            Log.Info(TAG, $"Inside {nameof(ConfigureAppWidget)}");
            AppWidgetProviderInfo appWidget = appWidgetManager.GetAppWidgetInfo(widgetId);
            if (appWidget != null && appWidget.Configure != null)
            {
                Intent intent = new Intent(AppWidgetManager.ActionAppwidgetConfigure);
                intent.SetComponent(appWidget.Configure);
                intent.PutExtra(AppWidgetManager.ExtraAppwidgetId, widgetId);

                try
                {
                    pendingWidgetId = widgetId;
                    StartAppWidgetConfigureActivityForResult(MainActivity, widgetId, 0, ActivityRequestCodes.CONFIGURE_APPWIDGET, null);
                }
                catch (Exception ex)
                {
                    Log.Error(TAG, $"{nameof(ConfigureAppWidget)}: Exception: {ex}");
                    BaseUtilities.SendEmailForBenignException(MainActivity, ex, $"host.{nameof(ConfigureAppWidget)}");
                }
            }
        }

        /// <summary>
        /// Widgets with a configure activity are placed only after configuration succeeds; all
        /// others are placed at once.
        /// </summary>
        private void AddAppWidget(int widgetId, LauncherAppWidgetInfo widgetInfo)
        {
            if (widgetInfo.AppWidgetProviderInfo.Configure != null)
            {
                ConfigureAppWidget(widgetId);
            }
            else
            {
                MainActivity.AppService.AddAppWidgetToDesktopView(widgetId);
            }
        }

        /// <summary>
        /// The results of the flows started here: a configured widget (900) is placed, a bound id
        /// (1300) is placed or configured, a picked widget (600) is bound and placed; a cancelled
        /// flow frees its id.
        /// </summary>
        private void MainActivity_ActivityResultCalled(object sender, ActivityResultEventArgs e)
        {
            try
            {
                // Results with any other request code are left to other subscribers and do not
                // touch pendingWidgetId.
                if (e.RequestCode != ActivityRequestCodes.CONFIGURE_APPWIDGET && e.RequestCode != ActivityRequestCodes.REQUEST_BIND_APPWIDGET
                    && e.RequestCode != ActivityRequestCodes.PICK_APPWIDGET)
                {
                    return;
                }

                // The pending id is read and reset before dispatch, because AddPickedWidget can
                // start a new bind flow that sets its own pending id. For example, with picker id
                // 7 and a refused silent bind for new id 8, pending becomes 8 and 7 is deleted.
                var widgetId = pendingWidgetId;
                pendingWidgetId = -1;
                if (e.ResultCode != Android.App.Result.Ok || e.Data == null)
                {
                    DeleteAppWidgetId(widgetId);
                    return;
                }

                switch (e.RequestCode)
                {
                    case ActivityRequestCodes.CONFIGURE_APPWIDGET:
                        // Uses the id from the result extras, falling back to the pending id.
                        MainActivity.AppService.AddAppWidgetToDesktopView(e.Data.Extras.GetInt(AppWidgetManager.ExtraAppwidgetId, widgetId));
                        break;
                    case ActivityRequestCodes.REQUEST_BIND_APPWIDGET:
                        AddWidget(e.Data);
                        break;
                    case ActivityRequestCodes.PICK_APPWIDGET:
                        // The picked widget gets an id of its own; the picker's id is freed.
                        AddPickedWidget(e.Data);
                        DeleteAppWidgetId(widgetId);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so a failure after the reset above leaves that id
                // allocated.
                Log.Error(TAG, $"{nameof(MainActivity_ActivityResultCalled)}: Exception: {ex}");
            }
        }

        /// <summary>
        /// Called by AppWidgetHost for every AppWidget in list of listening widgets.
        /// </summary>
        protected override AppWidgetHostView OnCreateView(Context context, int appWidgetId, AppWidgetProviderInfo appWidget)
        {
            // Each view fills its parent in both directions, using Material AppBarLayout layout
            // params.
            LauncherAppWidgetHostView launcherAppWidgetHostView = new LauncherAppWidgetHostView(context)
            {
                LayoutParameters = new Google.Android.Material.AppBar.AppBarLayout.LayoutParams(
                    Android.Views.ViewGroup.LayoutParams.MatchParent,
                    Android.Views.ViewGroup.LayoutParams.MatchParent)
            };
            launcherAppWidgetHostView.SetAppWidget(appWidgetId, appWidget);
            return launcherAppWidgetHostView;
        }

        protected override void OnProviderChanged(int appWidgetId, AppWidgetProviderInfo appWidget)
        {
            //This run into one exception from google without this try catch. Not sure on this to be honest.
            try
            {
                base.OnProviderChanged(appWidgetId, appWidget);
            }
            catch (Exception ex)
            {
                // Failures in the base update are reported but not rethrown.
                BaseUtilities.SendEmailForBenignException(MainActivity, ex, $"host.{nameof(OnProviderChanged)}");
            }
        }

        //This is mapping between unique IDs and source packages which are used throughout the app
        public string GetWidgetPackageName(int appWidgetId)
        {
            // For example, id 42 with a provider in package com.example.clock gives
            // "42#com.example.clock". An unknown provider, or any exception, gives just "42".
            try
            {
                AppWidgetProviderInfo appWidget = GetAppWidgetInfo(appWidgetId);
                if (appWidget != null && appWidget.Provider != null)
                {
                    return $"{appWidgetId}#{appWidget.Provider.PackageName}";
                }
            }
            catch
            {

            }
            return $"{appWidgetId}";
        }

        /// <summary>
        /// Inverse of GetWidgetPackageName: the text before the first '#' is parsed, so
        /// "42#com.example.clock" and "42" both give 42. Null or empty gives -1, and a non-numeric
        /// prefix makes int.Parse throw.
        /// </summary>
        public int GetWidgetIdFromPackageName(string appWidgetPackageName)
        {
            if(!string.IsNullOrEmpty(appWidgetPackageName))
            {
                string[] widgetDetails = appWidgetPackageName.Split("#");
                if (widgetDetails.Length > 0)
                {
                    return int.Parse(widgetDetails[0]);
                }
            }
            return -1;
        }

        /// <summary>
        /// Unsubscribes from activity results, stops listening and disposes the manager before the
        /// base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Android.Util.Log.Debug(TAG, "Disposing");
                if (MainActivity != null)
                {
                    MainActivity.ActivityResultCalled -= MainActivity_ActivityResultCalled;
                }
                StopListening();
                appWidgetManager.Dispose();
                Android.Util.Log.Debug(TAG, "Disposed");
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Exceptions from the platform call are swallowed, so OnStart, OnStop and Dispose can call
        /// these without guarding.
        /// </summary>
        public override void StartListening()
        {
            try
            {
                base.StartListening();
            }
            catch
            {

            }
        }

        public override void StopListening()
        {
            try
            {
                base.StopListening();
            }
            catch
            {

            }
        }
    }
}
