/*
 * Wraps the server's HTTP API as static async calls that share one cookie-keeping HttpClient, so
 * any cookies the server sets at login go out with later requests. Each call builds a GET URL from
 * ProgramData.ServerName, an action name and query values, requires HTTP 200, and deserializes the
 * JSON body into a result type with a Status string. On "OK" it writes the data into ProgramData
 * collections or settings and hides the toast through the ISqLite dependency service. Every
 * failure becomes false, null or an error string, and exceptions are swallowed after an optional
 * connectivity check. GetLastPositions reads ProgramData.CurrUser, which Auth or Registration set,
 * and the per-unit calls look up units that GetUnits loaded.
 */
using System;
using AlsaRex.Model;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using AlsaRex.DataClasses;
using Xamarin.Forms;
using AlsaRex.DataClesses;
using Xamarin.Forms.GoogleMaps;
using System.Net;
using AlsaRex.Resx;
using PushNotification.Plugin;
using Position = AlsaRex.DataClasses.Position;

namespace AlsaRex.Helpers
{
    public static partial class HttpRest
    {
        /// <summary>
        /// Created lazily by Client and then reused for every request; nothing here disposes or
        /// replaces it.
        /// </summary>
        private static HttpClient _client;
        /// <summary>
        /// Starts as true, so every catch block below awaits IsConnected before returning.
        /// </summary>
        private static bool checkConnection = true;

        private static HttpClient Client
        {
            // The handler has UseCookies set, so cookies received on one request are sent again on
            // the following ones through this single client.
            get { return _client ?? (_client = new HttpClient(new HttpClientHandler { UseCookies = true })); }
        }

        private static string EscapeQuery(string value)
        {
            // Percent-encodes a value for use inside a query string, treating null as empty; for
            // example "a b&c" becomes "a%20b%26c", so an ampersand in a login cannot start a new
            // parameter.
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        private static string JsonString(string value)
        {
            // Produces a quoted, escaped JSON string literal, treating null as empty, so user text
            // can be spliced into hand-built JSON; a value containing a double quote comes out
            // with that quote backslash-escaped.
            return JsonConvert.ToString(value ?? string.Empty);
        }
        /// <summary>
        /// Outcome of Registration: Status is true only after a server "OK", and Error carries a
        /// message on most other paths.
        /// </summary>
        public class ResResult
        {
            public bool Status { get; set; }
            public string Error { get; set; }
        }
        /// <summary>
        /// Logs in by sending the percent-encoded login and password as query values on a GET to
        /// login.ashx. On an "OK" status it registers for push notifications, stores the returned
        /// user in ProgramData.CurrUser and starts SendToken without awaiting it, so the method
        /// returns before the token is sent. A non-200 reply, any other status or an exception
        /// gives false.
        /// </summary>
        public static async Task<bool> Auth(string login, string password)
        {
            try
            {
                string loginStr = string.Format("?login={0}&password={1}", EscapeQuery(login), EscapeQuery(password));
                var result = await Client.GetAsync(ProgramData.ServerName + "/login.ashx" + loginStr);

                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;

                var json = await result.Content.ReadAsStringAsync();
                var obj = JsonConvert.DeserializeObject<UserResult>(json);

                if (obj.Status == "OK")
                {
                    CrossPushNotification.Current.Register();
                    ProgramData.CurrUser = obj.Result;
                    // Fire-and-forget: the result of SendToken is discarded, and if
                    // ProgramData.AppToken is still blank at this moment nothing is sent.
                    Task.Run(async () => { await SendToken(); });

                    DependencyService.Get<ISqLite>().HideToast();
                    return true;
                }
                else return false;
            }
            catch
            {
                // Exceptions from the request, the JSON parse or a null result object all land
                // here; the connectivity check runs only while checkConnection is set, and the
                // method returns false on every path.
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }
        }
        /// <summary>
        /// Registers the device push token through the addpushtoken action; the provider is "Apns"
        /// on iOS and "Gcm" on every other platform. The token is placed verbatim inside a JSON
        /// object in the query, so provider Gcm and token abc give
        /// PushToken={"Provider":"Gcm","Token":"abc"}. Returns the server's boolean Result on "OK",
        /// otherwise false.
        /// </summary>
        public static async Task<bool> SendToken()
        {
            try
            {
                // A blank token returns false without contacting the server.
                if (string.IsNullOrWhiteSpace(ProgramData.AppToken)) return false;
                string provider = Device.OS == TargetPlatform.iOS ? "Apns" : "Gcm";
                string pushTok = "addpushtoken&PushToken={\"Provider\":\"" + provider + "\",\"Token\":\"" + ProgramData.AppToken + "\"}";
                var result = await Client.GetAsync(new Uri(ProgramData.ServerName + "s.ashx?action=" + pushTok));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                var json = await result.Content.ReadAsStringAsync();

                if (json == null) return false;
                var obj = JsonConvert.DeserializeObject<BoolResult>(json);

                if (obj.Status == "OK")
                {
                    DependencyService.Get<ISqLite>().HideToast();
                    return obj.Result;
                }
                else return false;
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }
        }
        /// <summary>
        /// Loads the unit model catalogue once: when ProgramData.UnitsInfo already has entries it
        /// returns true with no request, otherwise it appends every model from the reply. Because
        /// entries are appended rather than replaced, that early return is what keeps repeated
        /// calls from adding them twice.
        /// </summary>
        public static async Task<bool> GetModels()
        {
            try
            {
                if (ProgramData.UnitsInfo.Count > 0)
                    return true;
                var result = await Client.GetAsync(ProgramData.ServerName + "/s.ashx?action=getmodels");
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                var json = await result.Content.ReadAsStringAsync();
                var obj = JsonConvert.DeserializeObject<UnitsInfoResult>(json);
                if (obj.Status == "OK")
                {
                    foreach (UnitInfo i in obj.Result)
                    {
                        ProgramData.UnitsInfo.Add(i);
                    }

                    DependencyService.Get<ISqLite>().HideToast();
                    return true;
                }
                else return false;
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }

        }
        /// <summary>
        /// Replaces ProgramData.Units with the server's list and keeps
        /// ProgramData.Settings.SelectedUnitId pointing at a unit that exists. Reverse geocoding of
        /// each unit's last position runs in a background task after the method has returned true,
        /// so address data fills in later.
        /// </summary>
        public static async Task<bool> GetUnits()
        {
            try
            {
                var result = await Client.GetAsync(ProgramData.ServerName + "s.ashx?action=GetUnits");
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                var json = await result.Content.ReadAsStringAsync();
                var obj = JsonConvert.DeserializeObject<UnitsResult>(json);
                if (obj.Status == "OK")
                {
                    // A new collection instance is assigned rather than the existing one being
                    // refilled.
                    ProgramData.Units = new System.Collections.ObjectModel.ObservableCollection<Unit>(obj.Result);
                    // Selection rule: with no selection (0) the first unit is chosen; with a
                    // selection no longer in the list the first unit is chosen, or 0 when the list
                    // is empty. With SelectedUnitId 7 and units 3 and 5 it becomes 3; with no
                    // units it becomes 0; with units 3 and 7 it stays 7.
                    if (ProgramData.Settings.SelectedUnitId == 0)
                    {
                        if (ProgramData.Units.Count > 0)
                            ProgramData.Settings.SelectedUnitId = ProgramData.Units[0].Id;
                    }
                    else if (ProgramData.Units.FirstOrDefault(u => u.Id == ProgramData.Settings.SelectedUnitId) == null)
                    {
                        if (ProgramData.Units.Count > 0)
                            ProgramData.Settings.SelectedUnitId = ProgramData.Units[0].Id;
                        else
                            ProgramData.Settings.SelectedUnitId = 0;
                    }

                    // Not awaited, so geocoding runs on the thread pool after the method has
                    // returned. The ToList snapshot is taken up front, so the loop walks a fixed
                    // list even if ProgramData.Units is replaced meanwhile; only units with a last
                    // position but no Geocode are visited.
                    Task.Run(async () =>
                    {
                        foreach (Unit u in ProgramData.Units.Where(unit => unit.LastPos != null && unit.LastPos.Geocode == null).ToList())
                        {
                            // A geocoding failure for one unit is swallowed so the rest still get
                            // addresses; that unit keeps a null Geocode and is visited again on
                            // the next GetUnits.
                            try
                            {

                                var addresses = await Position.Geocoder.GetAddressesForPositionAsync(new Xamarin.Forms.GoogleMaps.Position(u.LastPos.Latitude, u.LastPos.Longitude));
                                u.LastPos.Geocode = addresses.ToList();
                            }
                            catch
                            {
                            }
                        }
                    });

                    DependencyService.Get<ISqLite>().HideToast();
                    return true;
                }
                else return false;
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }
        }
        /// <summary>
        /// Fetches one unit and merges it into the matching entry of ProgramData.Units through
        /// UpdateUnitInfo. A unit not already in the list is not added, yet the call still returns
        /// true; an "OK" reply with a null Result gives false.
        /// </summary>
        public static async Task<bool> GetUnit(int id)
        {
            try
            {
                var result = await Client.GetAsync(ProgramData.ServerName + "s.ashx?action=getunit&id=" + id);
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                var json = await result.Content.ReadAsStringAsync();
                var obj = JsonConvert.DeserializeObject<UnitResult>(json);
                if (obj.Status == "OK" && obj.Result != null)
                {
                    var u = ProgramData.Units.FirstOrDefault(u1 => u1.Id == obj.Result.Id);
                    if (u != null)
                        u.UpdateUnitInfo(obj.Result);

                    DependencyService.Get<ISqLite>().HideToast(); return true;
                }
                else return false;
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }
        }

        /// <summary>
        /// Converts the time to UTC, where a Kind of Unspecified is treated as local, and replaces
        /// its millisecond part with |cos(seconds since midnight + 1)| × 1000, truncated. For
        /// 00:00:00 UTC that is |cos(1)| × 1000 = 540.3, so the millisecond becomes 540; for
        /// 00:00:01 it is |cos(2)| × 1000 = 416.1, giving 416. The new offset always lies from 0 to
        /// 1000 ms past the whole second.
        /// </summary>
        private static DateTime Encode(DateTime date)
        {
            date = date.ToUniversalTime();
            // Compute mills
            var ms = (int)Math.Abs(Math.Cos(date.Hour * 3600 + date.Minute * 60 + date.Second + 1) * 1000);

            // Add mills
            date = date.AddMilliseconds(ms - date.Millisecond);
            return date;
        }
        /// <summary>
        /// Fetches positions newer than from for one unit already in ProgramData.Units, merges them
        /// into the unit's tail, keeps the newest distinct entries up to the tail length and
        /// geocodes those still without addresses. Returns false at once when the unit is not
        /// loaded.
        /// </summary>
        public static async Task<bool> GetLastPositions(int id, DateTime from)
        {
            try
            {
                Unit u = ProgramData.Units.FirstOrDefault(unit => unit.Id == id);
                if (u == null) return false;
                // 100 ms is added before Encode, which then overwrites the millisecond field, so
                // the value sent lies in the same whole UTC second as from + 100 ms.
                var toDate = Encode(from.AddMilliseconds(100));
                // Milliseconds between the encoded time and ProgramData.StartDate: a gap of 2.5 s
                // is 25,000,000 ticks, and dividing by TicksPerMillisecond (10,000) sends
                // since=2500. Integer division drops any sub-millisecond remainder.
                long since = (toDate.Ticks - ProgramData.StartDate.Ticks) / TimeSpan.TicksPerMillisecond;

                var result = await Client.GetAsync(ProgramData.ServerName + "s.ashx?action=getlastpositions&ids=" + id + "&since=" + since);
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                var json = await result.Content.ReadAsStringAsync();
                var obj = JsonConvert.DeserializeObject<PositionsResult>(json);
                if (obj.Status == "OK")
                {
                    if (u.Positions == null)
                        u.Positions = new List<Position>();
                    // Tail length is the user's TailSize when positive and 20 when it is zero or
                    // negative or Settings is null, but never below 5: TailSize 3 gives 5, 0 gives
                    // 20 and 50 gives 50. A null ProgramData.CurrUser throws here and the call
                    // returns false through the catch.
                    int count = Math.Max(5, ProgramData.CurrUser.Settings != null
                        ? (ProgramData.CurrUser.Settings.TailSize <= 0
                            ? 20
                            : ProgramData.CurrUser.Settings.TailSize) : 20);

                    // positions is the same list object as u.Positions, so AddRange grows the
                    // unit's existing list before it is replaced below.
                    var positions = u.Positions;
                    positions.AddRange(obj.Result);
                    // Duplicates are removed by SentOn: among entries with the same timestamp the
                    // first in list order survives, which is the copy already held rather than the
                    // newly received one. The survivors are sorted newest first.
                    var newestFirst =
                        positions.GroupBy(p => p.SentOn)
                            .Select(gr => gr.First())
                            .OrderByDescending(p => p.SentOn);
                    // Keeps at most count positions, newest first; with count 20 and 12 distinct
                    // positions all 12 remain.
                    positions = newestFirst.Take(Math.Min(count, newestFirst.Count())).ToList();

                    u.Positions = positions;

                    // Geocoding here is awaited one position at a time, so the call finishes only
                    // after every missing address has been requested; a failure leaves that
                    // position's Geocode null for the next call.
                    foreach (Position p in u.Positions.Where(pos => pos.Geocode == null))
                    {
                        try
                        {
                            var addresses = await Position.Geocoder.GetAddressesForPositionAsync(new Xamarin.Forms.GoogleMaps.Position(p.Latitude, p.Longitude));
                            p.Geocode = addresses.ToList();
                        }
                        catch
                        {
                        }
                    }
                    DependencyService.Get<ISqLite>().HideToast();
                    return true;
                }
                return false;
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }
        }

        /// <summary>
        /// Returns the server's positions for one unit between from and to, both expressed as
        /// milliseconds since ProgramData.StartDate, and stores nothing in ProgramData. Unlike
        /// GetLastPositions the times are sent without UTC conversion or Encode. Null is returned
        /// for an unknown unit, from later than to, a non-200 reply, a non-"OK" status or an
        /// exception.
        /// </summary>
        public static async Task<List<Position>> GetHistory(int id, DateTime from, DateTime to)
        {
            try
            {
                Unit u = ProgramData.Units.FirstOrDefault(unit => unit.Id == id);
                if (u == null) return null;
                long st = (from.Ticks - ProgramData.StartDate.Ticks) / TimeSpan.TicksPerMillisecond;
                long fn = (to.Ticks - ProgramData.StartDate.Ticks) / TimeSpan.TicksPerMillisecond;

                // Equal bounds pass this check, so a request for a single instant still goes out.
                if (st > fn) return null;

                var result = await Client.GetAsync(ProgramData.ServerName + "s.ashx?action=GetPositions&ids=" + id + "&from=" + st + "&to=" + fn);
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return null;
                var json = await result.Content.ReadAsStringAsync();
                var obj = JsonConvert.DeserializeObject<PositionsResult>(json);
                if (obj.Status == "OK")
                {
                    DependencyService.Get<ISqLite>().HideToast();
                    return obj.Result;
                }
                return null;
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return null;
                return null;
            }
        }

        /// <summary>
        /// Downloads the image for publicId, writes it through the ISqLite SaveImageFile call to
        /// ProgramData.Folder as id_version.png, and records id, version and path with SaveItem on
        /// a DataDb(2) entry. Backslashes in publicId become forward slashes before it goes into
        /// the URL; id 12 with version 3 is saved as 12_3.png. A null publicId throws and the call
        /// returns false.
        /// </summary>
        public static async Task<bool> GetImage(string publicId, string id, string version)
        {
            try
            {
                var result = await Client.GetAsync(new Uri(ProgramData.ServerName + "/getImage.ashx?id=" + publicId.Replace('\\', '/')));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                var stream = await result.Content.ReadAsStreamAsync();

                if (stream == null) return false;
                var fileName = Path.Combine(ProgramData.Folder, id + "_" + version + ".png");

                // Saving happens before the record is written, so an exception from SaveImageFile
                // skips SaveItem and the catch returns false.
                DependencyService.Get<ISqLite>().SaveImageFile(stream, fileName);

                if (fileName != null)
                {
                    ProgramData.SaveItem(new ProgramData.DataDb(2) { Text = id, Descr = version, Path = fileName });
                    DependencyService.Get<ISqLite>().HideToast();
                    return true;
                }
                return false;
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }
        }

        /// <summary>
        /// Clears ProgramData.Tweets and refills it from the reply ordered newest first by Created.
        /// Status is not checked; a reply whose Result is null throws after the clear, leaving the
        /// collection empty and returning false.
        /// </summary>
        public static async Task<bool> GetTweets()
        {
            try
            {
                var result = await Client.GetAsync(new Uri(ProgramData.ServerName + "s.ashx?action=GetTweets"));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                var json = await result.Content.ReadAsStringAsync();

                if (json == null) return false;
                var tweets = JsonConvert.DeserializeObject<TweetsResult>(json);
                ProgramData.Tweets.Clear();
                foreach (Tweet t in tweets.Result.OrderByDescending(t => t.Created))
                {
                    ProgramData.Tweets.Add(t);
                }

                DependencyService.Get<ISqLite>().HideToast();
                return true;
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }
        }
        /// <summary>
        /// Same shape as GetTweets for ProgramData.Contacts: the list is cleared and refilled
        /// ordered by Type descending with no Status check, and a null Result empties the
        /// collection before the exception turns into false.
        /// </summary>
        public static async Task<bool> GetContacts()
        {
            try
            {
                var result = await Client.GetAsync(new Uri(ProgramData.ServerName + "s.ashx?action=GetContacts"));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                var json = await result.Content.ReadAsStringAsync();

                if (json == null) return false;
                var contacts = JsonConvert.DeserializeObject<ContactsResult>(json);
                ProgramData.Contacts.Clear();
                foreach (Contact t in contacts.Result.OrderByDescending(t => t.Type))
                {
                    ProgramData.Contacts.Add(t);
                }

                DependencyService.Get<ISqLite>().HideToast();
                return true;
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }
        }

        /// <summary>
        /// Replaces ProgramData.PushMessages with the server's list, newest MessageTime first, only
        /// when Status is "OK"; on any other status the existing list is kept and false is
        /// returned. HideToast runs whenever a reply was parsed, whatever its status.
        /// </summary>
        public static async Task<bool> GetMessages()
        {
            try
            {
                var result =
                    await Client.GetAsync(new Uri(ProgramData.ServerName + "s.ashx?action=getpushmessagelist"));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                var json = await result.Content.ReadAsStringAsync();
                if (json == null) return false;
                var pushMessages = JsonConvert.DeserializeObject<PushMessagesResult>(json);
                if (pushMessages.Status == "OK")
                {
                    ProgramData.PushMessages.Clear();
                    foreach (var m in
                        pushMessages.Result.OrderByDescending(m => m.MessageTime))
                    {
                        ProgramData.PushMessages.Add(m);
                    }
                }
                DependencyService.Get<ISqLite>().HideToast();
                return pushMessages.Status == "OK";
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }
        }

        /// <summary>
        /// Works like GetMessages for ProgramData.Notifications, but keeps the server's order
        /// without sorting.
        /// </summary>
        public static async Task<bool> GetNotifications()
        {
            try
            {
                var result =
                    await Client.GetAsync(new Uri(ProgramData.ServerName + "s.ashx?action=getnotifications"));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                var json = await result.Content.ReadAsStringAsync();
                if (json == null) return false;
                var notifications = JsonConvert.DeserializeObject<NotificationsResult>(json);
                if (notifications.Status == "OK")
                {
                    ProgramData.Notifications.Clear();
                    foreach (var t in notifications.Result)
                    {
                        ProgramData.Notifications.Add(t);
                    }
                }
                DependencyService.Get<ISqLite>().HideToast();
                return notifications.Status == "OK";
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }
        }

        /// <summary>
        /// Switches push on or off for one notification id through setnotificationpush. The bool is
        /// written with its ToString, so the query carries Enabled=True or Enabled=False. Returns
        /// true only when Status is "OK" and the server's Result is true.
        /// </summary>
        public static async Task<bool> SetNotifications(int id, bool enabled)
        {
            try
            {
                var action = "setnotificationpush&" + "Id=" + id + "&Enabled=" + enabled;

                var result =
                    await Client.GetAsync(new Uri(ProgramData.ServerName + "s.ashx?action=" + action));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                var json = await result.Content.ReadAsStringAsync();
                if (json == null) return false;
                var boolR = JsonConvert.DeserializeObject<BoolResult>(json);
                DependencyService.Get<ISqLite>().HideToast();
                return boolR.Status == "OK" && boolR.Result;
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }
        }

        /// <summary>
        /// Sends the setpushmessagesreaded action with no parameters and changes no local state;
        /// returns true only when Status is "OK" and Result is true.
        /// </summary>
        public static async Task<bool> SetNotificationsReaded()
        {
            try
            {
                var action = "setpushmessagesreaded";

                var result =
                    await Client.GetAsync(new Uri(ProgramData.ServerName + "s.ashx?action=" + action));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                var json = await result.Content.ReadAsStringAsync();
                if (json == null) return false;
                var boolR = JsonConvert.DeserializeObject<BoolResult>(json);
                DependencyService.Get<ISqLite>().HideToast();
                return boolR.Status == "OK" && boolR.Result;
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }
        }

        /// <summary>
        /// Selects which registration field CheckUserId asks the server about.
        /// </summary>
        public enum UserIdType
        {
            Imei,
            Login,
            Email
        }
        /// <summary>
        /// Asks registration.ashx whether an IMEI, login or e-mail is free, sending the value
        /// percent-encoded. Only the Result flag is returned and Status is ignored; every failure
        /// also yields false, so a caller cannot tell it apart from a value that is taken.
        /// </summary>
        public static async Task<bool> CheckUserId(UserIdType idType, string id)
        {
            try
            {
                string action = string.Empty;
                // Every enum member has a case; a value outside the enum leaves action empty, and
                // the request goes out with nothing after action=.
                switch (idType)
                {
                    case UserIdType.Email:
                        action = "IsEmailFree&Email=" + EscapeQuery(id);
                        break;
                    case UserIdType.Login:
                        action = "IsLoginFree&Login=" + EscapeQuery(id);
                        break;
                    case UserIdType.Imei:
                        action = "IsImeiFree&Imei=" + EscapeQuery(id);
                        break;
                }

                var result =
                    await Client.GetAsync(new Uri(ProgramData.ServerName + "registration.ashx?action=" + action));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                var json = await result.Content.ReadAsStringAsync();
                if (json == null) return false;
                var obj = JsonConvert.DeserializeObject<BoolResult>(json);
                DependencyService.Get<ISqLite>().HideToast();
                return obj.Result;
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }
        }

        /// <summary>
        /// Chooses whether CheckEmail asks the server to send a confirmation e-mail or asks whether
        /// the address is already confirmed.
        /// </summary>
        public enum EmailCheckTypes
        {
            Send,
            IsConfirmed
        }
        /// <summary>
        /// Sends the percent-encoded login and e-mail to registration.ashx for the chosen check and
        /// returns the server's Result flag. As in CheckUserId, Status is ignored and every failure
        /// returns false.
        /// </summary>
        public static async Task<bool> CheckEmail(EmailCheckTypes idType, string login, string email)
        {
            try
            {

                string action = string.Empty;
                switch (idType)
                {
                    case EmailCheckTypes.Send:
                        action = "SendEmailConfirmation&Login=" + EscapeQuery(login) + "&Email=" + EscapeQuery(email);
                        break;
                    case EmailCheckTypes.IsConfirmed:
                        action = "IsEmailConfirmed&Login=" + EscapeQuery(login) + "&Email=" + EscapeQuery(email);
                        break;
                }
                var result =
                    await Client.GetAsync(new Uri(ProgramData.ServerName + "registration.ashx?action=" + action));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                var json = await result.Content.ReadAsStringAsync();
                if (json == null) return false;
                var obj = JsonConvert.DeserializeObject<BoolResult>(json);
                DependencyService.Get<ISqLite>().HideToast();
                return obj.Result;
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }
        }

        /// <summary>
        /// Checks a block code and type with registration.ashx and returns text for the user rather
        /// than a flag. Transport, status and parse failures all return AppResources.RegExBlock; a
        /// parsed reply is turned into text by GetStringCheckBlockResult.
        /// </summary>
        public static async Task<string> CheckBlock(string Code, string blockType)
        {
            try
            {
                var action = string.Format("check&Code={0}&Type={1}", EscapeQuery(Code), EscapeQuery(blockType));
                var result =
                    await Client.GetAsync(new Uri(ProgramData.ServerName + "registration.ashx?action=" + action));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return AppResources.RegExBlock;
                var json = await result.Content.ReadAsStringAsync();

                if (json == null) return AppResources.RegExBlock;
                var obj = JsonConvert.DeserializeObject<ByteResult>(json);
                DependencyService.Get<ISqLite>().HideToast();
                return GetStringCheckBlockResult(obj.Result);
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return AppResources.RegExBlock;
                return AppResources.RegExBlock;
            }
        }

        /// <summary>
        /// Maps 1 to RegBlockDuplicate, 2 to RegBlockCodeNotFound, 4 to RegBlockHasUser and 8 to
        /// RegBlockTypeNotMatch. Only those exact values match, so 0 or a combination such as 3 or
        /// 5 returns an empty string.
        /// </summary>
        private static string GetStringCheckBlockResult(byte res)
        {
            if (res == 1)
                return AppResources.RegBlockDuplicate;
            else if (res == 2)
                return AppResources.RegBlockCodeNotFound;
            else if (res == 4)
                return AppResources.RegBlockHasUser;
            else if (res == 8)
                return AppResources.RegBlockTypeNotMatch;
            return string.Empty;
        }

        /// <summary>
        /// Creates a user and a first unit in one GET: units is a one-element JSON array and user a
        /// JSON object, each assembled with JsonString and then percent-encoded as a whole. The
        /// IMEI is sent both as Code and as Imei. On "OK" the returned user becomes
        /// ProgramData.CurrUser and Status is true; otherwise Error carries the HTTP status, the
        /// reply status or the exception message.
        /// </summary>
        public static async Task<ResResult> Registration(string login, string email, string password, string blockType, string imei, string name, string simNumber)
        {
            ResResult res = new ResResult { Status = false };
            try
            {
                // With imei 123, type T, name Car and sim 555 the units value before escaping is
                // [{"Code":"123","Type":"T","Imei":"123","Name":"Car","PhoneSim":"555"}].
                string json = "registration&units=" + EscapeQuery("[{\"Code\":" + JsonString(imei) + ",\"Type\":" + JsonString(blockType) + ",\"Imei\":" + JsonString(imei) + ",\"Name\":" + JsonString(name) + ",\"PhoneSim\":" + JsonString(simNumber) + "}]") + "&user=" + EscapeQuery("{\"Password\":" + JsonString(password) + ",\"Login\":" + JsonString(login) + ",\"Email\":" + JsonString(email) + "}");
                var result =
                    await Client.GetAsync(new Uri(ProgramData.ServerName + "registration.ashx?action=" + json));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    res.Error = string.Format("Http clietn result status code: {0}", result.StatusCode);
                    return res;
                }
                var content = await result.Content.ReadAsStringAsync();

                if (content == null)
                {
                    res.Error = "Http clietn result content equal null";
                    return res;
                }
                var obj = JsonConvert.DeserializeObject<UserResult>(content);
                if (obj.Status == "OK")
                {
                    ProgramData.CurrUser = obj.Result;
                    res.Status = true;
                    return res;
                }
                DependencyService.Get<ISqLite>().HideToast();
                res.Error = string.Format("Registration result status: {0}", obj.Status);
                return res;
            }
            catch (Exception ex)
            {
                // When the connectivity check fails, res is returned with Error still null, so the
                // caller sees Status false and no message.
                if (checkConnection)
                    if (!await IsConnected())
                        return res;

                res.Error = ex.Message;
                return res;
            }
        }

        /// <summary>
        /// Adds a unit to the current account using the same unit JSON as Registration, sent as a
        /// single object rather than an array. On "OK" the new unit is appended to
        /// ProgramData.Units and passed to ProgramData.PMap.AddNewUnit, so both the list and the
        /// map gain it; no duplicate check is made.
        /// </summary>
        public static async Task<bool> AddBlock(string blockType, string imei, string name, string simNumber)
        {
            try
            {
                string json = "addunit&unit=" + EscapeQuery("{\"Code\":" + JsonString(imei) + ",\"Type\":" + JsonString(blockType) + ",\"Imei\":" + JsonString(imei) + ",\"Name\":" + JsonString(name) + ",\"PhoneSim\":" + JsonString(simNumber) + "}");
                var result =
                    await Client.GetAsync(new Uri(ProgramData.ServerName + "s.ashx?action=" + json));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                var content = await result.Content.ReadAsStringAsync();

                if (content == null) return false;
                var obj = JsonConvert.DeserializeObject<UnitResult>(content);
                if (obj.Status == "OK")
                {
                    ProgramData.Units.Add(obj.Result);
                    ProgramData.PMap.AddNewUnit(obj.Result);

                    DependencyService.Get<ISqLite>().HideToast();
                    return true;
                }
                return false;
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }
        }
        /// <summary>
        /// Queues a text command for a unit through the AddCommand action. The command is placed
        /// verbatim into {"Type":"1","Text":...}, every space is removed, and the result is
        /// URL-encoded in one of two ways depending on the command text. Returns true only when the
        /// reply Status is "OK".
        /// </summary>
        public static async Task<bool> SendCommand(string id, string command)
        {
            try
            {
                string json = "{\"Type\":\"1\",\"Text\":\"" + command + "\"}";
                string val = string.Empty;
                // For commands containing TZN every plus sign is removed from the JSON before
                // encoding.
                if (command.Contains("TZN"))
                {
                    json = json.Replace("+", "");
                }
                // Commands containing BLS or BLC go through WebUtility.UrlEncode. For all others
                // EscapeUriString leaves ; and + as they are, so they are replaced afterwards with
                // %253B and %252B, the percent-encoded forms of %3B and %2B; "A;B" thus travels as
                // A%253BB.
                if (command.Contains("BLS") || command.Contains("BLC"))
                {
                    val = System.Net.WebUtility.UrlEncode(json.Replace(" ", ""));
                }
                else
                {
                    val = System.Uri.EscapeUriString(json.Replace(" ", "")).Replace(";", "%253B").Replace("+", "%252B");
                }
                // unitId is inserted as given, and command receives the already encoded value, so
                // it is not escaped a second time here.
                string action = string.Format("AddCommand&unitId={0}&command={1}", id, val);
                var result =
                    await Client.GetAsync(new Uri(ProgramData.ServerName + "s.ashx?action=" + action));
                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                    return false;
                var content = await result.Content.ReadAsStringAsync();

                if (content == null) return false;
                var obj = JsonConvert.DeserializeObject<RequestResult>(content);
                if (obj.Status == "OK")
                {
                    DependencyService.Get<ISqLite>().HideToast();
                    return true;
                }
                else return false;
            }
            catch
            {
                if (checkConnection)
                    if (!await IsConnected())
                        return false;
                return false;
            }
        }
    }
}
