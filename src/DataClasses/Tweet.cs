namespace AlsaRex.DataClasses
{
    /// <summary>
    /// A news item: Created and Text come from the server, MessageShown and Color from Message.
    /// </summary>
    public class Tweet : Model.Message
    {
    }
}
