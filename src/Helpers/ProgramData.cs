/*
 * Holds the app's global state in static members: server name, token, signed-in user, settings,
 * observable collections and the SQLite connection. CreateDatabase must run first, since
 * LoadSettings, SaveSettings and the DataDb helpers all use the Database field it sets. Settings
 * live as a single UserSettings row. DataDb rows form a generic store keyed by Guid and grouped by
 * an integer DataType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlsaRex.DataClasses;
using AlsaRex.Exts;
using AlsaRex.Model;
using AlsaRex.Pages;
using AlsaRex.Resx;
using SQLite;
using Xamarin.Forms;
using Position = AlsaRex.DataClasses.Position;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace AlsaRex.Helpers
{
    public static class ProgramData
    {
        /// <summary>
        /// Reference point for DateTimeExt.MillisecondsFromStart; its Kind is Unspecified.
        /// </summary>
        public static DateTime StartDate = new DateTime(1970, 1, 1);
        public static string Folder { get; set; }
        public static string DBname = "AlsaRexMonitoring.db3";
        public static SQLiteConnection Database;
        public static CrossPushNotificationListener PushListener = new CrossPushNotificationListener();
        public static string ServerName { get; set; }
        private static string _appToken;
        public static string AppToken
        {
            get { return _appToken; }
            // The token is stored first and then passed to HttpRest.SendToken only when CurrUser
            // is set. A token set before sign-in is only kept here.
            set {
                _appToken = value;
                if (CurrUser != null)
                {
                    HttpRest.SendToken();
                }
            }
        }
        public static ObservableCollection<Tweet> Tweets = new ObservableCollection<Tweet>();
        public static ObservableCollection<Contact> Contacts = new ObservableCollection<Contact>();
        public static ObservableCollection<UnitInfo> UnitsInfo = new ObservableCollection<UnitInfo>();
        public static ObservableCollection<PushMessage> PushMessages = new ObservableCollection<PushMessage>();
        public static ObservableCollection<Notification> Notifications = new ObservableCollection<Notification>(); 

        public static UserSettings Settings { get; set; }
        public static User CurrUser { get; set; }

        public static ObservableCollection<Unit> Units { get; set; }
        public static Unit SelectedUnit
        {
            // Returns the unit whose Id matches Settings.SelectedUnitId, else the first unit.
            // Units and Settings must both be set and Units must not be empty. With SelectedUnitId
            // 0 and no unit of Id 0, the first unit is chosen.
            get { return Units.FirstOrDefault(u => u.Id == Settings.SelectedUnitId) != null ? Units.FirstOrDefault(u => u.Id == Settings.SelectedUnitId) : Units.First(); }
        }

        public static PageMap PMap { get; set; }

        public static App App { get; internal set; }
        public static PageRoot CurrentPage
        {
            get
            {
                // Gives null when the app, its main page or its navigation is not set. It also
                // gives null when the top page of the stack is not a PageRoot.
                if (App == null || App.MainPage == null || App.MainPage.Navigation == null) return null;
                return App.MainPage.Navigation.NavigationStack.Last() as PageRoot;
            }
        }

        public static string CreateDatabase()
        {
            // Returns an empty string on success and the exception message on failure, so callers
            // test the text instead of catching.
            try
            {
                Database = DependencyService.Get<ISqLite>().GetConnection(DBname);
                Database.CreateTable<DataDb>(CreateFlags.ImplicitPK);
                Database.CreateTable<UserSettings>(CreateFlags.ImplicitPK);
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public static void LoadSettings()
        {
            try
            {
                // Reads the first stored row. When there is none, the defaults turn on zoom
                // buttons, the colored track and every event layer, leave auto sign-in off, and
                // select unit 0.
                var userSettings = Database.Table<UserSettings>().Select(record => record).FirstOrDefault();
                if (userSettings == null)
                {
                    Settings = new UserSettings
                    {
                        ShowZoomButtons = true,
                        AutoSignIn = false,
                        SelectedUnitId = 0,
                        ColorizedTrack = true,
                        ShowFuelings = true,
                        ShowIdlings = true,
                        ShowOffences = true,
                        ShowParkings = true,
                        ShowSpeedings = true
                    };
                }
                else
                {
                    Settings = userSettings;
                }
            }
            catch
            {
                // Any failure, such as Database still being null, leaves a UserSettings with its
                // own property defaults rather than the ones above.
                Settings = new UserSettings();
            }
        }

        public static void SaveSettings()
        {
            try
            {
                // Deleting every row before the insert keeps the table at one row. Errors are
                // swallowed, so if the insert fails after the delete, the next LoadSettings finds
                // no row and uses the defaults.
                ProgramData.Database.DeleteAll<UserSettings>();
                ProgramData.Database.Insert(Settings);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns all rows of one DataType; the GetItem overloads below return the first match or
        /// null.
        /// </summary>
        public static List<DataDb> GetItems(int type)
        {
            return Database.Table<DataDb>().Where(item => item.DataType == type).ToList();
        }

        public static DataDb GetItem(int type, string text)
        {
            return Database.Table<DataDb>().Where(item => item.DataType == type && item.Text == text).FirstOrDefault();
        }

        public static DataDb GetItem(int type, string text, string descr)
        {
            return Database.Table<DataDb>().Where(item => item.DataType == type && item.Text == text && item.Descr == descr).FirstOrDefault();
        }

        public static DataDb GetItem(Guid id)
        {
            return Database.Table<DataDb>().Where(item => item.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// Deletes by primary key and returns the number of rows removed, which is 0 when the id is
        /// absent.
        /// </summary>
        public static int DeleteItem(Guid id)
        {
            return Database.Delete<DataDb>(id);
        }

        public static void DeleteItems(int type)
        {
            var items = GetItems(type);
            foreach (var item in items)
            {
                DeleteItem(item.Id);
            }
        }

        public static void SaveItem(DataDb item)
        {
            // Works as an upsert by Id: a lookup decides between Insert and Update, so the item
            // must carry its final Id before saving.
            DataDb datadb = GetItem(item.Id);
            if (datadb == null)
            {
                Database.Insert(item);
            }
            else
            {
                Database.Update(item);
            }
        }

        /// <summary>
        /// Generic stored record with Text, Descr, Path and a byte payload, told apart by DataType
        /// and keyed by a Guid.
        /// </summary>
        public class DataDb : IDisposable
        {
            [PrimaryKey]
            [Column("Id")]
            public Guid Id { get; set; }

            [Column("Text")]
            public string Text { get; set; }

            [Column("Descr")]
            public string Descr { get; set; }

            [Column("Path")]
            public string Path { get; set; }

            [Column("Data")]
            public byte[] Data { get; set; }

            [Column("DataType")]
            public int DataType { get; set; }

            /// <summary>
            /// SQLite-net uses this parameterless constructor to build objects when reading rows.
            /// Only DataDb(int) assigns a new Guid and empty strings.
            /// </summary>
            public DataDb()
            { }
            public DataDb(int type)
            {
                Id = Guid.NewGuid();
                Text = string.Empty;
                Descr = string.Empty;
                DataType = type;
            }

            public void Dispose()
            { }
        }
    }
}
