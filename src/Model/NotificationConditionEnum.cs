namespace AlsaRex.Model
{
    /// <summary>
    /// Kind of a notification condition; no value is named by the app, the server's integer is kept as is.
    /// </summary>
    public enum NotificationConditionEnum
    {
    }
}
