/*
 * Walks the two registration pages and the add-device page of the simulated phone with numbered
 * taps, typing, picks and queued scans. It checks the alerts, the page type reached and what the
 * fake server stored. StepOne and StepTwo fill the registration steps without submitting, so each
 * test adds only the tap it checks. NewUserOnPageBlock instead registers a user through a direct
 * HTTP call to the server, signs in and opens the add-device page. Fresh gives unique logins and
 * device codes for each test.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AlsaRex.Pages;
using Host;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Jobs 3-6: registration in two steps, scanning a tracker code, adding a tracker. Logins and IMEIs are
    /// fresh per test, since the server keeps what was registered for the whole run.
    /// </summary>
    public class RegistrationTests
    {
        /// <summary>
        /// 10 lower-case hex characters from a new GUID, written without hyphens (format N).
        /// </summary>
        static string Fresh() => Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// Sign-in page → register → step 1 filled with the agreement checked (not yet tapped "Next").
        /// </summary>
        static Phone StepOne(string login, string password = "secret1", string confirm = "secret1")
        {
            var phone = AppFixture.Start();
            // tap 7 opens registration. Fields 2 to 4 take the login, password and confirmation.
            phone.Run("tap 7");
            phone.Run("type 2 " + login);
            phone.Run("type 3 " + password);
            phone.Run("type 4 " + confirm);
            // tap 5 toggles the agreement check box, so a second tap clears it again.
            phone.Run("tap 5");
            return phone;
        }

        /// <summary>
        /// Step 2 filled with good input for a fresh IMEI (not yet tapped "Register").
        /// </summary>
        static Phone StepTwo(string login)
        {
            var phone = StepOne(login);
            phone.Run("tap 6");
            phone.Run("type 2 bob@mail.example");
            // Picks entry 0 of the model picker.
            phone.Run("pick 3 0");
            phone.Run("type 4 " + Fresh());
            phone.Run("type 6 Car " + login);
            phone.Run("type 7 +79991234567");
            return phone;
        }

        /// <summary>
        /// A user of its own, registered straight on the server (so alex's units stay as seeded; its one
        /// unit has no position, so the map shows no pins), signed in, on the add-device page.
        /// </summary>
        static async Task<Phone> NewUserOnPageBlock(string login)
        {
            // One unit with a fresh code and the user's details, as JSON that is URL-escaped into
            // the query string of the registration handler. The response body is not checked.
            var units = Uri.EscapeDataString("[{\"Code\":\"" + Fresh() + "\",\"Type\":\"Gosafe6s\",\"Name\":\"Old\"}]");
            var user = Uri.EscapeDataString("{\"Login\":\"" + login + "\",\"Password\":\"secret1\",\"Email\":\"bob@mail.example\"}");
            await new HttpClient().GetStringAsync(AppFixture.Server.Url + "registration.ashx?action=registration&units=" + units + "&user=" + user);
            var phone = AppFixture.SignIn(login, "secret1");
            phone.Run("tap 9");
            // tap 9 and then tap 11 lead to the add-device page.
            Assert.Contains("== PageBlock ==", phone.Run("tap 11"));
            return phone;
        }

        [Fact]
        public void StepOneOpensStepTwoOnlyWithTheAgreementChecked()
        {
            var phone = StepOne("u" + Fresh());
            // A second tap 5 clears the agreement, so Next stays on step 1 without an alert.
            // Checking it again lets Next open step 2.
            phone.Run("tap 5");
            var screen = phone.Run("tap 6");
            Assert.IsType<PageRegistration>(phone.Page);
            Assert.DoesNotContain("alert:", screen);

            phone.Run("tap 5");
            screen = phone.Run("tap 6");
            Assert.IsType<PageRegConfirm>(phone.Page);
            // The model picker starts empty with four entries, indexed 0 to 3.
            Assert.Contains("picker \"\" [0 GoSafe G6s | 1 GoSafe G79 (OBD) | 2 GoSafe G626 | 3 GoSafe 911]", screen);
        }

        [Fact]
        public void StepOneAlertsOnShortFieldsBadOrTakenLoginAndPasswordMismatch()
        {
            // The five-character password counts as not filled in, while secret1 passes.
            Assert.Contains("Fill in all the fields", StepOne("u" + Fresh(), "short", "short").Run("tap 6"));
            Assert.Contains("The login contains characters that are not allowed", StepOne("1bad login").Run("tap 6"));
            Assert.Contains("The passwords do not match", StepOne("u" + Fresh(), "secret1", "secret2").Run("tap 6"));
            Assert.Contains("This login is already taken", StepOne("alex").Run("tap 6"));
        }

        [Fact]
        public void StepTwoRegistersAndTheNewLoginSignsInToItsUnit()
        {
            var login = "u" + Fresh();
            var phone = StepTwo(login);
            // tap 8 submits. The app goes back to sign-in with the new login filled in.
            var screen = phone.Run("tap 8");
            Assert.Contains("Registration complete. You can now sign in.", screen);
            Assert.IsType<PageAuth>(phone.Page);
            Assert.Contains("entry [Login] \"" + login + "\"", screen);

            phone.Run("tap 5");
            Assert.IsType<PageMap>(phone.Page);
            // The new user's unit is listed, without a position yet.
            Assert.Contains("row: status #000000 | Car " + login + " | No position yet", phone.Run("tap 7"));
            screen = AppFixture.Do(phone, phone.Run(""), "tap", "button (car_off)");
            Assert.Contains("share: Device: Car " + login, AppFixture.Do(phone, screen, "tap", "image share"));
        }

        [Fact]
        public void StepTwoAlertsOnMissingModelBadEmailBadPhoneAndTakenDevice()
        {
            var phone = StepOne("u" + Fresh());
            // Step 2 is filled without picking a model.
            phone.Run("tap 6");
            phone.Run("type 2 bob@mail.example");
            phone.Run("type 4 " + Fresh());
            phone.Run("type 6 Car");
            phone.Run("type 7 +79991234567");
            Assert.Contains("Fill in all the fields", phone.Run("tap 8"));

            phone = StepTwo("u" + Fresh());
            phone.Run("type 2 bob@mail");
            Assert.Contains("Enter a valid e-mail address", phone.Run("tap 8"));
            phone.Run("type 2 bob@mail.example");
            phone.Run("type 7 12345");
            Assert.Contains("Enter a valid phone number", phone.Run("tap 8"));
            phone.Run("type 7 +79991234567");
            // A device code that is already seeded is refused, and the page stays on step 2.
            phone.Run("type 4 354868050000101");
            Assert.Contains("This device is already registered", phone.Run("tap 8"));
            Assert.IsType<PageRegConfirm>(phone.Page);
        }

        [Fact]
        public void ScanPutsTheCodeInTheImeiFieldAndNoCodeLeavesIt()
        {
            var phone = StepOne("u" + Fresh());
            phone.Run("tap 6");
            // tap 5 is the scan button. With no code queued the typed text stays; after scan
            // queues a code, the next tap puts that code in the field.
            phone.Run("type 4 typed");
            Assert.Contains("entry [Device code (IMEI)] \"typed\"", phone.Run("tap 5"));
            phone.Run("scan 354868000000555");
            Assert.Contains("entry [Device code (IMEI)] \"354868000000555\"", phone.Run("tap 5"));
        }

        [Fact]
        public async Task AddDeviceShowsSuccessAndTheNewUnitInTheListAndOnTheServer()
        {
            var login = "u" + Fresh();
            var imei = Fresh();
            var phone = await NewUserOnPageBlock(login);
            // Model index 2 is the one that the server stores as the type checked at the end.
            phone.Run("pick 2 2");
            phone.Run("scan " + imei);
            phone.Run("tap 4");
            phone.Run("type 5 Bus");
            phone.Run("type 6 +79991234568");
            var screen = phone.Run("tap 7");
            Assert.Contains("The device has been added", screen);
            Assert.IsType<PageMap>(phone.Page);
            Assert.Contains("row: status #000000 | Bus | No position yet", phone.Run("tap 15"));
            var saved = AppFixture.Server.Data["Users"].Single(u => (string)u["Login"] == login)["Units"];
            Assert.Contains(saved, u => (string)u["Imei"] == imei && (string)u["Type"] == "Gosafe626");
        }

        [Fact]
        public async Task AddDeviceAlertsOnMissingDataBadPhoneAndTakenDevice()
        {
            var phone = await NewUserOnPageBlock("u" + Fresh());
            // A seeded code is typed but no model is picked, so the missing-data alert comes
            // first.
            phone.Run("type 3 354868050000102");
            phone.Run("type 5 Bus");
            phone.Run("type 6 +79991234568");
            Assert.Contains("Fill in all the fields", phone.Run("tap 7"));
            phone.Run("pick 2 2");
            phone.Run("type 6 +7999123");
            Assert.Contains("Enter a valid phone number", phone.Run("tap 7"));
            phone.Run("type 6 +79991234568");
            // Once the model and phone are valid, the seeded code is refused, and the page stays
            // on PageBlock.
            Assert.Contains("This device is already registered", phone.Run("tap 7"));
            Assert.Contains("== PageBlock ==", phone.Run(""));
        }
    }
}
