/*
 * Drives the whole app through a simulated phone: each step runs a text command and gets back a
 * text dump of the screen, which the tests search for buttons with their icon names, checkers,
 * entries and alerts. Reusing a data folder in a new AppFixture.Start simulates a restart, so the
 * saved password and settings can be checked across it. ProgramData is read directly to confirm
 * that sign-out clears the user and units and that checkers write into the settings.
 */
using System.Linq;
using AlsaRex.Helpers;
using AlsaRex.Pages;
using Host;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Jobs 2, 7, 8 and 18: sign in, switch panels, sign out, display settings.
    /// </summary>
    public class SessionTests
    {
        /// <summary>
        /// Taps (or swipes down) the element of the current page whose line holds the text.
        /// </summary>
        static string Tap(Phone phone, string text, string verb = "tap")
        {
            // An empty command returns the current screen, in which Do looks for the text; a swipe
            // is always sent downwards.
            return AppFixture.Do(phone, phone.Run(""), verb, text, verb == "swipe" ? "down" : "");
        }

        [Fact]
        public void SignInOpensTheMapAndSavedPasswordSignsInOnRestart()
        {
            var folder = AppFixture.NewDataFolder();
            var phone = AppFixture.SignIn(dataFolder: folder, savePassword: true);
            var screen = Tap(phone, "(cars_off)");
            Assert.IsType<PageMap>(phone.Page);
            Assert.Contains("Van (A101AA77)", screen);
            // A unit with no position is still listed, with a note in place of a location.
            Assert.Contains("Minivan (E104EE77) | No position yet", screen);

            // A new start on the same folder skips the sign-in page because the password was
            // saved, and the map shows a pin for the van.
            phone = AppFixture.Start(folder);
            screen = phone.Run("");
            Assert.IsType<PageMap>(phone.Page);
            Assert.Contains("pin \"Van (A101AA77)\"", screen);
        }

        [Fact]
        public void WrongPasswordAlertsAndStaysUnsavedPasswordComesBackEmpty()
        {
            var folder = AppFixture.NewDataFolder();
            var phone = AppFixture.Start(folder);
            // Numbers address screen elements by index: 3 is the login entry, 4 the password and 5
            // the sign-in button.
            phone.Run("type 3 alex");
            phone.Run("type 4 wrong");
            var screen = phone.Run("tap 5");
            // Carriage returns are dropped so the two-line alert matches whatever line ending the
            // dump uses.
            Assert.Contains("alert: Sign in\n  Sign-in failed.", screen.Replace("\r", ""));
            Assert.IsType<PageAuth>(phone.Page);

            phone.Run("type 4 alex123");
            phone.Run("tap 5");
            Assert.IsType<PageMap>(phone.Page);

            // Without Save password only the login survives a restart.
            screen = AppFixture.Start(folder).Run("");
            Assert.Contains("entry [Login] \"alex\"", screen);
            Assert.Contains("entry [Password] \"\"", screen);
            Assert.Contains("checker [ ] Save password", screen);
        }

        [Fact]
        public void EachBarButtonShowsItsPanelAndBackOrSecondTapReturnsToTheMap()
        {
            var phone = AppFixture.SignIn();
            // Bar icons switch from _off to _on while their panel is open; tapping the open one
            // again returns to the map.
            var screen = Tap(phone, "(car_off)");
            Assert.Contains("button (car_on)", screen);
            Assert.Contains("button (map_off)", screen);
            Assert.Contains("label \"Make and model\"", screen);
            screen = Tap(phone, "(car_on)");
            Assert.Contains("button (map_on close_on)", screen);

            screen = Tap(phone, "(cars_off)");
            Assert.Contains("row: status #00FF00 | Truck (B102BB77)", screen);
            // Back closes the list panel rather than leaving the page.
            screen = phone.Run("back");
            Assert.Contains("button (map_on close_on)", screen);
            Assert.DoesNotContain("row:", screen);

            screen = Tap(phone, "(news_off)");
            Assert.Contains("button \"Notifications\" (selected)", screen);
            screen = Tap(phone, "(news_on)");
            Assert.Contains("button (news_off)", screen);

            screen = Tap(phone, "(user_off)");
            Assert.Contains("button \"Sign out\"", screen);
            // Swiping the user panel down dismisses it without signing out.
            screen = Tap(phone, "\"Sign out\"", "swipe");
            Assert.Contains("button (map_on close_on)", screen);
            Assert.Contains("button (user_off)", screen);
            Assert.DoesNotContain("Sign out", screen);
            Assert.IsType<PageMap>(phone.Page);
        }

        [Fact]
        public void ExitButtonAndBackOnTheMapSignOut()
        {
            var phone = AppFixture.SignIn();
            Tap(phone, "(user_off)");
            var screen = Tap(phone, "\"Sign out\"");
            Assert.IsType<PageAuth>(phone.Page);
            Assert.Contains("entry [Login] \"alex\"", screen);
            // Signing out clears the current user and the unit list but keeps the login.
            Assert.Null(ProgramData.CurrUser);
            Assert.Empty(ProgramData.Units);

            phone.Run("type 4 alex123");
            phone.Run("tap 5");
            Assert.NotNull(ProgramData.CurrUser);
            // Back on the map signs out as well.
            phone.Run("back");
            Assert.IsType<PageAuth>(phone.Page);
            Assert.Null(ProgramData.CurrUser);
        }

        [Fact]
        public void DisplaySettingsFlipAreSavedAndShownAfterRestart()
        {
            var folder = AppFixture.NewDataFolder();
            var phone = AppFixture.SignIn(dataFolder: folder, savePassword: true);
            var screen = Tap(phone, "(user_off)");
            Assert.Contains("checker [x] Colour the track by speed", screen);
            Tap(phone, "Colour the track");
            screen = Tap(phone, "Show violations");
            Assert.Contains("checker [ ] Colour the track by speed", screen);
            Assert.Contains("checker [ ] Show violations", screen);
            Assert.False(ProgramData.Settings.ColorizedTrack);
            Assert.False(ProgramData.Settings.ShowOffences);

            phone = AppFixture.Start(folder);
            screen = Tap(phone, "(user_off)");
            Assert.Contains("checker [ ] Colour the track by speed", screen);
            // Show speeding was never touched and keeps its checked state.
            Assert.Contains("checker [x] Show speeding", screen);
            Assert.Contains("checker [ ] Show violations", screen);
            screen = Tap(phone, "Show violations");
            Assert.Contains("checker [x] Show violations", screen);
            Assert.True(ProgramData.Settings.ShowOffences);
        }
    }
}
