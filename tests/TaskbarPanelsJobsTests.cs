/*
 * Drives the taskbar's panels the way a user would: most tests seed the device JSON with battery,
 * audio, telephony, contacts or Wi-Fi state, tap a taskbar button to open a panel, and check
 * either the panel's texts or what the launcher changed on the device. Output is taken once before
 * an action and again after it, and the assert reads the second result. Phone.Wait is used after
 * notifications are posted or removed, before the panel or badges are read.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Android.Runtime;
using Android.Widget;
using Xunit;

namespace Com.TalmeRex.Launcher.WinX.Tests
{
    /// <summary>The taskbar's panels, opened from their buttons through MainActivity on the stand-in phone.</summary>
    public class TaskbarPanelsJobsTests
    {
        /// <summary>
        /// Idles before reading so the text reflects the last tap; the target must resolve to a
        /// TextView or the cast throws.
        /// </summary>
        private static string Text(string target)
        {
            Phone.Idle();
            return Phone.Run(() => ((TextView)Screen.Find(target)).Text);
        }

        [Fact]
        public void TheBatteryPanelShowsTheLevelAndCharging()
        {
            using var phone = new Launcher();
            Device.Json["battery"] = JsonNode.Parse("""{ "level": 42, "charging": true }""");
            Screen.Tap("@id/batteryButton");
            // Expected: the charging glyph, the level from the JSON with a percent sign, then the
            // charging word.
            Assert.Equal(new[] { phone.Activity.GetString(Resource.String.icon_battery_charging), "42%", "Charging" }, Launcher.Texts("batteryView"));
        }

        [Fact]
        public void AVolumeSeekBarSetsItsStreamAndTheRingerButtonStepsTheMode()
        {
            using var phone = new Launcher();
            Screen.Tap("@id/volumeButton");
            // Seek bar #3 is the media stream, so moving it to 9 must set the Media volume to 9.
            Screen.Seek("@id/volumeSeekBar#3", 9);
            Assert.Equal(9, Phone.Run(() => phone.Activity.LauncherAudioService.GetVolume(Utility.AudioType.Media)));
            Screen.Tap("@id/ringerModeButton");
            Assert.EndsWith("Vibrate", Text("@id/ringerModeButton"));
            Assert.Equal(Android.Media.RingerMode.Vibrate, phone.Activity.LauncherAudioService.RingerMode);

            // Tapping the volume button twice closes and reopens the panel; the reopened bar must
            // still show 9, so the level is not lost with the panel.
            Screen.Tap("@id/volumeButton");
            Screen.Tap("@id/volumeButton");
            Assert.Equal(9, Phone.Run(() => ((SeekBar)Screen.Find("@id/volumeSeekBar#3")).Progress));
        }

        [Fact]
        public void SilentModeWaitsForDoNotDisturbAccess()
        {
            using var phone = new Launcher();
            Device.Json["audio"] = JsonNode.Parse("""{ "ringerMode": 1 }""");
            phone.TakeOutput();
            Screen.Tap("@id/volumeButton");
            // Stepping the ringer from the seeded mode needs Do Not Disturb access, so the
            // launcher opens the notification policy access settings instead and the mode stays
            // Vibrate.
            Screen.Tap("@id/ringerModeButton");
            Assert.Contains("[activity] android.settings.NOTIFICATION_POLICY_ACCESS_SETTINGS", phone.TakeOutput());
            Assert.Equal(Android.Media.RingerMode.Vibrate, phone.Activity.LauncherAudioService.RingerMode);
        }

        [Fact]
        public void TheCellPanelShowsCarrierSignalCallStateAndRoaming()
        {
            using var phone = new Launcher();
            Device.Json["features"] = new JsonArray("android.hardware.telephony");
            Device.Json["telephony"] = JsonNode.Parse("""{ "operator": "Carrier", "signalLevel": 3 }""");
            // The telephone service hears the signal when the launcher starts.
            System.IO.File.WriteAllText(System.IO.Path.Combine(Device.Folder, "device.json"), Device.Json.ToJsonString());
            // A new launcher reads the file written above; the setting is then turned on so the
            // cell button can be tapped.
            phone.Restart();
            Phone.Run(() => phone.Activity.LauncherSettings.UpdateShowCellSignalButtonSetting(true));
            Screen.Tap("@id/cellSignalButton");
            // signalLevel 3 in the JSON is shown as Three bars.
            Assert.Equal(new[] { "Carrier", "Three bars", "Idle", "Not roaming" }, Launcher.Texts("cellSignalView"));
        }

        [Fact]
        public void TheContactsPanelListsTheContactsAndItsFavourites()
        {
            using var phone = new Launcher();
            Device.Json["contacts"] = JsonNode.Parse("""[ { "id": 1, "lookup": "ann", "name": "Ann", "starred": 1 }, { "id": 2, "lookup": "bob", "name": "Bob", "starred": 0 } ]""");
            Screen.Tap("@id/contactsButton");
            // Contacts appear under letter headers, A before Ann and B before Bob, after the mode
            // title.
            Assert.Equal(new[] { "All contacts", "A", "Ann", "B", "Bob" }, Launcher.Texts("contactsView"));
            phone.TakeOutput();
            Screen.Tap("\"Bob\"");
            // The view URI is built from the contact's lookup key and id, here bob and 2.
            Assert.Contains("[activity] android.intent.action.VIEW content://com.android.contacts/contacts/lookup/bob/2", phone.TakeOutput());

            Screen.Tap("@id/contactsDisplayFlagButton");
            // The flag button switches to favourites, so only the starred Ann remains under A.
            Assert.Equal(new[] { "Favourites", "A", "Ann" }, Launcher.Texts("contactsView"));
            Screen.LongPress("\"Ann\"");
            Screen.Tap("\"Remove from favourites\"");
            Assert.Equal(new[] { "Favourites" }, Launcher.Texts("contactsView"));
            // Removing the favourite writes starred 0 back into the device's contact data, not
            // only into the list.
            Assert.Equal(0, (int)Device.Json["contacts"][0]["starred"]);
        }

        [Fact]
        public void TheDateTimePanelShowsTheDate()
        {
            using var phone = new Launcher();
            Screen.Tap("@id/dateTimeButton");
            var today = DateTime.Now;
            var numbers = System.Text.RegularExpressions.Regex.Matches(Text("@id/dateTimeView_date"), @"\d+").Select(m => int.Parse(m.Value));
            // Day, month and year are compared as sorted numbers, so the check holds whatever
            // order the date format puts them in.
            Assert.Equal(new[] { today.Day, today.Month, today.Year }.OrderBy(n => n), numbers.OrderBy(n => n));
        }

        [Fact]
        public void TheQuickActionPanelListsNotificationsMarksThemReadAndRunsItsActions()
        {
            using var phone = new Launcher();
            Phone.Notify("com.example.mail", "Hello", "Lunch?");
            Phone.Wait(3000);
            string Glyph() => Text("@id/quickActionOptionsButton");
            // An unread notification switches the button glyph to the unread variant; opening the
            // panel marks them read and switches it back.
            Assert.Equal(phone.Activity.GetString(Resource.String.winx_notification_center_with_unread), Glyph());

            Screen.Tap("@id/quickActionOptionsButton");
            Assert.Equal(new[] { "Hello", "Lunch?", phone.Activity.GetString(Resource.String.notification_clear) }, Launcher.Texts("notificationsContainer"));
            Assert.Equal(phone.Activity.GetString(Resource.String.winx_notification_center), Glyph());
            Assert.False(phone.Activity.NotificationDataList.UnreadNotifications);
            phone.TakeOutput();
            Screen.Tap("@id/notificationTitle");
            Assert.Contains("[activity] android.intent.action.MAIN com.example.mail/com.example.mail.Inbox", phone.TakeOutput());

            // API level 28 and write-settings permission are set before tapping Wi-Fi, after which
            // Wi-Fi is expected off.
            Device.Json["sdk"] = 28;
            Device.Json["canWriteSettings"] = true;
            Screen.Tap("@id/quickActionOptionsButton");
            Screen.Tap("\"Wi-Fi\"");
            Assert.False(phone.Activity.LauncherWifiService.IsWifiOn());
        }

        [Fact]
        public void TheTorchAndRotationActionsToggleWhatTheDeviceKeeps()
        {
            using var phone = new Launcher();
            Device.Json["canWriteSettings"] = true;
            Screen.Tap("@id/quickActionOptionsButton");
            Screen.Tap("\"Flashlight\"");
            Screen.Tap("\"Rotation lock\"");
            Phone.Idle();
            Assert.True((bool)Device.Json["torch"]);
            // The rotation setting is kept as the string "1" or "0" in system settings, so strings
            // are compared.
            Assert.Equal("1", (string)Device.Json["settings"]["system"]["accelerometer_rotation"]);
            Screen.Tap("\"Flashlight\"");
            Screen.Tap("\"Rotation lock\"");
            Phone.Idle();
            Assert.False((bool)Device.Json["torch"]);
            Assert.Equal("0", (string)Device.Json["settings"]["system"]["accelerometer_rotation"]);
        }

        [Fact]
        public void ClearingANotificationRemovesItFromThePanelAndItsBadges()
        {
            using var phone = new Launcher();
            Screen.Tap("@id/windowsFontIconButton");
            Phone.Notify("com.example.mail", "Hello", "Lunch?");
            Phone.Wait(3000);
            // The start menu is opened first so Mail's tile and its badge are on screen.
            Assert.True(Launcher.Shows("@id/badgeTextView"));

            Phone.Unnotify("com.example.mail");
            Phone.Wait(3000);
            Assert.False(Launcher.Shows("@id/badgeTextView"));

            Phone.Notify("com.example.mail", "Again", "Later");
            Phone.Wait(3000);
            Screen.Tap("@id/quickActionOptionsButton");
            Screen.Tap("@id/notificationClearButton");
            Phone.Wait(3000);
            Assert.Empty(Launcher.Texts("notificationsContainer"));
            // Clearing from the panel empties the list and brings Mail's badge count to 0.
            Assert.Equal(0, phone.Activity.NotificationDataList.GetBadgeCount("com.example.mail"));
        }

        [Fact]
        public void TappingANetworkShowsItsConnectButton()
        {
            using var phone = new Launcher();
            Device.Json["wifi"] = JsonNode.Parse("""{ "enabled": true, "scan": [ { "ssid": "Home", "level": -50 }, { "ssid": "Cafe", "level": -70 } ] }""");
            Screen.Tap("@id/wifiButton");
            Assert.False(Launcher.Shows("\"Connect\""));
            Screen.Tap("\"Cafe\"");
            Screen.Tap("\"Home\"");
            // Selecting Home after Cafe must move the Connect button, leaving exactly one on the
            // panel.
            Assert.Equal(1, Launcher.Texts("wifiView").Count(t => t == "Connect"));

            // A row initialized again keeps one Connect handler.
            var row = Screen.Find("\"Home\"");
            while (row is not Views.WifiNetworkLayout) row = (Android.Views.View)row.Parent;
            // The loop above climbs parents from the label to the row; Initialize is then run
            // again with the row's own connection.
            Phone.Run(() => ((Views.WifiNetworkLayout)row).Initialize(((Views.WifiNetworkLayout)row).WifiConnection));
            Screen.Tap("\"Home\"");
            phone.TakeOutput();
            Screen.Tap("\"Connect\"");
            // Assert.Single with the line predicate fails if a second handler also opened the
            // Wi-Fi settings.
            Assert.Single(phone.TakeOutput().Split('\n'), l => l == "[activity] android.settings.WIFI_SETTINGS (request 0)");
        }
    }
}
