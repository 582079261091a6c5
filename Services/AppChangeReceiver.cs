/*
 * Listens for app install, removal and change broadcasts. It has the main activity's app service
 * reload its app list, then report the affected package.
 */
using Android.Content;
using Com.TalmeRex.Launcher.WinX.Views;

namespace Com.TalmeRex.Launcher.WinX.Services
{
    public class AppChangeReceiver : BroadcastReceiver
    {
        public IntentFilter IntentFilter { get; private set; }

        public AppChangeReceiver()
        {
            // Package broadcasts carry a package URI as their data, so without the scheme added
            // below the filter would match none of them.
            IntentFilter = new IntentFilter();
            IntentFilter.AddAction(Intent.ActionPackageAdded);
            IntentFilter.AddAction(Intent.ActionPackageRemoved);
            IntentFilter.AddAction(Intent.ActionPackageChanged);
            IntentFilter.AddDataScheme("package"); // Notice the package schema
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // The cast needs the receiver to be registered on MainActivity; any other context
            // throws InvalidCastException.
            MainActivity mainActivity = (MainActivity)context;
            mainActivity.AppService.LoadApps();
            // For data "package:com.example.app" the scheme-specific part is "com.example.app". A
            // changed package only triggers the reload above.
            var packageName = intent.Data.SchemeSpecificPart;
            if (intent.Action == Intent.ActionPackageAdded)
            {
                mainActivity.AppService.AppInstalled(packageName);
            }
            else if (intent.Action == Intent.ActionPackageRemoved)
            {
                mainActivity.AppService.AppUnstalled(packageName);
            }
            // The taskbar (MainActivity.WindowsTaskBarLayout) and the desktop follow the
            // AppService events that AppInstalled and AppUnstalled raise.
        }
    }
}
