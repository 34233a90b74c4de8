/*
 * Builds a sign-in page whose controls are laid out in a relative layout, prefilled from saved
 * settings, and optionally submitted automatically when the page is created. Sign-in calls the
 * REST helper to authenticate and load units, starts three further downloads in the background,
 * saves the credentials according to the checkbox, and then pushes the map page. A shared keyboard
 * flag, set by the entries' focus handlers, collapses the map image to zero height so the entries
 * move up while typing.
 */
using System;
using System.Threading.Tasks;
using AlsaRex.Controls;
using AlsaRex.Helpers;
using AlsaRex.Resx;
using Xamarin.Forms;

namespace AlsaRex.Pages
{
    public class PageAuth : PageRoot
    {
        private readonly CheckerAwesome chSave;

        private readonly ExtendedEntry enLogin;
        private readonly ExtendedEntry enPassword;

        private bool _isKeyboardPresent;
        /// <summary>
        /// Guards against overlapping sign-in attempts, for example a button tap while the
        /// automatic sign-in is still running; it is reset in the finally block.
        /// </summary>
        private bool inAction;

        /// <summary>
        /// When checkForAutoSignIn is false, the saved AutoSignIn setting is ignored and the user
        /// must tap the login button.
        /// </summary>
        public PageAuth(bool checkForAutoSignIn = true)
        {
            enLogin = new ExtendedEntry{Placeholder = AppResources.Login, Keyboard = Keyboard.Text};
            enPassword = new ExtendedEntry
            {
                Placeholder = AppResources.Password,
                IsPassword = true,
            };

            var lbForget = new ExtendedLabel
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Design.White,
                Text = AppResources.TitleForgetPass,
                HorizontalTextAlignment = TextAlignment.End,
            };

            var btnLogin = new ExtendedButton(TextAlignment.Center)
            {
                Text = AppResources.PageAutorization,
                BorderWidth = 0,
                BackgroundColor = Design.ButtonBackYellow
            };

            var btnReg = new ExtendedButton(TextAlignment.Center)
            {
                Text = AppResources.RegTitle,
                BorderWidth = 0,
                BackgroundColor = Color.Transparent,
                TextColor = Design.ButtonTextLight,
            };

            // The checkbox starts with the saved AutoSignIn value, and its state is written back
            // to both AutoSignIn and the password setting after a successful sign-in.
            chSave = new CheckerAwesome(Design.ButtonTextLight, AppResources.TitleSavePass, FontAwesomeLabel.FACheck, ProgramData.Settings.AutoSignIn);

            btnReg.Clicked += OnBtnRegisterClicked;
            btnLogin.Clicked += OnBtnLoginClicked;

            enLogin.Focused += OnEnLoginFocused;
            enLogin.Unfocused += OnEnLoginUnfocused;
            enLogin.TextChanged += OnEnLoginTextChanged;
            enLogin.Completed += OnEnLoginCompleted;

            enPassword.Focused += OnEnPasswordFocused;
            enPassword.Completed += OnEnPasswordCompleted;
            enPassword.Unfocused += OnEnPasswordUnfocused;

            var imgLogo = new Image
            {
                Source = "logo",
                Aspect = Aspect.AspectFit
            };
            var imgMap = new Image
            {
                Source = "logo_map",
                Aspect = Aspect.AspectFit
            };

            // The logo's height is half of what remains after reserving 6.5 DH, for example (800 -
            // 325) / 2 = 237.5 with a parent height of 800 and a DH of 50.
            Rl.Children.Add(imgLogo,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => (p.Height - Design.DH * 6.5) / 2));

            // This image sits directly under the logo, and its height comes from GetLogoTop, which
            // drops to zero while the keyboard is shown.
            Rl.Children.Add(imgMap,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToView(imgLogo, (p, v) => v.Y + v.Height),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(GetLogoTop));

            // On phones the entry is inset by 1.5 DH on each side, so a width of 400 with a DH of
            // 50 gives x = 75 and width = 250; tablets use fractions of the parent width instead.
            Rl.Children.Add(enLogin,
                Constraint.RelativeToParent(p => Design.IsTablet ? p.Width * Design.TabletOffset : Design.DH * 1.5),
                Constraint.RelativeToView(imgMap, (p, v) => v.Y + v.Height + Design.DH / 4),
                Constraint.RelativeToParent(p => Design.IsTablet ? p.Width * Design.TabletWidth : p.Width - 2 * Design.DH * 1.5),
                Constraint.RelativeToParent(p => Design.DH));

            Rl.Children.Add(enPassword,
                Constraint.RelativeToView(enLogin, (p, v) => v.X),
                Constraint.RelativeToView(enLogin, (p, v) => v.Y + v.Height + Design.DH / 4),
                Constraint.RelativeToView(enLogin, (p,v)=>v.Width),
                Constraint.RelativeToParent(p => Design.DH));

            Rl.Children.Add(btnLogin,
                Constraint.RelativeToView(enPassword, (p,v)=>v.X),
                Constraint.RelativeToView(enPassword, (p, v) => v.Y + v.Height + Design.DH / 4),
                Constraint.RelativeToView(enPassword, (p, v) => v.Width),
                Constraint.RelativeToParent(p => Design.DH));

            Rl.Children.Add(chSave,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToView(btnLogin, (p, v) => v.Y + v.Height + Design.DH / 4),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => Design.DH));

            Rl.Children.Add(btnReg, Constraint.RelativeToView(enPassword, (p, v) => v.X),
                Constraint.RelativeToView(chSave, (p, v) => v.Y + v.Height + Design.DH / 4),
                Constraint.RelativeToView(enPassword, (p,v)=>v.Width),
                Constraint.RelativeToParent(p => Design.DH));

            // The login is assigned before the password because the TextChanged handler subscribed
            // above clears the password whenever the login changes.
            enLogin.Text = ProgramData.Settings.Login;
            enPassword.Text = ProgramData.Settings.Password;

            if (checkForAutoSignIn && ProgramData.Settings.AutoSignIn)
            {
                // Posting the call to the main thread lets it run after the constructor has
                // returned, rather than inside it.
                Device.BeginInvokeOnMainThread(() => Autorization(enLogin.Text, enPassword.Text));
            }
        }

        /// <summary>
        /// Runs on the UI thread as async void, so callers neither wait for it nor see its
        /// exceptions; every failure ends in an alert instead.
        /// </summary>
        private async void Autorization(string login, string password)
        {
            if (inAction) return;
            inAction = true;

            StartLoading();
            try
            {
                // Only in debug builds, and only when both fields are blank, fixed credentials are
                // used in place of the empty ones.
                if (Design.IsDebug && string.IsNullOrWhiteSpace(login) && string.IsNullOrWhiteSpace(password))
                {
                    login = "demo";
                    password = "demo";
                }

                // Both a false result and an exception lead to BadAuth, and the early return still
                // passes through the finally block.
                if (!await HttpRest.Auth(login, password))
                {
                    BadAuth();
                    return;
                }

                if (!await HttpRest.GetUnits())
                {
                    BadAuth();
                    return;
                }

				// These downloads start without being awaited, so navigation does not wait for
				// them.
				Task.Run(async () => await HttpRest.GetTweets());
                Task.Run(async () => await HttpRest.GetContacts());
                Task.Run(async () => await HttpRest.GetMessages());

                ProgramData.Settings.AutoSignIn = chSave.IsChecked;
                ProgramData.Settings.Login = login;
                // The password is kept only when the checkbox is ticked; otherwise an empty string
                // is saved, so the next visit shows an empty password field.
                ProgramData.Settings.Password = chSave.IsChecked ? password : "";
                ProgramData.SaveSettings();

                await Navigation.PushAsync(new PageMap());
            }
            catch (Exception e)
            {
                BadAuth(e.Message);
            }
            finally
            {
                StopLoading();
                inAction = false;
            }
        }

        private async void BadAuth(string text = "")
        {
            // The localized format string receives a line break and, only in debug builds, a
            // second line break followed by the error text.
            await DisplayAlert(AppResources.SignIn, string.Format(AppResources.AutorizationFailed, Environment.NewLine, Design.IsDebug ? Environment.NewLine + text : string.Empty), "OK");
        }

        /// <summary>
        /// Model data is fetched only while UnitsInfo is empty, and the fields are then refilled
        /// from settings, for example on returning from registration.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (ProgramData.UnitsInfo.Count == 0)
                await HttpRest.GetModels();

            enLogin.Text = ProgramData.Settings.Login;
            enPassword.Text = ProgramData.Settings.Password;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Sets the same keyboard flag from a visibility event and re-runs the layout so the map
        /// image height is recomputed.
        /// </summary>
        private void KeyboardHelper_KeyboardChanged(object sender, KeyboardHelperEventArgs e)
        {
            _isKeyboardPresent = e.Visible;
            Rl.ForceLayout();
        }

        /// <summary>
        /// The push is not awaited.
        /// </summary>
        private void OnBtnRegisterClicked(object s, EventArgs e)
        {
            Navigation.PushAsync(new PageRegistration());
        }

        private void OnBtnLoginClicked(object s, EventArgs e)
        {
            Autorization(enLogin.Text, enPassword.Text);
        }

        /// <summary>
        /// The keyboard counts as visible while either entry has focus, so losing focus clears the
        /// flag only if the other entry is not focused; moving from login to password therefore
        /// never collapses and re-expands the layout.
        /// </summary>
        private void OnEnLoginFocused(object s, Xamarin.Forms.FocusEventArgs e)
        {
            if (e.IsFocused)
            {
                _isKeyboardPresent = true;
                Rl.ForceLayout();
            }
            else
            {
                if (!enPassword.IsFocused)
                {
                    _isKeyboardPresent = false;
                    Rl.ForceLayout();
                }
            }
        }

        private void OnEnLoginUnfocused(object s, Xamarin.Forms.FocusEventArgs e)
        {
            if (!enPassword.IsFocused)
            {
                _isKeyboardPresent = false;
                Rl.ForceLayout();
            }
        }

        private void OnEnLoginTextChanged(object s, TextChangedEventArgs e)
        {
            // Changing the login invalidates a password loaded from settings.
            enPassword.Text = string.Empty;
        }

        private void OnEnLoginCompleted(object s, EventArgs e)
        {
            // Focus is queued on the main thread so that it runs after the Completed event has
            // been handled.
            Device.BeginInvokeOnMainThread(() => enPassword.Focus());
        }

        private void OnEnPasswordFocused(object s, Xamarin.Forms.FocusEventArgs e)
        {
            if (e.IsFocused)
            {
                _isKeyboardPresent = true;
                Rl.ForceLayout();
            }
            else
            {
                if (!enLogin.IsFocused)
                {
                    _isKeyboardPresent = false;
                    Rl.ForceLayout();
                }
            }
        }

        /// <summary>
        /// Finishing the password clears the keyboard flag without checking focus, and does not
        /// start sign-in.
        /// </summary>
        private void OnEnPasswordCompleted(object s, EventArgs e)
        {
            _isKeyboardPresent = false;
            Rl.ForceLayout();
        }

        private void OnEnPasswordUnfocused(object s, Xamarin.Forms.FocusEventArgs e)
        {
            if (!enLogin.IsFocused)
            {
                _isKeyboardPresent = false;
                Rl.ForceLayout();
            }
        }

        /// <summary>
        /// Despite its name, this supplies the map image's height: zero while the keyboard is
        /// present, and otherwise (800 - 320) / 2 = 240 for a parent height of 800 and a DH of 50.
        /// </summary>
        double GetLogoTop(RelativeLayout p)
        {
            return _isKeyboardPresent ? 0 : (p.Height - Design.DH * 6.4) / 2;
        }
    }
}
