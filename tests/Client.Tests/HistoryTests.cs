/*
 * Drives the simulated phone through the unit panel's history tab and checks the drawn track, its
 * pins and summary figures. It then calls Track.CalculateTrack directly on hand-built positions to
 * check parkings, idling, speeding and distance. The UI tests share one path: HistoryTab signs in
 * and opens the tab, Load sets the period start and taps Load, and Page and Figure read a figure's
 * label from the last rendered page of the screen text. The direct tests build positions with P as
 * minute offsets from T0, run Calculate over a window that starts at T0, and compare periods as
 * (start, length) minutes through Minutes. Some tests write ProgramData settings or the server
 * name before acting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlsaRex.DataClasses;
using AlsaRex.Helpers;
using AlsaRex.Model;
using AlsaRex.Views;
using Host;
using Xunit;
using static Client.Tests.AppFixture;

namespace Client.Tests
{
    /// <summary>
    /// Job 13: the unit panel's history tab, then the track analysis (Track) on positions made here.
    /// </summary>
    public class HistoryTests
    {
        /// <summary>
        /// Fixed UTC origin for every hand-built position and report window. P adds minutes to it
        /// and Minutes subtracts it again, so a parking from minute 17 to 30 reads as (17, 13).
        /// </summary>
        static readonly DateTime T0 = new DateTime(2026, 1, 5, 8, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Keeps only the text from the last "== " page header onward, split into lines, so lookups
        /// ignore earlier pages in the screen dump. A screen without a header makes LastIndexOf
        /// return -1, which Substring rejects.
        /// </summary>
        static string[] Page(string screen) => screen.Substring(screen.LastIndexOf("== ")).Split('\n');

        /// <summary>
        /// The text of the label under a figure's title in the history tab.
        /// </summary>
        static string Figure(string screen, string title)
        {
            var lines = Page(screen);
            var line = lines[Array.FindIndex(lines, l => l.EndsWith("label \"" + title + "\"")) + 1];
            // Cuts from the first quote and trims quotes at both ends, so a line ending in label
            // "1 (0:15)" yields 1 (0:15).
            return line.Substring(line.IndexOf('"')).Trim('"');
        }

        /// <summary>
        /// The history tab of the selected unit, signed in as the user.
        /// </summary>
        static (Phone, string) HistoryTab(string login = "alex", string password = "alex123")
        {
            var phone = AppFixture.SignIn(login, password);
            // phone.Run("") returns the current map screen, and the car button on it opens the
            // unit panel.
            var screen = Do(phone, phone.Run(""), "tap", "button (car_off)");
            return (phone, Do(phone, screen, "tap", "button \"History\""));
        }

        /// <summary>
        /// Loads yesterday 00:00 to today 23:59, which holds the whole seeded track.
        /// </summary>
        static string Load(Phone phone, string screen)
        {
            // Uses local DateTime.Now, so which day counts as yesterday follows the machine's
            // clock and time zone.
            screen = Do(phone, screen, "date", "date ", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            return Do(phone, screen, "tap", "button \"Load\"");
        }

        [Fact]
        public void LoadDrawsTheTrackWithItsPinsAndFiguresAndClearReturnsToTheLiveMap()
        {
            var (phone, screen) = HistoryTab();
            screen = Load(phone, screen);
            Assert.Contains("pin \"Start\"", screen);
            Assert.Contains("pin \"Finish\"", screen);
            Assert.Contains("pin \"Parking ", screen);
            Assert.Contains("pin \"Idling ", screen);
            Assert.Contains("pin \"Speeding ", screen);
            Assert.Contains("label \"> 90\"", screen);
            // A line count of three digits or more shows the track split into coloured pieces. The
            // plain track in the next test is drawn as 2.
            Assert.Matches(@"lines \d{3,}, ", screen);
            // Tracking off and on again, once the unit has a live path, recentres and keeps the track.
            for (var i = 0; i < 12 && ProgramData.SelectedUnit.Positions.Count < 2; i++)
                screen = phone.Run("wait 5");
            // Turns tracking on and then off. The line count is checked again to show that
            // recentring keeps the history track.
            screen = Do(phone, Do(phone, screen, "tap", "button (track_on)"), "tap", "button (track_off)");
            Assert.Matches(@"lines \d{3,}, ", screen);

            // Reopening the unit panel shows the figures of the loaded track.
            screen = Do(phone, screen, "tap", "button (car_off)");
            Assert.StartsWith("3 (", Figure(screen, "Parkings (total time)"));
            // One idling period of 15 minutes is written as count and total, 1 (0:15).
            Assert.Equal("1 (0:15)", Figure(screen, "Idling (total time)"));
            Assert.StartsWith("0 / 107 / ", Figure(screen, "Speed min / max / average"));

            // Clear drops the history pins and the speed legend and puts the live unit pin back.
            screen = Do(phone, screen, "tap", "button \"Clear\"");
            Assert.Contains("pin \"Van (A101AA77)\"", screen);
            Assert.DoesNotContain("pin \"Start\"", screen);
            Assert.DoesNotContain("pin \"Parking ", screen);
            Assert.DoesNotContain("label \"> 90\"", screen);
            Assert.Equal(MapModes.SingleUnit, ProgramData.PMap.vMap.Mode);
            // The reopened panel no longer shows the period fields.
            Assert.DoesNotContain("Period start", Do(phone, screen, "tap", "button (car_off)"));
        }

        [Fact]
        public void DisplaySettingsOffGivePlainTrackWithoutEventPinsOrLegend()
        {
            var (phone, screen) = HistoryTab();
            // Colouring, parking pins and speeding pins are switched off before Load, so drawing
            // must read these settings when the track is loaded.
            ProgramData.Settings.ColorizedTrack = false;
            ProgramData.Settings.ShowParkings = false;
            ProgramData.Settings.ShowSpeedings = false;
            screen = Load(phone, screen);
            // With colouring off the whole track is drawn as 2 lines instead of hundreds.
            Assert.Contains("lines 2, ", screen);
            Assert.Contains("pin \"Finish\"", screen);
            Assert.DoesNotContain("pin \"Parking ", screen);
            Assert.DoesNotContain("pin \"Idling ", screen);
            Assert.DoesNotContain("pin \"Speeding ", screen);
            Assert.DoesNotContain("label \"> 90\"", screen);
        }

        [Fact]
        public void LoadRefusesMoreThanAWeekAnEmptyRangeAndTheDemoUser()
        {
            var (phone, screen) = HistoryTab();
            // Eight days back from today is over the 7-day limit.
            screen = Do(phone, screen, "date", "date ", DateTime.Now.AddDays(-8).ToString("yyyy-MM-dd"));
            Assert.Contains("alert: History\n  The period cannot be longer than 7 days", Do(phone, screen, "tap", "button \"Load\""));
            // A date 7 days back gives a range within the limit that holds none of the seeded
            // data.
            screen = Do(phone, screen, "date", "date ", DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd"), 1);
            Assert.Contains("alert: History\n  No data for the selected period", Do(phone, screen, "tap", "button \"Load\""));
            ProgramData.ServerName = "http://127.0.0.1:9/";   // the server is out of reach: the loading stops
            Assert.DoesNotContain("loading...", Do(phone, screen, "tap", "button \"Load\""));

            (phone, screen) = HistoryTab("demo", "demo");
            // The demo account gets its own alert from the same Load button.
            Assert.Contains("alert: History\n  Not available in demo mode", Do(phone, screen, "tap", "button \"Load\""));
        }

        static Unit Unit(double? speedLimit = null)
        {
            // Ignition and milage capabilities are on, so the ignition flags and odometer values
            // of the positions take part in the calculation.
            return new Unit { SpeedLimit = speedLimit, Capabilities = new Capabilities { Ignition = true, Milage = true } };
        }

        static User User(double speedlimit = 0)
        {
            return new User { Settings = new UserSettings { Speedlimit = speedlimit } };
        }

        static Position P(double minute, float speed, bool ignition, double lat = 55, double? milage = null)
        {
            // SentOn and ReceivedOn are equal and longitude is always 37, so only latitude moves a
            // point. A null milage leaves the position without an odometer value.
            return new Position { SentOn = T0.AddMinutes(minute), ReceivedOn = T0.AddMinutes(minute), Latitude = lat, Longitude = 37, Speed = speed, Ignition = ignition, Milage = milage };
        }

        static Track Calculate(IList<Position> positions, double endMinute, User user = null, Unit unit = null)
        {
            Phone.Setup();
            var track = new Track();
            // The report window runs from T0 to T0 plus endMinute. A missing user or unit falls
            // back to the default helpers: no user limit, no unit limit.
            track.CalculateTrack(user ?? User(), unit ?? Unit(), positions, T0, T0.AddMinutes(endMinute), false);
            return track;
        }

        static IEnumerable<(double, double)> Minutes(IEnumerable<Period> periods)
        {
            // ToList runs the projection at once, so the assertions compare concrete (start,
            // length) pairs.
            return periods.Select(p => ((p.StartTime - T0).TotalMinutes, p.Time.TotalMinutes)).ToList();
        }

        [Fact]
        public void ParkingsStartAtIgnitionOffOrGapsMergeUnlessMovedAndReachTheReportBounds()
        {
            var track = Calculate(new[]
            {
                P(15, 40, true), P(16, 40, true),                       // opens 15 min after the start: parked since the start
                P(17, 0, false), P(18, 0, false), P(25, 0, true),       // ignition off 17..25
                P(25.5, 0, false), P(26, 0, false), P(30, 0, true),     // parked again within 2 min, no move: merged into 17..30
                P(30.5, 50, true), P(31, 0, false), P(31.5, 0, false), P(34, 0, true), // moved in between: a parking of its own
                P(35, 50, true), P(36, 0, false), P(36.5, 0, false), P(37, 40, true),  // one minute: dropped
                P(38, 40, true), P(53, 40, true),                       // 15 min gap
                P(54, 0, false), P(55, 0, false),                       // parked at the end: up to the report end
            }, 120);
            // The first parking runs from the report start, 0, to the first position at 15. The
            // last runs from 54 to the window end, 120, which gives 66. The total is 15 + 13 + 3 +
            // 15 + 66 = 112 minutes.
            Assert.Equal(new[] { (0d, 15d), (17d, 13d), (31d, 3d), (38d, 15d), (54d, 66d) }, Minutes(track.Parkings));
            Assert.Equal(TimeSpan.FromMinutes(112), track.ParkingsTime);
            // Count and total, with 112 minutes shown as 1:52.
            Assert.Equal("5 (1:52)", track.ParkingCount);
            // The second to fourth positions span 16..18. That overlaps the 17..30 parking but not
            // 0..15.
            var moved = new Period(track.Points[1], track.Points[3]);   // 16..18
            Assert.True(moved.IsIntersectsWith(track.Parkings[1]));
            Assert.False(moved.IsIntersectsWith(track.Parkings[0]));
            // The last position repeats the time of the one before it: the parking still reaches the end.
            Assert.Equal(new[] { (5d, 55d) }, Minutes(Calculate(new[] { P(0, 40, true), P(5, 0, false), P(5, 0, false) }, 60).Parkings));
        }

        [Fact]
        public void IdlingIsIgnitionOnBelow5ForMoreThan10Minutes()
        {
            var positions = new List<Position> { P(0, 30, true) };
            // Standing with the ignition on at minutes 1 to 13.
            positions.AddRange(Enumerable.Range(1, 13).Select(m => P(m, 0, true)));   // idle 1..14, ended by moving off
            positions.Add(P(14, 30, true));
            positions.Add(P(15, 30, true));
            positions.AddRange(Enumerable.Range(16, 5).Select(m => P(m, 0, true)));   // idle 16..21, ended by the ignition: too short
            positions.Add(P(21, 0, false));
            positions.Add(P(22, 0, false));
            positions.AddRange(Enumerable.Range(30, 13).Select(m => P(m, 0, true)));  // idle 30..42, ended by a gap
            positions.Add(P(55, 0, true));
            positions.Add(P(56, 30, true));
            var track = Calculate(positions, 56);
            // The first idle runs 1..14, which is 13 minutes. The 16..21 idle lasts only 5 and is
            // dropped. The 30..42 idle is 12 minutes, cut at the last standing position before the
            // gap. 13 + 12 = 25 gives 2 (0:25).
            Assert.Equal(new[] { (1d, 13d), (30d, 12d) }, Minutes(track.Idling));
            Assert.Equal("2 (0:25)", track.IdlingCount);
        }

        [Fact]
        public void SpeedingIsAboveTheUnitLimitElseThePositiveUserLimitElse90()
        {
            // Speeds 90, 95, 105 and 115. With the default limit of 90, only speeds above it
            // count, which gives 3.
            var positions = new[] { P(0, 90, true), P(1, 95, true), P(2, 105, true), P(3, 115, true) };
            Assert.Equal(3, Calculate(positions, 3, new User()).Speeding.Count);
            Assert.Equal(3, Calculate(positions, 3, User(0)).Speeding.Count);
            // A user limit of 100 leaves 105 and 115.
            Assert.Equal(2, Calculate(positions, 3, User(100)).Speeding.Count);
            // A unit limit of 0 does not replace the user's 100.
            Assert.Equal(2, Calculate(positions, 3, User(100), Unit(0)).Speeding.Count);
            // A unit limit of 110 wins over the user's 100, leaving only 115.
            Assert.Equal(new float[] { 115 }, Calculate(positions, 3, User(100), Unit(110)).Speeding.Select(p => p.Speed));
            // A unit limit of 90 also wins, although it is lower than the user's 100, so 95
            // counts.
            Assert.Equal(new float[] { 95, 105, 115 }, Calculate(positions, 3, User(100), Unit(90)).Speeding.Select(p => p.Speed));
        }

        [Fact]
        public void DistanceCountsOnlyWhileMovingAndFiguresShowLocalTimes()
        {
            // TZ is saved here and restored in finally, with the time-zone cache cleared both
            // times. This makes the local times below come out in UTC+3 and lets later tests see
            // the machine's zone again.
            var zone = Environment.GetEnvironmentVariable("TZ");
            try
            {
                Environment.SetEnvironmentVariable("TZ", "Europe/Moscow");
                // ClearCachedData makes TimeZoneInfo.Local read TZ again.
                TimeZoneInfo.ClearCachedData();
                var track = Calculate(new[]
                {
                    P(0, 0, true, 55.00, 1000000),
                    P(10, 60, true, 55.05, 1005600),
                    P(20, 64.6f, true, 55.10, 1011100),
                    P(21, 0, false, 55.11, 1012200),
                    P(22, 3, false, 55.12, 1012200),    // ignition off both: no distance
                    P(23, 0, false, 55.13, 1012200),
                    P(30, 0, true, 55.14, 1012200),     // standing both: no distance
                    P(40, 50, true, 55.19, 1017800),
                }, 40);
                // 0.16 degrees of latitude at 60 * 1.1515 * 1.609344 km a degree; parked 21..30.
                Assert.Equal(17.7903, track.LengthGPS, 4);
                // The span is 0..40 minus the 9 parked minutes 21..30, which gives 31 minutes.
                Assert.Equal(TimeSpan.FromMinutes(31), track.Time);
                // The GPS length rounds to 17.79. The odometer difference, 1017800 - 1000000 =
                // 17800, is shown as 17.8 km.
                Assert.Equal("17.79 / 17.8 km", track.Distance);
                // The top speed of 64.6 shows as 64, and the average of 34 fits about 17.8 km in
                // 31 minutes.
                Assert.Equal("0 / 64 / 34 km/h", track.SpeedMMA);
                Assert.Equal("0:31", track.Traveled);
                // 08:00 UTC is shown as 11:00 in UTC+3.
                Assert.Equal("11:00 05:01:26", track.TrackStart);
                Assert.Equal("11:40 05:01:26", track.TrackEnd);
                // Two points at the same coordinates give a GPS length of zero.
                Assert.Equal(0, Calculate(new[] { P(0, 50, true, 55.57), P(1, 50, true, 55.57) }, 1).LengthGPS);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
