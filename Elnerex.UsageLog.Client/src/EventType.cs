namespace Elnerex.UsageLog.Client
{
    /// <summary>
    /// Type of information a log entry represents
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// General event; UsageLog.LogEvent drops these
        /// </summary>
        General,

        /// <summary>
        /// A command issued by the user or the application
        /// </summary>
        Command,

        /// <summary>
        /// A description of the environment MindManager runs in
        /// </summary>
        Environment
    }
}
