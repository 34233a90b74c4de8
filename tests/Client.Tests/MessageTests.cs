/*
 * Drives the messages, news and alarm pages of the simulated phone and checks each action against
 * the fake server's JSON data. The tests take a lock on Server.Data around every read or change of
 * it. NewMessage adds a push message for the seeded user and returns a Removal whose Dispose takes
 * it out again, so a using block limits the message to one test. Taps and pulls use the numbers
 * that the rendered screen puts before its elements. Tests that change server data put it back,
 * either by toggling twice or in finally.
 */
using System;
using System.Linq;
using AlsaRex.Helpers;
using AlsaRex.Model;
using AlsaRex.Pages;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Client.Tests
{
    public class MessageTests
    {
        /// <summary>
        /// Looks up the seeded user's JSON object again on every access.
        /// </summary>
        static JObject Alex => (JObject)AppFixture.Server.Data["Users"].First(u => (string)u["Login"] == "alex");

        static string Shown(int minutes)
        {
            // Formats the server start time plus an offset in local time, the way the list shows
            // it. For example, -20 gives the time 20 minutes before start.
            return AppFixture.Server.StartTime.AddMinutes(minutes).ToLocalTime().ToString("dd.MM.yy HH:mm");
        }

        /// <summary>
        /// Puts a new message on the server for alex until disposed.
        /// </summary>
        static IDisposable NewMessage(string shortMessage)
        {
            var message = new JObject
            {
                ["PushMessageId"] = 1099, ["UserId"] = 1, ["UnitId"] = null, ["MessageTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                ["Title"] = "Info", ["Type"] = "Info", ["ShortMessage"] = shortMessage, ["LongMessage"] = shortMessage
            };
            // The message goes into the live JSON array, so the next reload by the app sees it.
            lock (AppFixture.Server.Data)
                ((JArray)Alex["PushMessages"]).Add(message);
            // The removal unlinks the same JObject from its array, again under the lock.
            return new Removal(() =>
            {
                lock (AppFixture.Server.Data)
                    message.Remove();
            });
        }

        [Fact]
        public void MessagesPanelListsExpandsReloadsMarksReadShowsNewsAndTheUnit()
        {
            // Every message is marked unread first, so the test can see that opening the panel
            // marks them all read.
            lock (AppFixture.Server.Data)
                foreach (var m in Alex["PushMessages"])
                    m["Read"] = false;
            var phone = AppFixture.SignIn();

            var screen = phone.Run("tap 9");
            Assert.Contains("6 row: " + Shown(-20) + " | Van: 107 km/h", screen);
            Assert.Contains("10 row: " + Shown(-1500) + " | Balance low", screen);
            Assert.Contains("7 button (arrowR)", screen);
            lock (AppFixture.Server.Data)
                Assert.All(Alex["PushMessages"], m => Assert.True((bool)m["Read"]));

            // Tapping row 6 shows the long text next to the short one.
            Assert.Contains("Van: 107 km/h | Van exceeded 90 km/h on the ring road", phone.Run("tap 6"));
            // After the next tap the Van row shows only its short line and the Sedan row shows its
            // long text.
            screen = phone.Run("tap 8");
            Assert.Contains("Van: 107 km/h\n", screen);
            Assert.Contains("Sedan: ignition on | Sedan: the ignition was switched on", screen);

            // pull 5 reloads the list, which then includes the message just put on the server.
            using (NewMessage("Balance topped up"))
                Assert.Contains("| Balance topped up", phone.Run("pull 5"));

            screen = phone.Run("tap 4");
            Assert.Contains("button \"News\" (selected)", screen);
            Assert.Contains("row: " + DateTime.Today.ToString("dd.MM.yy") + "  New firmware for G6s trackers is available", screen);

            phone.Run("tap 3");
            // Opening the message's unit selects unit 101 and shows its pin on the map.
            Assert.Contains("pin \"Van (A101AA77)\"", phone.Run("tap 7"));
            Assert.Equal(101, ProgramData.Settings.SelectedUnitId);
        }

        [Fact]
        public void AlarmSwitchTurnsThePushContactOnAndOffOnTheServer()
        {
            var phone = AppFixture.SignIn();
            phone.Run("tap 10");
            var screen = phone.Run("tap 4");
            Assert.IsType<PageAlarms>(phone.Page);
            Assert.Contains("switch [", screen);
            Assert.Contains("] Ignition on at night", screen);

            // Rule 7 counts as on while its reaction lists contact 31. The test reads that first
            // and toggles twice, so the rule ends as it began.
            var rule = Alex["Notifications"].First(n => (int)n["Id"] == 7);
            bool OnServer()
            {
                lock (AppFixture.Server.Data)
                    return rule["Reaction"]["ContactIds"].Any(t => (int)t == 31);
            }
            var on = OnServer();
            Assert.Contains("4 switch [" + (on ? "on" : "off") + "] Speeding > 90 km/h", screen);
            foreach (var next in new[] { !on, on })
            {
                Assert.Contains("4 switch [" + (next ? "on" : "off") + "] Speeding > 90 km/h", phone.Run("tap 4"));
                Assert.Equal(next, OnServer());
            }

            phone.Run("tap 9");
            Assert.IsType<PageMap>(phone.Page);
        }

        [Fact]
        public void AlarmRulesTheAppCannotReadAlertAndClose()
        {
            var phone = AppFixture.SignIn();
            phone.Run("tap 10");
            var rule = Alex["Notifications"].First(n => (int)n["Id"] == 9);
            var created = rule["Created"];
            // Clearing the rule's Created field makes the app fail to read the alarms. It alerts
            // and goes back to the map, and finally restores the field for other tests.
            lock (AppFixture.Server.Data)
                rule["Created"] = null;
            try
            {
                var screen = phone.Run("tap 4");
                Assert.Contains("alert: Alarms", screen);
                Assert.Contains("Could not load the data. Try again later.", screen);
                Assert.IsType<PageMap>(phone.Page);
            }
            finally
            {
                lock (AppFixture.Server.Data)
                    rule["Created"] = created;
            }
        }

        [Fact]
        public void PushTokenReachesTheServerAndAPushOpensTheReloadedMessages()
        {
            var phone = AppFixture.SignIn();
            lock (AppFixture.Server.Data)
                Assert.Contains(Alex["PushTokens"], t => (string)t["Token"] == ProgramData.AppToken && (string)t["Provider"] == "Gcm");

            using (NewMessage("Van: 120 km/h"))
            {
                // The queued y answers the alert's question, so the app opens the reloaded
                // notifications.
                phone.Answers.Enqueue("y");
                var screen = phone.Run("push Speeding|Van: 120 km/h on the ring road");
                Assert.Contains("alert: Speeding\n  Van: 120 km/h on the ring road / Open the notifications?", screen.Replace("\r", ""));
                // While signed in, the push is shown as an in-app alert and not as a system
                // notification.
                Assert.DoesNotContain("notification:", screen);
                Assert.Contains("button \"Notifications\" (selected)", screen);
                Assert.Contains("6 row: " + DateTime.Now.ToString("dd.MM.yy") + " ", screen);
                Assert.Contains("| Van: 120 km/h", screen);
            }
        }

        [Fact]
        public void OpenedFromANotificationTheSavedSignInShowsTheMessagesOnce()
        {
            var folder = AppFixture.NewDataFolder();
            // Saving the password in a fresh data folder lets the later Start calls sign in
            // without typing.
            AppFixture.SignIn(dataFolder: folder, savePassword: true);

            var phone = AppFixture.Start(folder, true);
            Assert.Contains("label \"Messages\"", phone.Run(""));
            // After that start the stored OpenNotifications flag is false again, so a plain Start
            // shows the map.
            Assert.False(ProgramData.Database.Table<UserSettings>().First().OpenNotifications);
            Assert.Contains("pin \"Van (A101AA77)\"", AppFixture.Start(folder).Run(""));
        }

        [Fact]
        public void PushAfterSignOutIsLeftToTheSystem()
        {
            var phone = AppFixture.SignIn();
            phone.Run("tap 10");
            phone.Run("tap 12");
            Assert.IsType<PageAuth>(phone.Page);

            // Once signed out, the push becomes a system notification with no in-app alert.
            var screen = phone.Run("push Speeding|Van: 120 km/h");
            Assert.Contains("notification: Speeding: Van: 120 km/h", screen);
            Assert.DoesNotContain("alert:", screen);
        }

        /// <summary>
        /// Runs the stored action each time Dispose is called. Here it lets a using block undo
        /// NewMessage.
        /// </summary>
        class Removal : IDisposable
        {
            readonly Action _action;

            public Removal(Action action)
            {
                _action = action;
            }

            public void Dispose()
            {
                _action();
            }
        }
    }
}
