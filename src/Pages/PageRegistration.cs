/*
 * Builds a sign-up form with a login field, two password fields, an agreement checkbox and
 * register and back buttons, and lays them out as a column of fixed-height rows under a logo.
 * Pressing register checks the agreement box, then runs local checks in order, then asks the
 * server whether the login is taken, and only then opens the confirmation page with the login and
 * password. A captured busy flag keeps overlapping taps from starting a second check while an
 * earlier one is still awaiting. The keyboard event is subscribed only while the page is on
 * screen.
 */
using System;
using AlsaRex.Controls;
using AlsaRex.Exts;
using AlsaRex.Helpers;
using AlsaRex.Resx;
using Xamarin.Forms;

namespace AlsaRex.Pages
{
    public class PageRegistration : PageRoot
    {
        #region Events
        /// <summary>
        /// The back button clicked event
        /// </summary>
        /// <param name="s">S.</param>
        /// <param name="e">E.</param>
        async void OnButtonBackClicked(object s, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AlsaRex.Pages.PageRegistration"/> class.
        /// </summary>
        public PageRegistration()
        {
            var enLogin = new ExtendedEntry
            {
                Placeholder = AppResources.RegName,
                Keyboard = Keyboard.Text
            };

            // An edit that would go past 255 characters is undone by restoring the previous text,
            // not cut short: pasting 300 characters into an empty field leaves it empty.
            enLogin.TextChanged += (s, e) =>
            {
                if (e.NewTextValue.Length > 255)
                    (s as ExtendedEntry).Text = e.OldTextValue;
            };

            var enPassword = new ExtendedEntry
            {
                Placeholder = AppResources.RegPassword,
                IsPassword = true
            };

            enPassword.TextChanged += (s, e) =>
            {
                if (e.NewTextValue.Length > 255)
                    (s as ExtendedEntry).Text = e.OldTextValue;
            };

            var enPasswordConfirm = new ExtendedEntry
            {
                Placeholder = AppResources.RegPasswordConfirm,
                IsPassword = true
            };

            enPasswordConfirm.TextChanged += (s, e) =>
            {
                if (e.NewTextValue.Length > 255)
                    (s as ExtendedEntry).Text = e.OldTextValue;
            };

            // Pressing the keyboard's completion key moves focus down the form: login, then
            // password, then confirmation. The confirmation field has no such handler.
            enLogin.Completed += (s, e) =>
            {
                enPassword.Focus();
            };

            enPassword.Completed += (s, e) =>
            {
                enPasswordConfirm.Focus();
            };

            var btnRegister = new ExtendedButton(TextAlignment.Center)
            {
                Text = AppResources.RegEmailConfirmCheck
            };

            var btnBack = new ExtendedButton(TextAlignment.Center)
            {
                Text = AppResources.Back
            };

            btnBack.Clicked += OnButtonBackClicked;

            var chUserAgreement = new CheckerAwesome(Design.ButtonTextLight, AppResources.RegUserAdreement0, FontAwesomeLabel.FACheck,
                false, AppResources.RegUserAdreement1, "http://map.example/Eula.pdf");

            // The flag is captured by the click handler and persists between clicks. Every return
            // path sets it back to false, so a tap made during an await is ignored instead of
            // running a second check.
            var inAction = false;
            btnRegister.Clicked += async (s, e) =>
            {
                // If the agreement box is unchecked the tap does nothing at all, with no alert
                // shown.
                if (chUserAgreement.IsChecked && !inAction)
                {
                    inAction = true;

                    StartLoading();
                    // Blank fields and passwords shorter than 6 characters share one message. For
                    // example, a 5-character password such as "abc12" stops here, before the login
                    // format or the password match is checked.
                    if (string.IsNullOrWhiteSpace(enLogin.Text) || string.IsNullOrWhiteSpace(enPassword.Text)
                                        || string.IsNullOrWhiteSpace(enPasswordConfirm.Text) || enPassword.Text.Length < 6
                                        || enPasswordConfirm.Text.Length < 6)
                    {
                        // Loading is stopped before each alert, so the indicator is not left
                        // showing behind the dialog.
                        StopLoading();
                        await DisplayAlert(AppResources.RegTitle, AppResources.RegNotAllData, "OK");
                        inAction = false;
                        return;
                    }

                    if (!enLogin.Text.IsLoginValid())
                    {
                        StopLoading();
                        await DisplayAlert(AppResources.RegTitle, AppResources.RegExLoginNoValid, "OK");
                        inAction = false;
                        return;
                    }

                    // The match test comes after the length test, so both passwords are already
                    // known to be at least 6 characters long.
                    if (enPassword.Text != enPasswordConfirm.Text)
                    {
                        StopLoading();
                        await DisplayAlert(AppResources.RegTitle, AppResources.RegPasswordFail, "OK");
                        inAction = false;
                        return;
                    }

                    // The server is asked about the login only after every local check has passed,
                    // so input that is sure to fail never causes a request.
                    var exists = await HttpRest.CheckUserId(HttpRest.UserIdType.Login, enLogin.Text);
                    if (exists)
                    {
                        StopLoading();
                        await DisplayAlert(AppResources.RegTitle, AppResources.RegExLogin, "OK");
                        inAction = false;
                        return;
                    }

                    StopLoading();
                    // The confirmation page gets the login and password that passed the checks
                    // above.
                    await Navigation.PushAsync(new PageRegConfirm(enLogin.Text, enPassword.Text));
                    inAction = false;
                }
            };

            var imLogo = new Image()
            {
                Source = "logo",
                Aspect = Aspect.AspectFit
            };

            // The logo takes half of what is left after reserving 6.5 DH for the rows below. With
            // a parent 800 high and DH 50, its height is (800 - 325) / 2 = 237.5.
            Rl.Children.Add(imLogo,
                                         Constraint.RelativeToParent(p => 0),
                                         Constraint.RelativeToParent(p => 0),
                                         Constraint.RelativeToParent(p => p.Width),
                                         Constraint.RelativeToParent(p => (p.Height - Design.DH * 6.5) / 2)
                                        );

            // The login field sets the column's left edge and width: a fraction of the parent
            // width on tablets, otherwise an inset of 1.5 DH on each side. The rows below copy its
            // X and width.
            Rl.Children.Add(enLogin,
                                Constraint.RelativeToParent(p => Design.IsTablet ? p.Width * Design.TabletOffset : Design.DH * 1.5),
                                Constraint.RelativeToView(imLogo, (p, v) => v.Y + v.Height + Design.DH / 4),
                                Constraint.RelativeToParent(p => Design.IsTablet ? p.Width * Design.TabletWidth : p.Width - 2 * Design.DH * 1.5),
                                Constraint.RelativeToParent(p => Design.DH)
                               );

            Rl.Children.Add(enPassword,
                                Constraint.RelativeToView(enLogin, (p, v) => v.X),
                                Constraint.RelativeToView(enLogin, (p, v) => v.Y + v.Height + Design.DH / 4),
                                Constraint.RelativeToView(enLogin, (p, v) => v.Width),
                                Constraint.RelativeToParent(p => Design.DH)
                               );

            Rl.Children.Add(enPasswordConfirm,
                                Constraint.RelativeToView(enPassword, (p, v) => v.X),
                                Constraint.RelativeToView(enPassword, (p, v) => v.Y + v.Height + Design.DH / 4),
                                Constraint.RelativeToView(enPassword, (p, v) => v.Width),
                                Constraint.RelativeToParent(p => Design.DH)
                               );

            // The agreement row starts at x 0 and spans the full parent width, unlike the inset
            // fields around it.
            Rl.Children.Add(chUserAgreement,
                                Constraint.RelativeToView(enPasswordConfirm, (p, v) => 0),
                                Constraint.RelativeToView(enPasswordConfirm, (p, v) => v.Y + v.Height + Design.DH / 4),
                                Constraint.RelativeToView(enPasswordConfirm, (p, v) => p.Width),
                                Constraint.RelativeToParent(p => Design.DH)
                               );

            Rl.Children.Add(btnRegister,
                                Constraint.RelativeToView(enPasswordConfirm, (p, v) => v.X),
                                Constraint.RelativeToView(chUserAgreement, (p, v) => v.Y + v.Height + Design.DH / 4),
                                Constraint.RelativeToView(enPasswordConfirm, (p, v) => v.Width),
                                Constraint.RelativeToParent(p => Design.DH)
                               );

            // Both button rows are DH high, so the agreement row's bottom plus one more DH plus
            // DH/4 places the back button one row and one gap below the register button.
            Rl.Children.Add(btnBack,
                               Constraint.RelativeToView(btnRegister, (p, v) => v.X),
                               Constraint.RelativeToView(chUserAgreement, (p, v) => v.Y + v.Height * 2 + 2 * Design.DH / 4),
                               Constraint.RelativeToView(btnRegister, (p, v) => v.Width),
                               Constraint.RelativeToParent(p => Design.DH)
                              );
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so the page does its own pop.
        /// The pop is not awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each subscription is paired with the unsubscribe in OnDisappearing, so the handler
            // runs only while this page is shown and is not added twice when the page appears
            // again.
            KeyboardHelper.KeyboardChanged += KeyboardHelper_KeyboardChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            KeyboardHelper.KeyboardChanged -= KeyboardHelper_KeyboardChanged;
        }

        double _keyboardH;
        bool _isKeyboardPresent;
        /// <summary>
        /// Records the keyboard's height and visibility, then forces the layout to run again so the
        /// relative constraints are re-evaluated.
        /// </summary>
        void KeyboardHelper_KeyboardChanged(object sender, KeyboardHelperEventArgs e)
        {
            _keyboardH = e.Height;
            _isKeyboardPresent = e.Visible;
            Rl.ForceLayout();
        }
        #endregion

    }
}
