using AlsaRex.DataClasses;
using AlsaRex.Helpers;
using AlsaRex.Pages;
using PushNotification.Plugin;
using Xamarin.Forms;

namespace AlsaRex
{
    /// <summary>
    /// The start: database and settings first, then the sign-in page. The platform sets
    /// ProgramData.Folder and ProgramData.ServerName before creating the app.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            ProgramData.App = this;
            ProgramData.CreateDatabase();
            ProgramData.LoadSettings();

            Position.Geocoder = new Xamarin.Forms.GoogleMaps.Geocoder();
            CrossPushNotification.Initialize(ProgramData.PushListener);

            MainPage = new PageNavigation(new PageAuth());
        }

        // "running" tells the push listener whether a message can be shown in the app itself.
        protected override void OnStart()
        {
            Properties["running"] = true;
        }

        protected override void OnSleep()
        {
            Properties["running"] = false;
        }

        protected override void OnResume()
        {
            Properties["running"] = true;
        }
    }
}
