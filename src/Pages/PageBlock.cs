/*
 * Registers a new device. The user picks a model from the registration-enabled entries of
 * ProgramData.UnitsInfo, types or scans an IMEI, and enters a name and a SIM phone number. The add
 * button's handler checks the inputs and asks HttpRest.CheckBlock whether the IMEI and model type
 * are acceptable. It then calls HttpRest.AddBlock and pops the page on success. All controls sit
 * on the inherited Rl relative layout, each placed under the one before it.
 */
namespace AlsaRex.Pages
{
    using System;
    using System.Linq;
    using Acr.BarCodes;
    using Exts;
    using Model;
    using Resx;
    using Xamarin.Forms;
    using Controls;
    using Helpers;
    using Layout = Xamarin.Forms.Layout;

    class PageBlock : PageRoot
    {
        public PageBlock()
        {
            var pModels = new Controls.ExtendedPicker { Title = AppResources.TitleModelSelect };

            // Picker item i is the i-th entry of this filtered array, so the picker's
            // SelectedIndex can later be mapped back to a model.
            var infos = (from info in ProgramData.UnitsInfo where info.ShowInRegistrationList select info).ToArray();
            foreach (var info in infos) pModels.Items.Add(info.Title);

            var enDeviceImei = new ExtendedEntry { Placeholder = AppResources.RegDeviceImei, Keyboard = Keyboard.Email };
            var enDeviceName = new ExtendedEntry { Placeholder = AppResources.RegDeviceName, Keyboard = Keyboard.Text };
            // Any edit that would push the name past 255 characters is undone by restoring the
            // previous text.
            enDeviceName.TextChanged += (s, e) => { if (e.NewTextValue.Length > 255)
                (s as ExtendedEntry).Text = e.OldTextValue; };
            var enPhoneNum = new ExtendedEntry { Placeholder = AppResources.RegDeviceSim, Keyboard = Keyboard.Telephone };
            // Same rollback as the name field, with the phone number capped at 15 characters.
            enPhoneNum.TextChanged += (s, e) => { if (e.NewTextValue.Length > 15)
                (s as ExtendedEntry).Text = e.OldTextValue; };

            var btnBack = new ExtendedButton(TextAlignment.Center) {Text = AppResources.Back};
            btnBack.Clicked += GoBack;
            var btnReg = new ExtendedButton(TextAlignment.Center) {Text = AppResources.AddTitle};

            var btnBarCode = new ExtendedButton(TextAlignment.Center) { Text = "sc" };
            btnBarCode.Clicked += async (s, e) =>
            {
                // The IMEI field is overwritten only when the scan succeeds, so a cancelled or
                // failed scan keeps what was typed.
                var result = await BarCodes.Instance.Read(new BarCodeReadConfiguration { TryHarder = true, PureBarcode = true, TopText = "", BottomText = "" });
                if (result.Success)
                    enDeviceImei.Text = result.Code;
            };

            // The handler below captures this flag to block re-entry. It is set before the first
            // await, so a second tap while checks are pending returns at once. Each failure branch
            // clears it again; the success path leaves it set because the page is popped.
            var inAction = false;

            btnReg.Clicked += async (s, e) =>
            {
                if (inAction)
                    return;
                inAction = true;
                StartLoading();
                // A SelectedIndex of -1 means no model has been chosen yet.
                if (string.IsNullOrWhiteSpace(enDeviceImei.Text) || string.IsNullOrWhiteSpace(enDeviceName.Text) || string.IsNullOrWhiteSpace(enPhoneNum.Text) || pModels.SelectedIndex == -1)
                {
                    StopLoading();
                    await DisplayAlert(AppResources.NewBlockTitle, AppResources.RegNotAllData, "OK");
                    inAction = false;
                    return;
                }
                if (!enPhoneNum.Text.IsPhoneNumber())
                {
                    StopLoading();
                    await DisplayAlert(AppResources.RegTitle, AppResources.RegPhoneNotValid, "OK");
                    inAction = false;
                    return;
                }

                // Applies the same filter as in the constructor so the picker index lines up. This
                // relies on UnitsInfo being unchanged since the page was built.
                var model = ProgramData.UnitsInfo.Where(info => info.ShowInRegistrationList).ToArray()[pModels.SelectedIndex];

                var resCheck = await HttpRest.CheckBlock(enDeviceImei.Text, model.Type);
                // An empty string from CheckBlock means the device is acceptable; any other text
                // is shown to the user as the reason.
                if (resCheck != string.Empty)
                {
                    StopLoading();
                    await DisplayAlert(AppResources.NewBlockTitle, resCheck, "OK");
                    inAction = false;
                    return;
                }

                var res = await HttpRest.AddBlock(model.Type, enDeviceImei.Text, enDeviceName.Text, enPhoneNum.Text);

                if (!res)
                {
                    StopLoading();
                    await DisplayAlert(AppResources.RegTitle, AppResources.NewBlockFail, "OK");
                    inAction = false;
                    return;
                }
                
                StopLoading();
                await DisplayAlert(AppResources.NewBlockTitle, AppResources.NewBlockSuccess, "OK");
                await Navigation.PopAsync();
            };

            var imHeader = new Image { Source = "logo", Aspect = Aspect.AspectFit };


            // The header takes half of the height left after 6.5 DH is set aside for the form. For
            // example, a height of 800 with DH 50 gives (800 - 325) / 2 = 237.5.
            Rl.Children.Add(imHeader,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => (p.Height - (Design.DH * 6.5))/2));

            // On tablets, the left offset and width are fractions of the parent width. On phones
            // there is a margin of 1.5 DH on each side.
            Rl.Children.Add(pModels,
                Constraint.RelativeToParent(p => Design.IsTablet ? p.Width * Design.TabletOffset : Design.DH * 1.5),
                Constraint.RelativeToView(imHeader, (p, v) => v.Y + v.Height + (Design.DH / 4)),
                Constraint.RelativeToParent(p => Design.IsTablet ? p.Width * Design.TabletWidth : p.Width - 2 * Design.DH * 1.5),
                Constraint.RelativeToParent(p => Design.DH));

            // The IMEI field is DP + DH narrower than the picker. The scan button, placed DP to
            // its right and DH wide, therefore ends flush with the picker's right edge.
            Rl.Children.Add(enDeviceImei,
                Constraint.RelativeToView(pModels, (p, v) => v.X),
                Constraint.RelativeToView(pModels, (p, v) => v.Y + v.Height + (Design.DH / 4)),
                Constraint.RelativeToView(pModels, (p, v) => v.Width - Design.DP - Design.DH),
                Constraint.RelativeToParent(p => Design.DH));
            Rl.Children.Add(btnBarCode,
                Constraint.RelativeToView(enDeviceImei, (p, v) => v.X + v.Width + Design.DP),
                Constraint.RelativeToView(enDeviceImei, (p, v) => v.Y),
                Constraint.RelativeToParent(p => Design.DH),
                Constraint.RelativeToParent(p => Design.DH));

            Rl.Children.Add(enDeviceName,
                Constraint.RelativeToView(pModels, (p, v) => v.X),
                Constraint.RelativeToView(enDeviceImei, (p, v) => v.Y + v.Height + Design.DH / 4),
                Constraint.RelativeToView(pModels, (p, v) => v.Width),
                Constraint.RelativeToParent(p => Design.DH));

            Rl.Children.Add(enPhoneNum,
                Constraint.RelativeToView(pModels, (p, v) => v.X),
                Constraint.RelativeToView(enDeviceName, (p, v) => v.Y + v.Height + Design.DH / 4),
                Constraint.RelativeToView(pModels, (p, v) => v.Width),
                Constraint.RelativeToParent(p => Design.DH));
            Rl.Children.Add(btnReg,
                Constraint.RelativeToView(pModels, (p, v) => v.X),
                Constraint.RelativeToView(enPhoneNum, (p, v) => v.Y + v.Height + Design.DH / 4),
                Constraint.RelativeToView(pModels, (p, v) => v.Width),
                Constraint.RelativeToParent(p => Design.DH));
            // The top is btnReg.Y + 2 × height + DH/2. With a row height of DH, this leaves a 1.5
            // DH gap under the add button.
            Rl.Children.Add(btnBack,
                Constraint.RelativeToView(btnReg, (p, v) => v.X),
                Constraint.RelativeToView(btnReg, (p, v) => v.Y + v.Height * 2 + 2 * Design.DH / 4),
                Constraint.RelativeToView(btnReg, (p, v) => v.Width),
                Constraint.RelativeToParent(p => Design.DH));
        }

        /// <summary>
        /// The hardware back button pops this page, and returning true marks the press as handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();
            return true;
        }

        /// <summary>
        /// This is async void because it is attached directly as a Clicked event handler.
        /// </summary>
        private async void GoBack(object s, EventArgs e) => await Navigation.PopAsync();
    }
}
