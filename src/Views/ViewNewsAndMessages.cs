/*
 * Builds a titled panel with two side-by-side tab buttons that switch between a push-message list
 * and a news view. The two content views occupy the same rectangle, so the tab choice only changes
 * `IsVisible`, and the buttons' `IsSelected` flags are kept in step with it. `ShowNotifications`
 * selects the push-message tab. It starts a request marking notifications as read without waiting
 * for it, then reloads the message list. The news tab only swaps visibility and makes no network
 * call.
 */
using System;
using System.Threading.Tasks;
using AlsaRex.Controls;
using AlsaRex.Helpers;
using AlsaRex.Pages;
using AlsaRex.Resx;
using Xamarin.Forms;

namespace AlsaRex.Views
{
    public class ViewNewsAndMessages: ViewGestures
    {
        /// <summary>
        /// Held as fields because the click handlers and `ShowNotifications` flip their selection
        /// and visibility after construction.
        /// </summary>
        private readonly ViewPushMessages _vPushMessages;
        private readonly ViewNews _vNews;
        private readonly SelectableButton _bPushMessages;
        private readonly SelectableButton _bNews;

        public ViewNewsAndMessages()
        {
            BackgroundColor = Design.ExpandableBack;

            // Font size is the platform's Large size on tablets and Medium elsewhere, minus 2.
            var lTitle = new ExtendedLabel
            {
                FontSize = Device.GetNamedSize(
                    Device.Idiom == TargetIdiom.Tablet ? NamedSize.Large : NamedSize.Medium, typeof (Label)) - 2
                ,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Design.ButtonText,
                BackgroundColor = Design.TitleBack,
                Text = AppResources.TitleMessages
            };

            _vPushMessages = new ViewPushMessages();
            // News starts hidden so the push-message view is the one shown first.
            _vNews = new ViewNews {IsVisible = false};

            _bPushMessages = new SelectableButton(true, TextAlignment.Center) {Text = AppResources.TitlePushMessages};
            _bNews = new SelectableButton(false, TextAlignment.Center) {Text = AppResources.TitleNews};

            // The push-message tab reuses `ShowNotifications`, so each tap on it also marks
            // notifications as read and reloads the list.
            _bPushMessages.Clicked += (s, e) => ShowNotifications();
            _bNews.Clicked += (s, e) =>
            {
                _bPushMessages.IsSelected = false;
                _bNews.IsSelected = true;

                _vPushMessages.IsVisible = false;
                _vNews.IsVisible = true;
            };

            Children.Add(lTitle, Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => Design.DH));

            Children.Add(new Image {Aspect = Aspect.Fill, Source = "shadowUp"},
                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => Design.DH),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => Design.DPshadow));

            // Each button is half the width minus 2*DP and sits DP below the title. For example,
            // with width 400 and DP 10 the width is 180, with the left button at x 10 and the
            // right one at x 210.
            Children.Add(_bPushMessages, Constraint.RelativeToParent(p => Design.DP),
                Constraint.RelativeToView(lTitle, (p, v) => v.Y + v.Height + Design.DP),
                Constraint.RelativeToParent(p => p.Width/2 - 2*Design.DP),
                Constraint.RelativeToParent(p => Design.DH));

            Children.Add(_bNews, Constraint.RelativeToParent(p => p.Width/2 + Design.DP),
                Constraint.RelativeToView(lTitle, (p, v) => v.Y + v.Height + Design.DP),
                Constraint.RelativeToParent(p => p.Width/2 - 2*Design.DP),
                Constraint.RelativeToParent(p => Design.DH));

            // Height leaves room for the bottom margin and PageMap.ButtonBarHeight below the buttons, e.g.
            // parent 800, buttons ending at 100, DP 10, ButtonBarHeight 60 gives 800-20-60-100 = 620.
            Children.Add(_vPushMessages,
                Constraint.RelativeToParent(p => Design.DP),
                Constraint.RelativeToView(_bPushMessages, (p, v) => v.Height + v.Y + Design.DP),
                Constraint.RelativeToParent(p => p.Width - 2*Design.DP),
                Constraint.RelativeToView(_bPushMessages, (p, v) => p.Height - 2*Design.DP - PageMap.ButtonBarHeight - (v.Height+v.Y)));

            // Same rectangle as `_vPushMessages`, so the two views overlap and visibility alone
            // decides which one is seen.
            Children.Add(_vNews, Constraint.RelativeToParent(p => Design.DP),
                Constraint.RelativeToView(_bPushMessages, (p, v) => v.Height + v.Y + Design.DP),
                Constraint.RelativeToParent(p => p.Width - 2*Design.DP),
                Constraint.RelativeToView(_bPushMessages, (p, v) => p.Height - 2*Design.DP - PageMap.ButtonBarHeight - (v.Height + v.Y)));
        }

        public void ShowNotifications()
        {
             // The task is not awaited, so the tab switch and list refresh below go ahead while
             // the request is still running.
             Task.Run(async () => await HttpRest.SetNotificationsReaded());

            _bPushMessages.IsSelected = true;
            _bNews.IsSelected = false;

            _vPushMessages.IsVisible = true;
            _vNews.IsVisible = false;

            // The reload runs after the view is made visible, so its refresh indicator shows on
            // the visible list.
            _vPushMessages.RefreshNotifications();
        }
    }
}
