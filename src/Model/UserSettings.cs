namespace AlsaRex.Model
{
    /// <summary>
    /// The local settings row (ProgramData.Settings) and also the server's settings of the user
    /// (User.Settings: Speedlimit, TailSize, RefreshTime).
    /// </summary>
    public class UserSettings
    {
        public int Id { get; set; }

        public string Login { get; set; }
        public string Password { get; set; }
        public bool AutoSignIn { get; set; }
        public int SelectedUnitId { get; set; }
        public bool ShowZoomButtons { get; set; }
        public bool ColorizedTrack { get; set; }
        public bool ShowFuelings { get; set; }
        public bool ShowIdlings { get; set; }
        public bool ShowOffences { get; set; }
        public bool ShowParkings { get; set; }
        public bool ShowSpeedings { get; set; }
        public bool OpenNotifications { get; set; }

        public double Speedlimit { get; set; }
        public int TailSize { get; set; }
        public int RefreshTime { get; set; }
    }
}
