/*
 * Signs in on the simulated phone and checks the live map, its mode and layer buttons, the units
 * list and the unit panel by matching the text the screen is rendered to. PinAt cuts a pin's
 * bracketed coordinates out of the screen by its label. WaitForNewPoint polls until those
 * coordinates change, so tests that need a fresh server point wait for the feed rather than for a
 * fixed time. Tap is a short form of a tap action through AppFixture.Do. The tests read the
 * selected unit from ProgramData, and the last one replaces ProgramData.Units before building
 * ViewModelUnits.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using AlsaRex.DataClasses;
using AlsaRex.Helpers;
using AlsaRex.ViewModel;
using Host;
using Xunit;

namespace Client.Tests
{
    public class MapTests
    {
        static string Tap(Phone phone, string screen, string text)
        {
            return AppFixture.Do(phone, screen, "tap", text);
        }

        static string PinAt(string screen, string label)
        {
            // Matches pin "label" "subtitle" (coords) and returns the coordinates with their
            // brackets. It returns an empty string when the pin is absent, and the callers compare
            // against that.
            return Regex.Match(screen, "pin \"" + Regex.Escape(label) + "\" \"[^\"]*\" (\\([^)]*\\))").Groups[1].Value;
        }

        /// <summary>
        /// Waits, as the user does, until the server has released a new point of the unit and the map shows it.
        /// </summary>
        static string WaitForNewPoint(Phone phone, string label, string pin)
        {
            var screen = "";
            // Runs at most 12 waits of 5 seconds. It always waits at least once, because the
            // starting empty screen keeps the loop going, and it stops as soon as the pin has
            // moved. After 12 tries it returns the last screen even if nothing moved.
            for (var i = 0; i < 12 && (screen == "" || PinAt(screen, label) == pin); i++)
                screen = phone.Run("wait 5");
            return screen;
        }

        [Fact]
        public void LiveMapFollowsTheSelectedUnitsNewPoints()
        {
            var phone = AppFixture.SignIn();
            var first = PinAt(phone.Run(""), "Van (A101AA77)");
            Assert.NotEqual("", first);

            var screen = WaitForNewPoint(phone, "Van (A101AA77)", first);
            var next = PinAt(screen, "Van (A101AA77)");
            Assert.NotEqual(first, next);
            // The map recentres on the new position with a 2 km radius.
            Assert.Contains("map Street centre " + next + " radius 2 km", screen);
            // The live path is drawn as 2 lines, from the newest point back to the first one.
            Assert.Matches(@"lines 2, \d+ points, " + Regex.Escape(next) + " .. " + Regex.Escape(first), screen);
        }

        [Fact]
        public void MapButtonsSwitchModesTypeTrafficTrackingAndPinTapSelects()
        {
            var phone = AppFixture.SignIn();
            // The button text has no closing bracket, so it matches the map_on button whatever its
            // state suffix. The first tap shows the satellite button and a second tap hides it.
            var screen = Tap(phone, phone.Run(""), "button (map_on");
            Assert.Contains("button (satellite)", screen);
            Assert.DoesNotContain("button (satellite)", Tap(phone, screen, "button (map_on"));

            // Points mode shows every unit that has a position and drops the 2 km radius. The
            // Minivan has no position and is not shown.
            screen = Tap(phone, Tap(phone, phone.Run(""), "button (map_on"), "button (points)");
            Assert.Contains("pin \"Van (A101AA77)\"", screen);
            Assert.Contains("pin \"Truck (B102BB77)\"", screen);
            Assert.Contains("pin \"Sedan (C103CC77)\"", screen);
            Assert.DoesNotContain("Minivan", screen);
            Assert.DoesNotContain("radius 2 km", screen);

            // Repeated taps on satellite cycle through Satellite, Hybrid and back to Street.
            screen = Tap(phone, screen, "button (satellite)");
            Assert.Contains("map Satellite ", screen);
            screen = Tap(phone, screen, "button (satellite)");
            Assert.Contains("map Hybrid ", screen);
            screen = Tap(phone, screen, "button (satellite)");
            Assert.Contains("map Street centre", screen);
            // The road button turns traffic on and then off again.
            screen = Tap(phone, screen, "button (road)");
            Assert.Contains("map Street traffic ", screen);
            screen = Tap(phone, screen, "button (road)");
            Assert.Contains("map Street centre", screen);

            // Tapping the Truck pin selects unit 102 and leaves only its pin, centred.
            screen = Tap(phone, screen, "pin \"Truck");
            Assert.Equal(102, ProgramData.Settings.SelectedUnitId);
            Assert.Single(Regex.Matches(screen, "pin \""));
            Assert.Contains("centre " + PinAt(screen, "Truck (B102BB77)"), screen);

            // Going back through the menu to single-point mode keeps the Truck as the only pin.
            screen = Tap(phone, Tap(phone, Tap(phone, screen, "button (map_on"), "button (points)"), "button (point)");
            Assert.Single(Regex.Matches(screen, "pin \""));
            Assert.Contains("centre " + PinAt(screen, "Truck (B102BB77)"), screen);

            // After track_on, the centre stays where the pin was even when a new point arrives.
            // Tapping track_off then recentres on the newest pin.
            screen = Tap(phone, screen, "button (track_on)");
            Assert.Contains("button (track_off)", screen);
            var held = PinAt(screen, "Truck (B102BB77)");
            screen = WaitForNewPoint(phone, "Truck (B102BB77)", held);
            Assert.Contains("centre " + held, screen);
            screen = Tap(phone, screen, "button (track_off)");
            Assert.Contains("centre " + PinAt(screen, "Truck (B102BB77)"), screen);
            Assert.NotEqual(held, PinAt(screen, "Truck (B102BB77)"));
            Assert.Contains("button (track_on)", screen);
        }

        [Fact]
        public void UnitsListShowsEveryUnitSearchesAndPicksOnlyUnitsWithAPosition()
        {
            var phone = AppFixture.SignIn();
            var screen = Tap(phone, phone.Run(""), "button (cars_off)");
            foreach (var unit in ProgramData.Units.Where(u => u.LastPos != null))
            {
                var c = unit.StatusColor;
                // Builds the expected hex from the colour's 0..1 channels. Each channel is
                // multiplied by 255, rounded and written as two upper-case hex digits, so 1.0
                // becomes FF.
                var status = "status #" + string.Concat(new[] { c.Red, c.Green, c.Blue }.Select(x => ((int)Math.Round(x * 255)).ToString("X2")));
                // Coordinates are printed with five decimals in invariant culture, so the expected
                // row does not depend on the machine's decimal separator.
                Assert.Contains("row: " + status + " | " + unit.UnitTitle + " | " + unit.LastPos.LastUpdatedTitleShort + " | " + unit.BalanceShort + " | "
                    + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F5}, {1:F5}", unit.LastPos.Latitude, unit.LastPos.Longitude), screen);
            }
            // A unit with no position is listed in black with No position yet.
            Assert.Contains("row: status #000000 | Minivan (E104EE77) | No position yet", screen);
            // Search ignores case and matches several unit fields, not only the name.
            Assert.Equal(new[] { "Truck" }, Rows(AppFixture.Do(phone, screen, "type", "entry [Search]", "tRuck")));
            Assert.Equal(new[] { "Sedan" }, Rows(AppFixture.Do(phone, screen, "type", "entry [Search]", "c103")));
            Assert.Equal(new[] { "Minivan" }, Rows(AppFixture.Do(phone, screen, "type", "entry [Search]", "354868050000104")));
            Assert.Equal(new[] { "Van" }, Rows(AppFixture.Do(phone, screen, "type", "entry [Search]", "+79990000101")));
            screen = AppFixture.Do(phone, screen, "type", "entry [Search]", "zzz");
            Assert.Empty(Rows(screen));
            // After a search with no hits, zoomIn brings back all 4 rows.
            screen = Tap(phone, screen, "button (zoomIn)");
            Assert.Equal(4, Rows(screen).Length);

            // Tapping the Minivan, which has no position, keeps the list open and leaves unit 101
            // selected.
            screen = Tap(phone, screen, "Minivan");
            Assert.Contains("label \"Units\"", screen);
            Assert.Equal(101, ProgramData.Settings.SelectedUnitId);

            // Picking the Sedan selects 103 and returns to the map, centred on its single pin.
            screen = Tap(phone, screen, "Sedan (C103CC77)");
            Assert.Equal(103, ProgramData.Settings.SelectedUnitId);
            Assert.Contains("map Street centre " + PinAt(screen, "Sedan (C103CC77)"), screen);
            Assert.Single(Regex.Matches(screen, "pin \""));
        }

        static string[] Rows(string screen)
        {
            // Captures the first word of each row's title after the status colour, so Van
            // (A101AA77) gives Van.
            return Regex.Matches(screen, @"row: status #\w+ \| (\w+)").Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void UnitPanelShowsTheUnitPickedInTheListWithItsStateDetailsCopyAndShare()
        {
            var phone = AppFixture.SignIn();
            // Picks the Sedan through the list, then opens its unit panel from the map.
            Tap(phone, Tap(phone, phone.Run(""), "button (cars_off)"), "Sedan (C103CC77)");
            var screen = Tap(phone, phone.Run(""), "button (car_off)");
            var sedan = ProgramData.SelectedUnit;
            Assert.Equal(103, sedan.Id);
            Assert.Contains("label \"Sedan (C103CC77)\"", screen);
            Assert.Contains("label \"87 rub.\"", screen);
            // Each image must end its line. The newline keeps car from matching car_gps_high_low.
            foreach (var image in new[] { "car", "car_gps_high_low", "car_gsm_high", "car_battery_high", "car_power_middle", "car_ignition_on", "car_temperature" })
                Assert.Contains("image " + image + "\n", screen);
            Assert.DoesNotContain("image car_doors", screen);
            foreach (var row in new[] { "Lada, Vesta", "+79990000103", "Company car", sedan.LastPos.LastUpdatedTitle, sedan.LastPos.LangLongtitude,
                         sedan.LastPos.SpeedTitle, "8", "5", "12.6 V", "3.85 V (80%)", sedan.LastPos.MilageTitle, "26.5 l", "21 °C" })
                Assert.Contains("label \"" + row + "\"", screen);

            // Tapping the copy image copies the coordinate text.
            Assert.Contains("copy: " + sedan.LastPos.LangLongtitude, Tap(phone, screen, "image copy"));
            var shared = Tap(phone, screen, "image share");
            Assert.Contains("share: Device: Sedan (C103CC77) (354868050000103)", shared);
            Assert.Contains("Coordinates: " + sedan.LastPos.LangLongtitude, shared);
        }

        [Fact]
        public void SearchMatchesAnyFieldIgnoringCaseAndListsNewestReportFirst()
        {
            var now = DateTime.UtcNow;
            // Three units: one reported an hour ago, one with no position, and one that reported
            // just now.
            ProgramData.Units = new ObservableCollection<Unit>
            {
                new Unit { Id = 1, Name = "Old", LastPosition = new Position { SentOn = now.AddHours(-1) } },
                new Unit { Id = 2 },
                new Unit { Id = 3, Code = "ABC", LastPosition = new Position { SentOn = now } },
            };
            var model = new ViewModelUnits();
            // The list puts the newest report first and the unit with no position last, which
            // gives 3, 1, 2.
            Assert.Equal(new[] { 3, 1, 2 }, model.Units.Select(u => u.Id));
            // The lower-case filter matches the code ABC.
            model.FilterUnits("abc");
            Assert.Equal(new[] { 3 }, model.Units.Select(u => u.Id));
            // An empty filter brings all three units back.
            model.FilterUnits("");
            Assert.Equal(3, model.Units.Count);
        }
    }
}
