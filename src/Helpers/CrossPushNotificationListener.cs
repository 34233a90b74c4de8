/*
 * Turns incoming push payloads into a title and message text, and decides whether the system
 * notification is shown or replaced by an in-app message. OnMessage parses the payload into the
 * two static fields. ShouldShowNotification then reads those fields, so the text it shows comes
 * from the last OnMessage call. Both methods use the same foreground test: the "running"
 * application property plus a non-null app, current user and current page. OnRegistered keeps the
 * device token in ProgramData.
 */
using NGraphics;
using Newtonsoft.Json.Linq;
using AlsaRex.Pages;
using PushNotification.Plugin.Abstractions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using PushNotification.Plugin;

namespace AlsaRex.Helpers
{
    public class CrossPushNotificationListener : IPushNotificationListener
    {
        static string title;
        static string message;

        public void OnMessage(JObject values, DeviceType deviceType)
        {
            try
            {
                // Android payloads carry title and body at the top level, so they map straight
                // onto NotificationBody.
                if (Device.OS == TargetPlatform.Android)
                {
                    var val = values.ToObject<NotificationBody>();
                    title = val.title;
                    message = val.body;
                }
                else
                {
                    // iOS nests the text under aps.alert. If aps or alert is missing, the null
                    // dereference jumps to the catch, which sets the fallback text and skips the
                    // in-app message.
                    var val = values.ToObject<BodyIos>();
                    title = val.aps.alert.title;
                    message = val.aps.alert.body;
                    bool running =  false;
                    // A missing "running" key counts as not running, so nothing is shown in-app.
                    if (Application.Current.Properties.ContainsKey("running"))
                    {
                        running = Convert.ToBoolean(Application.Current.Properties["running"]);
                    }
                    if (running && ProgramData.App != null && ProgramData.CurrUser != null && ProgramData.CurrentPage != null)
                    {
                        // The page call is queued onto the UI thread, where Xamarin.Forms page
                        // updates must run.
                        Device.BeginInvokeOnMainThread(() =>
                            {
                                ProgramData.CurrentPage.ShowMessage(GlobalMessagesType.Notification, val.aps.alert.title, val.aps.alert.body);
                            });
                    }
                }
            }
            catch
            {
                // Generic fallback text for any payload that fails to convert or is missing
                // fields.
                title = "AlsaRex";
                message = "Notification";
            }
        }

        public void OnRegistered(string token, DeviceType deviceType)
        {
            // The token is only stored here, in shared ProgramData, for other code to read.
            ProgramData.AppToken = token;
        }

        public void OnUnregistered(DeviceType deviceType)
        {
            
        }

        public void OnError(string message, DeviceType deviceType)
        {
            
        }

        /// <summary>
        /// Returns false when the app is in the foreground and shows the stored text in-app
        /// instead. Otherwise it returns true so the platform displays the notification.
        /// </summary>
        public bool ShouldShowNotification()
        {
            bool running = false;
            if (Application.Current.Properties.ContainsKey("running"))
            {
                running = Convert.ToBoolean(Application.Current.Properties["running"]);
            }
            if (running && ProgramData.App != null && ProgramData.CurrUser != null && ProgramData.CurrentPage != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                    {
                        ProgramData.CurrentPage.ShowMessage(GlobalMessagesType.Notification, title, message);
                    });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Property names mirror the payload keys so that JObject.ToObject can bind them.
        /// NotificationBody is reused as the iOS alert shape.
        /// </summary>
        private class NotificationBody
        {
            public string title { get; set; }
            public string body { get; set; }
        }
        private class BodyIos
        {
            public Aps aps { get; set; }
        }
        private class Aps
        {
            public string sound { get; set; }
            public NotificationBody alert { get; set; }
        }

    }
}
