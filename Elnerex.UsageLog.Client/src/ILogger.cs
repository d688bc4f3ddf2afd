using System.Runtime.InteropServices;
using Elnerex.UsageLog.Client.Environment;

namespace Elnerex.UsageLog.Client
{
    /// <summary>
    /// COM interface of the usage logger that MindManager calls
    /// </summary>
    [Guid("847AB7A2-4AA1-4093-9ACB-673D0A02A1C5")]
    [ComVisible(true)]
    public interface ILogger
    {
        /// <summary>
        /// Writes every buffered entry and releases the logger
        /// </summary>
        void Dispose();

        /// <summary>
        /// Called at MindManager startup; logs the startup command and the environment
        /// </summary>
        void Start();

        /// <summary>
        /// Called before MindManager shuts down; logs the shutdown command
        /// </summary>
        void ShutDown();

        /// <summary>
        /// Logs a single event
        /// </summary>
        /// <param name="eventType">Type of event EventType</param>
        /// <param name="commandInfo">Command Element CommandInfo</param>
        void LogEvent(EventType eventType, CommandInfo commandInfo);

        /// <summary>
        /// Logs a command with the context it was invoked from
        /// </summary>
        void LogCommandEvent(string commandID, string commandName,
            string sourceID, string sourceDesc,
            CommandContextUI contextUI,
            string RibbonTabID, string RibbonTabURI, string previousRibbonTabId,
            string TaskPaneId, string PreviousTaskPaneId,
            string contextMenu, bool keyBoardUsed, string language);

        /// <summary>
        /// Logs an environment event
        /// </summary>
        /// <param name="environmentInfo">Environment information to be logged</param>
        void LogEnvironment(IEnvironmentInfo environmentInfo);

        /// <summary>
        /// Starts the service that sends the usage logs to the backend
        /// </summary>
        void StartLogService();

        /// <summary>
        /// Stops the service that sends the usage logs to the backend
        /// </summary>
        void StopLogService();
    }
}
