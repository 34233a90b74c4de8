/*
 * Kinds of global message; Notification, value 0, is the only member.
 */
namespace AlsaRex.Pages
{
    public enum GlobalMessagesType
    {
        Notification,

    }
}
