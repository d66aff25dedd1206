namespace BelbeTia.Downloader
{
    /// <summary>
    /// Holds the login ticket that the engine sends to the services that check the user's access (the pre-order
    /// service).
    /// </summary>
    internal static unsafe class CRanking
    {
        internal static string Ticket;

        internal static void SetTicket(sbyte* ticket)
        {
            Ticket = new string(ticket);
        }
    }
}
