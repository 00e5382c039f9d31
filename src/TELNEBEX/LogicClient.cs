namespace TELNEBEX
{
    /// <summary>
    /// Receives each message from the server, line ends removed.
    /// </summary>
    public delegate void LogicClient(string message);
}
