/*
 * Shows the server's notifications for a `PageAlarms` page as a list of label-switch rows. Each
 * row is bound to a `Notification`'s `Name`, `Active` and `CommandSend`. The constructor schedules
 * `UpdateContent` on the main thread. `UpdateContent` drives the page's loading indicator, rebinds
 * the list on success, and on a false result shows an alert and pops the page. It returns false
 * only when an exception is caught.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AlsaRex.Controls;
using AlsaRex.DataClasses;
using AlsaRex.Helpers;
using AlsaRex.Pages;
using Xamarin.Forms;

namespace AlsaRex.Views
{
    public class ViewNotifications : ViewGestures
    {
        private PageAlarms _page;
        private ListView _lNotifications;

        public ViewNotifications(PageAlarms page)
        {
            _page = page;
            _lNotifications = new ListView
            {
                BackgroundColor = Color.Transparent,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() => new NotificationTemplate()),
                SeparatorVisibility = SeparatorVisibility.None
            };
            // Selection is cleared at once, so rows act as holders for their switch rather than as
            // selectable items.
            _lNotifications.ItemSelected +=
                (s, e) => _lNotifications.SelectedItem = null;
            Children.Add(_lNotifications,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height));
            Device.BeginInvokeOnMainThread(async () => await UpdateContent());
        }

        public async Task<bool> UpdateContent()
        {
            _page.StartLoading();
            try
            {
                var r = await HttpRest.GetNotifications();
                // Loading stops before the alert is shown, so the indicator is gone while the user
                // reads it.
                _page.StopLoading();
                if (r)
                {
                    // Clearing first makes the list drop its old rows before binding the fresh
                    // copy made by `ToList`.
                    _lNotifications.ItemsSource = null;
                    // If `ProgramData.Notifications` is null, the list is left empty.
                    _lNotifications.ItemsSource = ProgramData.Notifications?.ToList();
                }
                else
                {
                    await _page.DisplayAlert(Resx.AppResources.TitleAlarm,
                        Resx.AppResources.DataRequestError, "OK");
                    await _page.Navigation.PopAsync();
                }
            }
            catch
            {
                // Loading is also stopped here because the exception may come from
                // `GetNotifications`, before the stop above has run.
                _page.StopLoading();
                return false;
            }
            // The false-result path, with its alert and page pop, still reaches this line and
            // returns true.
            return true;
        }
    }

    public class NotificationTemplate : ViewCell
    {
        public NotificationTemplate()
        {
            var lMain = new LabelSwitch("");

            lMain.SetBinding<Notification>(LabelSwitch.TextProperty, n => n.Name);
            lMain.SetBinding<Notification>(LabelSwitch.CheckedProperty, n => n.Active);
            lMain.SetBinding<Notification>(LabelSwitch.CommandProperty, n => n.CommandSend);

            var sMain = new StackLayout
            {
                Spacing = Design.DP,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = Design.DH
            };
            sMain.Children.Add(lMain);

            // The outer vertical stack wraps the fixed-height row with a minimum height of DH, so
            // uneven row sizing never shrinks a row below that.
            var sAll = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                MinimumHeightRequest = Design.DH
            };
            sAll.Children.Add(sMain);

            View = sAll;
        }
    }
}
