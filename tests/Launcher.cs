// The phone of one test: a device folder of its own in a temp folder, the launcher started on it
// through MainActivity, and the [activity] and [toast] lines it prints.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Runtime;
using Android.Views;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Com.TalmeRex.Launcher.WinX.Tests
{
    internal sealed class Launcher : IDisposable
    {
        private const string DeviceJson = """
            { "apps": [ { "package": "com.example.browser", "activity": "com.example.browser.Main", "label": "Browser" },
                        { "package": "com.example.mail", "activity": "com.example.mail.Inbox", "label": "Mail" },
                        { "package": "com.example.camera", "activity": "com.example.camera.Camera", "label": "Camera" },
                        { "package": "com.example.notes", "activity": "com.example.notes.Notes", "label": "Notes" } ],
              "defaultHome": "com.TalmeRex.Launcher.WinX" }
            """;

        private readonly string folder = Directory.CreateTempSubdirectory("winx-test-").FullName;
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter console = Console.Out;

        public Launcher()
        {
            File.WriteAllText(Path.Combine(folder, "device.json"), DeviceJson);
            Console.SetOut(output);
            Start();
        }

        public MainActivity Activity => (MainActivity)Phone.Activity;

        public string Storage => Device.StorageFolder;

        /// <summary>What the phone printed since the last call, once it is idle.</summary>
        public string TakeOutput()
        {
            Phone.Idle();
            lock (Console.Out)
            {
                var text = output.ToString();
                output.GetStringBuilder().Clear();
                return text;
            }
        }

        /// <summary>Quits and starts again as a new process would: the services MainActivity caches are let go.</summary>
        public void Restart()
        {
            Quit();
            Start();
        }

        /// <summary>Starts the launcher as a new process: the notifications an earlier one collected are gone.</summary>
        private void Start()
        {
            typeof(Services.NotificationSerializableData).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Phone.Start(folder, typeof(MainActivity));
        }

        private void Quit()
        {
            Phone.Run(() =>
            {
                Activity.AppServiceNeedsDisposingBeforeRestart = true;
                Activity.IconPackServiceNeedsDisposingBeforeRestart = true;
            });
            Phone.Quit();
        }

        /// <summary>The target of the first visible view with this id inside the view with the container id.</summary>
        public static string Within(string container, string id)
        {
            var outer = Screen.Find("@id/" + container);
            for (int n = 1; ; n++)
            {
                var view = Screen.Find($"@id/{id}#{n}");
                for (var v = view; v != null; v = v.Parent as View)
                    if (v == outer) return $"@id/{id}#{n}";
            }
        }

        public static bool Shows(string target)
        {
            Phone.Idle();
            try { return Screen.Find(target) != null; }
            catch (InvalidOperationException) { return false; }
        }

        /// <summary>The texts shown inside the view with this id, once the phone is idle.</summary>
        public static string[] Texts(string container)
        {
            Phone.Idle();
            var view = Screen.Find("@id/" + container);
            return Phone.Run(() => Shown(view).OfType<Android.Widget.TextView>().Where(t => !string.IsNullOrEmpty(t.Text)).Select(t => t.Text).ToArray());
        }

        private static System.Collections.Generic.IEnumerable<View> Shown(View view) => view.Visibility != ViewStates.Visible ? Enumerable.Empty<View>()
            : new[] { view }.Concat(Enumerable.Range(0, (view as ViewGroup)?.ChildCount ?? 0).SelectMany(i => Shown(((ViewGroup)view).GetChildAt(i))));

        public void Dispose()
        {
            try { Quit(); }
            finally
            {
                Console.SetOut(console);
                Directory.Delete(folder, true);
            }
        }
    }
}
