/*
 * Contract for platform services: a SQLite connection by file name and file save, check, delete
 * and stream. It also covers the device id, permission check, time zone, badge reset, sharing and
 * copying text, OLE Automation date conversion, and toasts.
 */
using System;
using SQLite;

namespace AlsaRex.Helpers
{
    public interface ISqLite
    {
        SQLiteConnection GetConnection(string filename);
        void SaveImageFile(object data, string path);
        bool CheckFileExist(string fileName);
        bool DeleteFile(string fileName);
        object GetFileStream(string fileName);
        string GetId();
        bool HasPermission();
        int GetTimeZone();
        void CleanBadgeCount();
        void ShareText(string text);
        void CopyText(string text);
        double ToOADate(DateTime dt);
        DateTime FromOADate(double date);
        void MakeToast(string text);
        void HideToast();
    }
}
