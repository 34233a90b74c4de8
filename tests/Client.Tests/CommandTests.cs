/*
 * The tests drive a signed-in phone through the host's text commands and compare the command texts
 * that the tracking server recorded for a unit. Before acting, each test reads how many commands
 * the unit already has, and Sent later skips that many, so only this test's sends are compared.
 * The Commands helper keeps the last screen text, because AppFixture.Do finds its element on the
 * screen it is given and returns the next one. Refused input shows up as an alert in the screen
 * that Send returns, and the final Equal confirms that it sent nothing. The theory calls
 * HttpRest.SendCommand directly, bypassing the screens, to check the text the server decodes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlsaRex.DataClasses;
using AlsaRex.Helpers;
using Host;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Job 14: the unit panel's commands tab. Elements are found by what they show, since opening a card
    /// renumbers the rows below it. The server keeps every command for the whole run, so each check looks
    /// at what a step added.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// A signed-in phone on the commands tab of a unit (the first unit when none is named).
        /// </summary>
        sealed class Commands
        {
            readonly Phone phone;
            /// <summary>
            /// The text of the last screen shown, which every Do searches and then replaces.
            /// </summary>
            public string Screen;

            public Commands(string login, string password, string unit = null)
            {
                phone = AppFixture.SignIn(login, password);
                // Running an empty command gives a first screen, so the first Do has something to
                // search.
                Screen = phone.Run("");
                if (unit != null)
                {
                    Do("tap", "button (cars_off)");
                    Do("tap", unit);
                }
                Do("tap", "button (car_off)");
                Do("tap", "button \"Commands\"");
            }

            /// <summary>
            /// Runs a host command on the nth element of the last screen whose line holds the text.
            /// </summary>
            public string Do(string verb, string text, string value = "", int nth = 0)
            {
                // Assigning and returning in one step keeps Screen current and also hands the new
                // screen to an Assert.
                return Screen = AppFixture.Do(phone, Screen, verb, text, value, nth);
            }

            public string Open(string title) => Do("tap", "label \"" + title + "\"");

            public string Send() => Do("tap", "button \"Send\"");
        }

        /// <summary>
        /// With 3 commands stored before the test and two sends during it, Skip(3) leaves just
        /// those 2, oldest first.
        /// </summary>
        static List<string> Sent(int unitId, int before) => AppFixture.Server.CommandsOf(unitId).Skip(before).ToList();

        /// <summary>
        /// The expected alert is a "alert: Commands" line followed by the message on the next line,
        /// indented two spaces.
        /// </summary>
        static string Alert(string message) => "alert: Commands\n  " + message;

        [Fact]
        public void CommandsTabListsTheModelsCommandsAndSendsToTheServer()
        {
            var van = AppFixture.Server.CommandsOf(101).Count;
            var sedan = AppFixture.Server.CommandsOf(103).Count;
            var c = new Commands("alex", "alex123");
            Assert.Contains("SOS settings", c.Screen);
            // The first unit's list has SOS settings but no Engine lock, and the Sedan's list
            // below is the reverse, so the tab follows the selected unit.
            Assert.DoesNotContain("Engine lock", c.Screen);

            c.Open("Set phone number");
            c.Do("type", "entry [Phone number (SIM)]", "+79991234567");
            Assert.Contains(Alert("The command has been sent"), c.Send());
            Assert.Equal(new[] { "UNO;+79991234567" }, Sent(101, van));

            c.Do("tap", "button (cars_off)");
            c.Do("tap", "Sedan (C103CC77)");
            c.Do("tap", "button (car_off)");
            Assert.Contains("Engine lock", c.Screen);
            Assert.DoesNotContain("SOS settings", c.Screen);
            c.Open("Engine lock");
            // Lock sends without a Send tap, and the server receives DOO0;0; Unlock later gives
            // DOO0;1.
            c.Do("tap", "button \"Lock\"");
            Assert.Equal(new[] { "DOO0;0" }, Sent(103, sedan));
        }

        [Fact]
        public void EntryAndTimeZoneCommandsCheckTheirInput()
        {
            var before = AppFixture.Server.CommandsOf(101).Count;
            var c = new Commands("alex", "alex123");

            c.Open("Set phone number");
            c.Do("type", "entry [Phone number (SIM)]", "12-34");
            // The refused number adds nothing, as the final list has no UNO entry.
            Assert.Contains(Alert("Enter a valid phone number"), c.Send());

            c.Open("Set device password");
            c.Do("type", "entry [Password]", "123");
            Assert.Contains(Alert("The password must be 4 digits"), c.Send());
            c.Do("type", "entry [Password]", "0427");
            c.Send();

            c.Open("Set time zone");
            // Index 16 is sent as TZN;03:00 and index 8 as TZN;-05:00, while -1 (no selection)
            // raises an alert.
            c.Do("pick", "picker", "16");
            c.Send();
            c.Do("pick", "picker", "8");
            c.Send();
            c.Do("pick", "picker", "-1");
            Assert.Contains(Alert("Select a time zone"), c.Send());

            c.Open("Request location");
            c.Send();

            Assert.Equal(new[] { "UPW;0427", "TZN;03:00", "TZN;-05:00", "PRQ" }, Sent(101, before));
        }

        [Fact]
        public void PickerCommandsSendTheChosenCodes()
        {
            var before = AppFixture.Server.CommandsOf(101).Count;
            var c = new Commands("alex", "alex123");

            c.Open("Operating mode");
            // A Send before any pick adds nothing, because the final list holds a single MOD
            // entry.
            c.Send();
            // These pickers are found by the item they show, since the tab has more than one.
            c.Do("pick", "Standard (S)", "2");
            c.Do("pick", "GPS (G)", "1");
            c.Send();

            c.Open("SMS reply format");
            c.Do("pick", "Text coordinates (T)", "2");
            c.Do("pick", "Russian (R)", "1");
            c.Send();

            c.Open("Working time");
            c.Do("pick", "picker", "4");
            c.Send();

            c.Open("Motion sensor");
            c.Do("pick", "picker", "2");
            c.Send();
            // Setting a time turns the earlier MOT;2 into MOT;2;08:00-23:59.
            c.Do("time", "time 00:00", "08:00");
            c.Send();

            c.Open("Scheduled reports");
            c.Do("pick", "picker", "0", 0);
            c.Do("pick", "picker", "0", 1);
            // Both pickers at 0 send nothing, so only SNP;30;07:15 reaches the list.
            c.Send();
            c.Do("pick", "picker", "1", 0);
            c.Do("type", "entry [Minutes (0-240)]", "30", 0);
            c.Do("pick", "picker", "2", 1);
            c.Do("time", "time 16:30", "07:15", 0);
            c.Send();

            Assert.Equal(new[] { "MOD;U;L", "SMS;G;E", "HTM;5", "MOT;2", "MOT;2;08:00-23:59", "SNP;30;07:15" }, Sent(101, before));
        }

        [Fact]
        public void TypedValueCommandsSendOnlyValuesInRange()
        {
            var van = AppFixture.Server.CommandsOf(101).Count;
            var c = new Commands("alex", "alex123");

            c.Open("Motion sensor interval");
            // "entry [" matches whatever entry the open card shows, and 20 is not sent while 600
            // goes out as MTP;600.
            c.Do("type", "entry [", "20");
            c.Send();
            c.Do("type", "entry [", "600");
            c.Send();

            c.Open("Balance USSD code");
            c.Send();
            c.Do("type", "entry [", "*100#");
            c.Send();

            c.Open("Low balance alert");
            // 0 and, for SOS below, 60 are not sent, while 150 and 5 are.
            c.Do("type", "entry [", "0");
            c.Send();
            c.Do("type", "entry [", "150");
            c.Send();

            c.Open("SOS settings");
            c.Do("type", "entry [", "60");
            c.Send();
            c.Do("type", "entry [", "5");
            c.Send();

            Assert.Equal(new[] { "MTP;600", "BLC;(*100(#", "BAL;150", "SOS;5" }, Sent(101, van));

            var sedan = AppFixture.Server.CommandsOf(103).Count;
            c = new Commands("alex", "alex123", "Sedan (C103CC77)");

            c.Open("Set odometer");
            c.Do("type", "entry [", "0");
            c.Send();
            c.Do("type", "entry [", "12345");
            c.Send();

            c.Open("Set engine hours");
            c.Do("type", "entry [", "120", 0);
            // The first pair, with 75 as the second value, is not sent; with 30 it goes out as
            // ETS;120:30:0;0.
            c.Do("type", "entry [", "75", 1);
            c.Send();
            c.Do("type", "entry [", "30", 1);
            c.Send();

            c.Open("Engine lock");
            c.Do("tap", "button \"Unlock\"");

            c.Open("Request SIM balance");
            c.Send();

            // Request SIM balance arrives as one text holding two BLS commands joined by a comma.
            Assert.Equal(new[] { "MGS;12345000", "ETS;120:30:0;0", "DOO0;1", "BLS;*102#;0D;0,BLS;*102#;1D;0" }, Sent(103, sedan));
            // Building CommandMachineHours from the same values must give the text the screen
            // sent.
            Assert.Equal("ETS;120:30:0;0", new CommandMachineHours { Params = { "120", "30" } }.Command);
        }

        [Fact]
        public void DemoUserIsRefusedAndNothingIsSent()
        {
            // Unit 201 belongs to the demo user, so nothing may be added to it.
            var before = AppFixture.Server.CommandsOf(201).Count;
            var c = new Commands("demo", "demo");

            c.Open("Request location");
            Assert.Contains(Alert("Not available in demo mode"), c.Send());
            c.Open("Engine lock");
            Assert.Contains(Alert("Not available in demo mode"), c.Do("tap", "button \"Lock\""));

            Assert.Empty(Sent(201, before));
        }

        [Theory]
        [InlineData("UNO;+79991234567", "UNO;+79991234567")]
        [InlineData("PRQ", "PRQ")]
        [InlineData("TZN;+03:00", "TZN;03:00")]
        [InlineData("TZN;-05:00", "TZN;-05:00")]
        [InlineData("BLC;*100#;1", "BLC;*100#;1")]
        [InlineData("BLS;*100#;0D;0,BLS;*100#;1D;0", "BLS;*100#;0D;0,BLS;*100#;1D;0")]
        [InlineData("MOT;2;08:00-23:59", "MOT;2;08:00-23:59")]
        public async Task SendCommandEncodingDecodesToTheText(string text, string received)
        {
            // Signing in gives HttpRest a session, without which the server answers NOT_SIGNED_IN.
            AppFixture.SignIn();
            var before = AppFixture.Server.CommandsOf(101).Count;

            Assert.True(await HttpRest.SendCommand("101", text));
            // Where received differs from text, as TZN;+03:00 becoming TZN;03:00, it records what
            // the server stores.
            Assert.Equal(new[] { received }, Sent(101, before));
        }
    }
}
