/*
 * Shows `ProgramData.PushMessages` as a pull-to-refresh list in which a tap toggles a message's
 * `Selected` flag. Selecting one message deselects any other selected one and scrolls it to the
 * top, so at most one stays selected through taps. `RefreshNotifications` fetches messages on the
 * main thread. On success it clears the badge count through `ISqLite` and rebinds the list.
 */
using System;
using System.Linq;
using AlsaRex.DataClasses;
using AlsaRex.Helpers;
using AlsaRex.Pages;
using Xamarin.Forms;

namespace AlsaRex.Views
{
    public class ViewPushMessages: RelativeLayout
    {
        private readonly ListView _lMessages;

        public ViewPushMessages()
        {
            _lMessages = new ListView
            {
                BackgroundColor = Color.Transparent,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof (MessageTemplate)),
                ItemsSource = ProgramData.PushMessages,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Design.UnitBack,
                IsPullToRefreshEnabled = true
            };
            _lMessages.ItemSelected +=
                (s, e) =>
                {
                    // The null check stops the handler from acting again when clearing the
                    // selection raises `ItemSelected` a second time.
                    if (_lMessages.SelectedItem != null) _lMessages.SelectedItem = null;
                };

            _lMessages.ItemTapped += (s, e) =>
            {
                var message = e.Item as PushMessage;
                if (message == null) return;
                message.Selected = !message.Selected;
                // The flag change is announced by hand so the row's bindings update.
                message.SendPropChanged("Selected");

                // Deselecting a message leaves the others alone and does not scroll.
                if (!message.Selected) return;
                foreach (var i in ProgramData.PushMessages.Where(i => i.Selected && i != message))
                {
                    i.Selected = false;
                    i.SendPropChanged("Selected");
                }
                _lMessages.ScrollTo(e.Item, ScrollToPosition.Start, true);
            };
            _lMessages.Refreshing +=
                (s, e) => RefreshNotifications();
            Children.Add(_lMessages,
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height));
        }

        public void RefreshNotifications()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                _lMessages.IsRefreshing = true;
                var r = await HttpRest.GetMessages();
                // On failure the list keeps its previous items, and the indicator is still
                // switched off below.
                if (r)
                {
                    DependencyService.Get<ISqLite>().CleanBadgeCount();
                    // Setting null first forces the list to rebind even though the source
                    // collection object is the same.
                    _lMessages.ItemsSource = null;
                    _lMessages.ItemsSource = ProgramData.PushMessages;
                }
                _lMessages.IsRefreshing = false;
            });
        }
    }
}
