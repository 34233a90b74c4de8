// Stands in for the push notification plugin (PushNotification.Plugin): registration hands the listener a
// new device token, and the host delivers incoming messages to the listener as the platform would.
using System;
using Newtonsoft.Json.Linq;
using PushNotification.Plugin.Abstractions;

namespace PushNotification.Plugin.Abstractions
{
    public enum DeviceType
    {
        Android,
        iOS,
        WindowsPhone,
        Windows
    }

    public interface IPushNotificationListener
    {
        void OnMessage(JObject values, DeviceType deviceType);
        void OnRegistered(string token, DeviceType deviceType);
        void OnUnregistered(DeviceType deviceType);
        void OnError(string message, DeviceType deviceType);
        bool ShouldShowNotification();
    }

    public interface IPushNotification
    {
        void Register();
    }
}

namespace PushNotification.Plugin
{
    public static class CrossPushNotification
    {
        public static IPushNotificationListener Listener { get; private set; }

        public static IPushNotification Current { get; } = new PushNotificationImplementation();

        public static void Initialize(IPushNotificationListener listener)
        {
            Listener = listener;
        }

        class PushNotificationImplementation : IPushNotification
        {
            public void Register()
            {
                Listener.OnRegistered(Guid.NewGuid().ToString("N"), DeviceType.Android);
            }
        }
    }
}
