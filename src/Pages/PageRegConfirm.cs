/*
 * Builds a registration form that collects an email, a device model, a device identifier, a device
 * name and a phone number, and submits them with the login and password passed to the constructor.
 * The register handler validates the fields, checks the identifier with HttpRest.CheckBlock, then
 * calls HttpRest.Registration. On success it saves the credentials to ProgramData.Settings and
 * returns to the navigation root. The picker's items and the handler's index lookup filter
 * ProgramData.UnitsInfo the same way, so a picker index maps to the matching unit.
 */
using AlsaRex.Controls;
using AlsaRex.Exts;
using AlsaRex.Helpers;
using AlsaRex.Resx;
using System;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace AlsaRex.Pages
{
	public class PageRegConfirm : PageRoot
	{
		ExtendedEntry enEmail;
		ExtendedEntry enDeviceImei;
		ExtendedPicker pModels;
		ExtendedEntry enDeviceName;
		ExtendedEntry enPhoneNum;

		/// <summary>
		/// Blocks repeated register taps while a submission is in progress; every failure path
		/// clears it before returning.
		/// </summary>
		bool inAction = false;

		public PageRegConfirm(string login, string password)
		{
			enEmail = new ExtendedEntry { Placeholder = AppResources.RegMail };
			enEmail.Keyboard = Keyboard.Email;
			enEmail.TextChanged += (s, e) =>
			{
				// A change that would exceed 255 characters is reverted to the previous text, so
				// pasting a longer string leaves the field unchanged rather than truncating it.
				if (e.NewTextValue.Length > 255)
					(s as ExtendedEntry).Text = e.OldTextValue;
			};

			enDeviceImei = new ExtendedEntry { Placeholder = AppResources.RegDeviceImei };
			enDeviceImei.Keyboard = Keyboard.Email;
			enDeviceImei.TextChanged += (s, e) =>
			{
				if (e.NewTextValue.Length > 255)
					(s as ExtendedEntry).Text = e.OldTextValue;
			};

			pModels = new ExtendedPicker { Title = AppResources.TitleModelSelect };

			enDeviceName = new ExtendedEntry { Placeholder = AppResources.RegDeviceName };
			enDeviceName.Keyboard = Keyboard.Text;

			enPhoneNum = new ExtendedEntry { Placeholder = AppResources.RegDeviceSim };
			enPhoneNum.Keyboard = Keyboard.Telephone;
			enPhoneNum.TextChanged += (s, e) =>
			{
				// Same revert rule as the other fields, with a limit of 15 characters.
				if (e.NewTextValue.Length > 15)
					(s as ExtendedEntry).Text = e.OldTextValue;
			};

			// Item order here must match the filtered array indexed in the register handler.
			foreach (var info in ProgramData.UnitsInfo.Where(info => info.ShowInRegistrationList))
				pModels.Items.Add(info.Title);

			var btBack = new ExtendedButton(TextAlignment.Center)
			{
				Text = AppResources.Back
			};

			var btReg = new ExtendedButton(TextAlignment.Center)
			{
				Text = AppResources.RegTitle
			};

			btBack.Clicked += async (s, e) => await Navigation.PopAsync();

			var btScanCode = new ExtendedButton(TextAlignment.Center)
			{
				Text = "sc"
			};

			btScanCode.Clicked += async (s, e) =>
			{
				// Only a successful read overwrites the identifier field; a failed or cancelled
				// scan leaves it as it was.
				var result = await Acr.BarCodes.BarCodes.Instance.Read(new Acr.BarCodes.BarCodeReadConfiguration { TopText = "", BottomText = "" }, default(CancellationToken));
				if (result.Success)
					enDeviceImei.Text = result.Code;
			};

			inAction = false;

			btReg.Clicked += async (s, e) =>
			{
				if (inAction)
					return;
				inAction = true;
				// Loading starts before validation, so each early return below stops it before
				// showing its alert.
				StartLoading();
				// Every text field must hold non-whitespace text, and a model must be chosen
				// (SelectedIndex -1 means none is selected).
				if (string.IsNullOrWhiteSpace(enEmail.Text) ||
					string.IsNullOrWhiteSpace(enDeviceImei.Text) ||
					string.IsNullOrWhiteSpace(enDeviceName.Text) ||
					string.IsNullOrWhiteSpace(enPhoneNum.Text) ||
					pModels.SelectedIndex == (-1))
				{
					StopLoading();
					await DisplayAlert(AppResources.RegTitle, AppResources.RegNotAllData, "OK");
					inAction = false;
					return;
				}

				// Checks run in order and stop at the first failure, so only one alert is shown
				// per tap.
				if (!enEmail.Text.IsEmailAddress())
				{
					StopLoading();
					await DisplayAlert(AppResources.RegTitle, AppResources.RegEmailNotValid, "OK");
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

				// Rebuilds the same filtered sequence used to fill the picker, so picker index 2
				// selects the third unit with ShowInRegistrationList set.
				var unitInfo = ProgramData.UnitsInfo.Where(info => info.ShowInRegistrationList).ToArray()[pModels.SelectedIndex];

				var resCheckBlock = await HttpRest.CheckBlock(enDeviceImei.Text, unitInfo.Type);
				// An empty result means the identifier may proceed; any other string is shown to
				// the user as the reason.
				if (resCheckBlock != string.Empty)
				{
					StopLoading();
					await DisplayAlert(AppResources.RegTitle, resCheckBlock, "OK");
					inAction = false;
					return;
				}

				var res = await HttpRest.Registration(login, enEmail.Text, password, unitInfo.Type, enDeviceImei.Text, enDeviceName.Text, enPhoneNum.Text);

				if (!res.Status)
				{
					StopLoading();
					// The resource text and the server's error appear on separate lines.
					await DisplayAlert(AppResources.RegTitle, AppResources.RegFailed + Environment.NewLine + res.Error, "OK");
					inAction = false;
					return;
				}
				StopLoading();
				await DisplayAlert(AppResources.RegTitle, AppResources.RegSuccess, "OK");


				// Credentials are stored only after a successful registration and after the
				// success alert is dismissed.
				ProgramData.Settings.Login = login;
				ProgramData.Settings.Password = password;

				await this.Navigation.PopToRootAsync();
			};

			var imgLogo = new Image
			{
				Source = "logo",
				Aspect = Aspect.AspectFit
			};

			// The logo height is half of what remains after reserving 6.5 × Design.DH; for
			// example, with a parent height of 800 and a Design.DH of 50, the height is (800 −
			// 325) / 2 = 237.5.
			Rl.Children.Add(
				imgLogo,
				Constraint.RelativeToParent(p => (0)),
				Constraint.RelativeToParent(p => (0)),
				Constraint.RelativeToParent(p => (p.Width)),
				Constraint.RelativeToParent(p => (p.Height - (Design.DH * 6.5)) / 2));

			// On a tablet, x and width are fractions of the parent width; otherwise there is a 1.5
			// × Design.DH margin on each side.
			Rl.Children.Add(
				enEmail,
				Constraint.RelativeToParent(p => Design.IsTablet ? p.Width * Design.TabletOffset : (Design.DH * 1.5)),
				Constraint.RelativeToView(imgLogo, (p, v) => (v.Y + v.Height + (Design.DH / 4))),
				Constraint.RelativeToParent(p => Design.IsTablet ? p.Width * Design.TabletWidth : (p.Width - (2 * Design.DH * 1.5))),
				Constraint.RelativeToParent(p => (Design.DH))
				);

			Rl.Children.Add(
				pModels,
				Constraint.RelativeToView(enEmail, (p, v) => (v.X)),
				Constraint.RelativeToView(enEmail, (p, v) => (v.Y + v.Height + (Design.DH / 4))),
				Constraint.RelativeToView(enEmail, (p, v) => (v.Width)),
				Constraint.RelativeToParent(p => (Design.DH))
				);

			// The width is reduced by Design.DP plus Design.DH to leave room for the square scan
			// button placed to its right.
			Rl.Children.Add(
				enDeviceImei,
				Constraint.RelativeToView(pModels, (p, v) => (v.X)),
				Constraint.RelativeToView(pModels, (p, v) => (v.Y + v.Height + (Design.DH / 4))),
				Constraint.RelativeToView(pModels, (p, v) => (v.Width - (Design.DP) - (Design.DH))),
				Constraint.RelativeToParent(p => (Design.DH))
				);

			Rl.Children.Add(
				btScanCode,
				Constraint.RelativeToView(enDeviceImei, (p, v) => (v.X + v.Width + Design.DP)),
				Constraint.RelativeToView(enDeviceImei, (p, v) => (v.Y)),
				Constraint.RelativeToParent(p => (Design.DH)),
				Constraint.RelativeToParent(p => (Design.DH))
				);

			Rl.Children.Add(
				enDeviceName,
				Constraint.RelativeToView(pModels, (p, v) => (v.X)),
				Constraint.RelativeToView(enDeviceImei, (p, v) => (v.Y + v.Height + (Design.DH / 4))),
				Constraint.RelativeToView(pModels, (p, v) => (v.Width)),
				Constraint.RelativeToParent(p => (Design.DH))
				);

			Rl.Children.Add(
				enPhoneNum,
				Constraint.RelativeToView(pModels, (p, v) => (v.X)),
				Constraint.RelativeToView(enDeviceName, (p, v) => (v.Y + v.Height + (Design.DH / 4))),
				Constraint.RelativeToView(pModels, (p, v) => (v.Width)),
				Constraint.RelativeToParent(p => (Design.DH))
				);

			Rl.Children.Add(
				btReg,
				Constraint.RelativeToView(pModels, (p, v) => (v.X)),
				Constraint.RelativeToView(enPhoneNum, (p, v) => (v.Y + v.Height + (Design.DH / 4))),
				Constraint.RelativeToView(pModels, (p, v) => (v.Width)),
				Constraint.RelativeToParent(p => (Design.DH))
				);

			// The y offset skips one extra row height plus a gap, leaving an empty row between the
			// register and back buttons.
			Rl.Children.Add(
				btBack,
				Constraint.RelativeToView(btReg, (p, v) => (v.X)),
				Constraint.RelativeToView(btReg, (p, v) => (v.Y + (v.Height * 2) + ((Design.DH / 4) * 2))),
				Constraint.RelativeToView(btReg, (p, v) => (v.Width)),
				Constraint.RelativeToParent(p => (Design.DH))
				);
		}

		/// <summary>
		/// Pops this page itself and returns true, so the press counts as handled.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			this.Navigation.PopAsync();
			return true;
		}
	}
}
