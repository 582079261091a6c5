// The phone: starts the launcher's activity marked MainLauncher on the stand-in runtime, then
// reads commands from standard input, one a line (README lists them).
using System;
using System.Linq;
using System.Reflection;
using Android.Runtime;

// The first argument, if given, names the device folder; otherwise example/device is used.
var folder = args.Length > 0 ? args[0] : "example/device";
var app = Assembly.Load("ComTalmeRexLauncherWinX");
// First throws InvalidOperationException if no activity is marked MainLauncher; this is outside
// the command loop's try, so the program stops.
var activity = app.GetTypes().First(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
Phone.Start(folder, activity);

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = Split(line);
    // Blank or all-space lines give no words and are skipped.
    if (words.Length == 0) continue;
    try
    {
        switch (words[0])
        {
            case "dump": Console.WriteLine(Screen.Dump()); break;
            case "tap": Screen.Tap(words[1]); break;
            case "longpress": Screen.LongPress(words[1]); break;
            case "hover": Screen.Hover(words[1]); break;
            // Words after the target are joined with spaces, then the outer quotes are trimmed, so
            // type search "hello world" types hello world.
            case "type": Screen.Type(words[1], string.Join(" ", words.Skip(2)).Trim('"')); break;
            case "enter": Screen.Enter(words[1]); break;
            case "check": Screen.Check(words[1], words[2] == "on"); break;
            case "seek": Screen.Seek(words[1], int.Parse(words[2])); break;
            case "select": Screen.Select(words[1], int.Parse(words[2])); break;
            case "drag": Screen.Drag(words[1], words[2]); break;
            case "swipe": Screen.Swipe(words[1], words[2]); break;
            // ctrl and mouse count as flags wherever they appear on the line.
            case "key": Phone.Key(Enum.Parse<Android.Views.Keycode>(words[1], true), words.Contains("ctrl"), words.Contains("mouse")); break;
            case "back": Phone.Back(); break;
            case "home": Phone.Home(); break;
            case "install": Phone.Install(words[1], words[2]); break;
            case "uninstall": Phone.Uninstall(words[1]); break;
            case "notify": Phone.Notify(words[1], words[2], words[3]); break;
            case "unnotify": Phone.Unnotify(words[1]); break;
            case "result": Phone.Result(int.Parse(words[1]), words[2] == "ok"); break;
            case "wait": Phone.Wait(int.Parse(words[1])); break;
            // Returns here, so the Phone.Quit after the loop runs only when input ends.
            case "quit": Phone.Quit(); return;
            default: Console.Error.WriteLine($"unknown command: {words[0]}"); break;
        }
        // Runs after every command, including an unknown one.
        Phone.Idle();
    }
    catch (Exception exception) when (exception is IndexOutOfRangeException or FormatException or ArgumentException or InvalidOperationException)
    {
        Console.Error.WriteLine($"{line}: {exception.Message}");
    }
}
Phone.Quit();

// Words split on spaces; "quoted text" stays one word, quotes kept (a target by its text).
static string[] Split(string line) =>
    System.Text.RegularExpressions.Regex.Matches(line, "\"[^\"]*\"|\\S+").Select(m => m.Value).ToArray();
