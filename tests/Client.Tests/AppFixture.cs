using System;
using System.IO;
using System.Linq;
using Host;
using Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Client.Tests
{
    /// <summary>
    /// One server stand-in on a free loopback port for the whole run; each test starts the app through the
    /// host's own setup on a fresh data folder.
    /// </summary>
    public static class AppFixture
    {
        static TrackingServer server;

        public static TrackingServer Server
        {
            get
            {
                if (server == null)
                {
                    server = new TrackingServer(0);
                    server.Start();
                }
                return server;
            }
        }

        public static string NewDataFolder()
        {
            return Path.Combine(Path.GetTempPath(), "client-tests", Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Starts the app on a data folder (a fresh one by default) against the server, opened from a notification or not.
        /// </summary>
        public static Phone Start(string dataFolder = null, bool fromNotification = false)
        {
            Phone.Setup();
            return new Phone(Server.Url, dataFolder ?? NewDataFolder(), fromNotification);
        }

        /// <summary>
        /// Runs a host command on the nth element of the last printed page whose line holds the text; numbers
        /// shift as pins, lines and cards come and go.
        /// </summary>
        public static string Do(Phone phone, string screen, string verb, string text, string value = "", int nth = 0)
        {
            var line = screen.Substring(screen.LastIndexOf("== ")).Split('\n').Where(l => l.Contains(text)).ElementAt(nth);
            return phone.Run((verb + " " + line.Trim().Split(' ')[0] + " " + value).Trim());
        }

        /// <summary>
        /// Starts the app and signs in through the sign-in page, saving the password or not.
        /// </summary>
        public static Phone SignIn(string login = "alex", string password = "alex123", string dataFolder = null, bool savePassword = false)
        {
            var phone = Start(dataFolder);
            phone.Run("type 3 " + login);
            phone.Run("type 4 " + password);
            if (savePassword) phone.Run("tap 6");
            phone.Run("tap 5");
            return phone;
        }
    }
}
