namespace Elnerex.UsageLog.Client
{
    /// <summary>
    /// User interface that a command was invoked from
    /// </summary>
    public enum CommandContextUI
    {
        /// <summary>
        /// No user interface source was given
        /// </summary>
        Unknown,

        /// <summary>
        /// The application itself, e.g. at startup and shutdown
        /// </summary>
        Application,

        /// <summary>
        /// A ribbon tab
        /// </summary>
        Ribbon,

        /// <summary>
        /// A menu
        /// </summary>
        Menu
    }
}
