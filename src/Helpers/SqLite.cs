using System;
using System.IO;
using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(AlsaRex.Helpers.SqLite))]

namespace AlsaRex.Helpers
{
    /// <summary>
    /// The platform services for a machine whose screen is the console: files live in
    /// ProgramData.Folder, and what a phone would show (toast, share, copy, badge) is printed.
    /// </summary>
    public class SqLite : ISqLite
    {
        public SQLiteConnection GetConnection(string filename)
        {
            return new SQLiteConnection(FullPath(filename));
        }

        /// <summary>
        /// The phone keeps a pin-sized copy beside each icon (read back as "_pin.png"); here the
        /// copy is the same image.
        /// </summary>
        public void SaveImageFile(object data, string path)
        {
            var bytes = new MemoryStream();
            ((Stream)data).CopyTo(bytes);
            File.WriteAllBytes(FullPath(path), bytes.ToArray());
            File.WriteAllBytes(FullPath(path.Replace(".png", "_pin.png")), bytes.ToArray());
        }

        public bool CheckFileExist(string fileName)
        {
            return File.Exists(FullPath(fileName));
        }

        public bool DeleteFile(string fileName)
        {
            if (!CheckFileExist(fileName)) return false;
            File.Delete(FullPath(fileName));
            return true;
        }

        public object GetFileStream(string fileName)
        {
            return new MemoryStream(File.ReadAllBytes(FullPath(fileName)));
        }

        public string GetId()
        {
            return Environment.MachineName;
        }

        public bool HasPermission()
        {
            return true;
        }

        public int GetTimeZone()
        {
            return (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours;
        }

        public void CleanBadgeCount()
        {
            Console.WriteLine("badge: 0");
        }

        public void ShareText(string text)
        {
            Console.WriteLine("share: " + text);
        }

        public void CopyText(string text)
        {
            Console.WriteLine("copy: " + text);
        }

        public double ToOADate(DateTime dt)
        {
            return dt.ToOADate();
        }

        public DateTime FromOADate(double date)
        {
            return DateTime.FromOADate(date);
        }

        public void MakeToast(string text)
        {
            Console.WriteLine("toast: " + text);
        }

        // Called after every request; there is no toast on screen to hide.
        public void HideToast()
        {
        }

        // Callers pass names relative to the folder or paths already inside it.
        private static string FullPath(string fileName)
        {
            return Path.Combine(ProgramData.Folder, fileName);
        }
    }
}
