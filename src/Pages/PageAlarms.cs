/*
 * Builds an alarms screen that stacks a title bar, a notifications view and a close button in the
 * inherited relative layout, positioning each from the page size. Both the close button and the
 * hardware back button leave by popping this page off the navigation stack.
 */
using System;
using AlsaRex.Controls;
using AlsaRex.Helpers;
using AlsaRex.Views;
using Xamarin.Forms;
using AlsaRex.Resx;

namespace AlsaRex.Pages {
    public class PageAlarms : PageRoot {
        private readonly ViewNotifications _vNotifications;

        public PageAlarms() {
            Rl.BackgroundColor = Device.OS == TargetPlatform.Android
                ? Color.FromRgb(220, 220, 220)
                : Design.White;
            Indicator.Color = Design.UnitBack;
            
            var lTitle = new ExtendedLabel {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Design.ButtonText,
                BackgroundColor = Design.TitleBack,
                Text = AppResources.TitleAlarm
            };

            var btnClose = new ExtendedButton(TextAlignment.Center) { Text = AppResources.Close };
            btnClose.Clicked += async (s,e) => await Navigation.PopAsync();

            // The view is handed this page as its host.
            _vNotifications = new ViewNotifications(this);

            Rl.Children.Add(
                lTitle,
                Constraint.RelativeToParent(p => 0d),
                Constraint.RelativeToParent(p => 0d),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => Design.DH));
            
            // With DH=40, DP=10 and page height 600, the view starts at 60 and is 600-90-40=470
            // tall, ending at 530, which leaves a DP gap above the close button.
            Rl.Children.Add(
                _vNotifications,
                Constraint.RelativeToParent(p => Design.DP),
                Constraint.RelativeToParent(p => Design.DP * 2 + Design.DH),
                Constraint.RelativeToParent(p => p.Width - 2 *Design.DP),
                Constraint.RelativeToParent(p => p.Height - Design.DH * 9d / 4d - 4 * Design.DP));

            // On phones the button is inset 1.5 DH from each side; on tablets its position and
            // width are fractions of the page width.
            Rl.Children.Add(
                btnClose,
                Constraint.RelativeToParent(p => Design.IsTablet ? p.Width * Design.TabletOffset : Design.DH * (1.5)),
                Constraint.RelativeToParent(p => p.Height - Design.DH * 5d / 4d ),
                Constraint.RelativeToParent(p => Design.IsTablet ? p.Width * Design.TabletWidth : p.Width - 2 * Design.DH * 1.5),
                Constraint.RelativeToParent(p => Design.DH));
        }

        protected override void OnAppearing() {
        }

        /// <summary>
        /// Returning true marks the back press as handled, so only this pop runs.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            Navigation.PopAsync();
            return true;
        }
    }
}
