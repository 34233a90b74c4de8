/*
 * Base page that puts a derived page's content in Rl, shifted down by Design.OffsetIos, and shares
 * a Grid cell with a centred loading indicator that StartLoading and StopLoading switch. It hides
 * the navigation bar and offers helpers that pop the stack back to the registered map page and
 * open its notifications.
 */
#region

using System;
using System.Linq;
using AlsaRex.Helpers;
using AlsaRex.Resx;
using Xamarin.Forms;

#endregion

namespace AlsaRex.Pages
{
    public class PageRoot : ContentPage
    {
        public RelativeLayout Rl;
        public readonly ActivityIndicator Indicator;

        public PageRoot()
        {
            Rl = new RelativeLayout() { BackgroundColor = Design.PageBack };
            Indicator = CreateLoadingIndicator();

            var indLayout = new RelativeLayout()
            {
            };
            // Both children fill the same Grid cell; the indicator, listed second, is drawn over
            // the content.
            var mainGrid = new Grid
            {
                Children = { indLayout, Indicator },

            };

            // Rl starts Design.OffsetIos below the top and is shorter by the same amount, so it
            // still ends at the page bottom.
            indLayout.Children.Add(Rl,
                                Constraint.RelativeToParent(p => 0),
                Constraint.RelativeToParent(p => Design.OffsetIos),
                                Constraint.RelativeToParent(p => p.Width),
                                Constraint.RelativeToParent(p => p.Height - Design.OffsetIos));

            Content = mainGrid;
                          
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Only Notification is handled; other types do nothing. A null title or message is shown
        /// as the text "null".
        /// </summary>
        public void ShowMessage(GlobalMessagesType mType, string title, string message)
        {
            switch (mType)
            {
                case GlobalMessagesType.Notification:
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {

                            var res =await DisplayAlert(title ?? "null",
                                        (message ?? "null") + Environment.NewLine + AppResources.QGotoNotifications, AppResources.Yes, AppResources.Cancel);

                            if (res)
                            {
                                // Tests the map page's stack but pops through this page's
                                // Navigation, so it ends once a PageMap is on top;
                                // ProgramData.PMap must be set.
                                while (ProgramData.PMap.Navigation.NavigationStack.Last().GetType() != typeof(PageMap))
                                    await Navigation.PopAsync();
                                ProgramData.PMap.ShowNotifications();
                            }
                        });
                        break;
                    }

            }
        }
        /// <summary>
        /// async void: callers cannot await it or catch its exceptions. Runs the same pop-to-map
        /// sequence as accepting the alert, without asking.
        /// </summary>
        public async void OpenNotifications()
        {
            while (ProgramData.PMap.Navigation.NavigationStack.Last().GetType() != typeof(PageMap))
                await Navigation.PopAsync();
            ProgramData.PMap.ShowNotifications();
        }

        public void StartLoading()
        {
            Indicator.IsRunning = true;

        }

        public void StopLoading()
        {
            Indicator.IsRunning = false;
        }

        /// <summary>
        /// Visible and enabled from creation; it only animates while IsRunning is true.
        /// </summary>
        private static ActivityIndicator CreateLoadingIndicator()
        {
            return new ActivityIndicator()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Color = Design.ControlText,
                IsVisible = true,
                IsEnabled = true
            };
        }
    }
}
