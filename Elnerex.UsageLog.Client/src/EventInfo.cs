namespace Elnerex.UsageLog.Client
{
    /// <summary>
    /// EventType container class
    /// </summary>
    public class EventInfo
    {
        #region Constructors
        /// <summary>
        /// base constructor for EventInfo
        /// </summary>
        public EventInfo()
        {
            // General is the default type. UsageLog.LogEvent drops General events, so only direct
            // construction produces one.
            _eventType = EventType.General;
            _commandInfo = null;
            _environmentInfo = null;
        }

        /// <summary>
        /// Constructor for EventInfo with parameter initialization
        /// </summary>
        /// <param name="eventType">The event type</param>
        /// <param name="commandInfo">CommandInfo for the command</param>
        public EventInfo(EventType eventType, CommandInfo commandInfo)
        {
            // Nothing checks that the type matches the content. LogEvent can pair any non-General
            // type with a CommandInfo.
            _eventType = eventType;
            _commandInfo = commandInfo;
            _environmentInfo = null;

        }

        /// <summary>
        /// Constructor for EventInfo with parameter initialization
        /// </summary>
        /// <param name="eventType">The event type</param>
        /// <param name="environmentInfo">EnvironmentalInfo in connection with the event</param>
        public EventInfo(EventType eventType, Environment.EnvironmentInfo environmentInfo)
        {
            // Each constructor sets exactly one of command or environment information; the other
            // stays null.
            _eventType = eventType;
            _commandInfo = null;
            _environmentInfo = environmentInfo;
        }
        #endregion

        #region Fields 

        private EventType _eventType;
        private CommandInfo _commandInfo;
        private Environment.EnvironmentInfo _environmentInfo; 
        #endregion 

        #region Properties
        /// <summary>
        /// Type of information the entry is representing
        /// I.e. an event (seen as a logentry class) or an environment
        /// </summary>
        public EventType EventType
        {
            get { return _eventType; }
            set { _eventType = value; }
        }

        /// <summary>
        /// Command informaion container class containing information about the command issued
        /// </summary>
        public CommandInfo CommandInformation
        {
            get { return _commandInfo; }
            set { _commandInfo = value; }
        }

        /// <summary>
        /// Environment information class
        /// </summary>
        public Environment.EnvironmentInfo EnvironmentInformation
        {
            get { return _environmentInfo; }
            set { _environmentInfo = value; }
        }
        #endregion

    }
}
