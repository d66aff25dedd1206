namespace Comrade.UI.WPF.SmartMatch
{
    /// <summary>
    /// Another player who takes part in a SmartMatch with the user: who he is and the server he
    /// plays on.
    /// </summary>
    public interface ISmartMatchListener
    {
        /// <summary>
        /// The other player's ID in its short form.
        /// </summary>
        string OtherUserIDShort { get; }

        /// <summary>
        /// The address (IP:port) of the server the other player is on.
        /// </summary>
        string OtherServer { get; }
    }
}
