using System;
using System.Runtime.InteropServices;
using Elnerex.UsageLog.Client.Environment;
using Elnerex.UsageLog.Common;
using Elnerex.UsageLog.Common.Utilities;

namespace Elnerex.UsageLog.Client
{
    /// <summary>
    /// The primary interface to logging
    /// </summary>
    [ProgId("MmUsageLogger.1")]
    [Guid("4DFC7C6B-F298-4289-85CE-236476F1C72A")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComVisible(true)]
    public class UsageLog : IDisposable, ILogger
    {
        #region Private Fields
        /// <summary>
        /// Internal class that performs the actual logging
        /// </summary>
        private Logger _logger;

        /// <summary>
        /// The number of entries in the logging buffer
        /// </summary>

        private int _logBufferSize;

        /// <summary>
        /// True if the logging initialization succeeded
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Language setting of the client
        /// </summary>
        private string _language; 
        #endregion

        #region Internal Properties
        /// <summary>
        /// Users identification Globally Unique Identifier
        /// </summary>
        internal static Guid UserGuid
        {
            get { return _userGuid; }
            private set { _userGuid = value; }
        }
        
        /// <summary>
        /// Sessions identification Globally Unique Idenfitier
        /// </summary>
        internal static Guid SessionGuid 
        { 
            get { return _sessionGuid; }
            private set { _sessionGuid = value; }
        }

        #endregion

        #region Static Fields
        private static Guid _userGuid;
        private static Guid _sessionGuid;
        #endregion

        #region Constants
        private const string Startup = "Startup";
        private const string Shutdown = "Shutdown";
        private const string Application = "Application";
        private const string ApplicationStartup = "Application Startup";
        private const string ApplicationShutdown = "Application Shutdown";
        #endregion

        #region  Constructor
        /// <summary>
        /// Constructor for the UsageLog class
        /// </summary>
        public UsageLog()
        {
            // A new instance cannot log yet: Log drops every entry until Start has run and the
            // logger was created.
            _logger = null;
            _logBufferSize = 0;
            _isInitialized = false;
            _language = String.Empty;
        } 
        #endregion

        #region Static Constructor
        /// <summary>
        /// Static constructor for the UsageLog class
        /// </summary>
        static UsageLog()
        {
            // This runs once per process, so every UsageLog instance shares one user guid and one
            // session guid. If it throws, every later use of the class fails with
            // TypeInitializationException.
            InitializeGuids();
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Dispose Method
        /// </summary>
        public void Dispose()
        {
            // Dispose can be called more than once. The field is cleared, so a second call does
            // nothing, and logging stops until Start runs again.
            if (_logger != null)
            {
                _logger.Dispose();
            }
            _logger = null;
            _isInitialized = false;
        }

        /// <summary>
        /// Start method is called at MindManager startup after initalization of references
        /// </summary>
        public void Start()
        {
            // Initialize must come first, because Log drops entries until _isInitialized is set.
            // The startup command is logged before the environment, so its timestamp is the
            // earlier one.
            Initialize();
            LogStartupCommandInformation();
            LogStartupEnvironmentInformation();
        }

        /// <summary>
        /// Shutdown method is called before MindManager performs its shutdown processing
        /// </summary>
        public void ShutDown()
        {
            // Only logs the shutdown entry. The logger stays alive until Dispose, and the sender
            // service is not stopped here.
            LogShutdownCommandInformation();
        }

        /// <summary>
        /// LogEvent Method logs a single event to the libary.
        /// </summary>
        /// <param name="eventType">Type of event EventType</param>
        /// <param name="commandInfo">Command Element CommandInfo</param>
        public void LogEvent(EventType eventType, CommandInfo commandInfo)
        {
            // General events are never recorded through this method.
            if (eventType == EventType.General)
            {
                return;
            }

            EventInfo info = new EventInfo(eventType, commandInfo);
            Log(info);
        }

        /// <summary>
        /// Calls the Log Method with the command type EventType
        /// </summary>
        /// <param name="commandID">ID of the command or element to fire</param>
        /// <param name="commandName">Name of the command</param>
        /// <param name="sourceID">ID of the object the command are targeted towards. May be null</param>
        /// <param name="sourceDesc">Description of the object the command is targeted towards.</param>
        /// <param name="contextMenu">Name of menu the command was invoked from</param>
        /// <param name="contextUI">UI that the command was invoked from (Ribbon or Menu)</param>
        /// <param name="RibbonTabURI">Context URI of the Ribbontab</param>
        /// <param name="RibbonTabID">ID of the Ribbontab</param>
        /// <param name="previousRibbonTabId">Previous ribbon tab id </param>
        /// <param name="TaskPaneId">Id of the current task pane</param>
        /// <param name="PreviousTaskPaneId">Id of the task pane</param>
        /// <param name="keyBoardUsed">makes reference if the key board was used to trigger the event</param>
        /// <param name="language">The language setting of MindManager Client</param>        
        public void LogCommandEvent(string commandID, string commandName, 
            string sourceID, string sourceDesc, 
            CommandContextUI contextUI, 
            string RibbonTabID, string RibbonTabURI, string previousRibbonTabId,
            string TaskPaneId, string PreviousTaskPaneId,
            string contextMenu, bool keyBoardUsed, string language)
        {
            // Arguments follow the CommandContext signature, which takes the previous tab id
            // before the URI and the ID. That is not the order of this method's parameters.
            CommandContext commandContext = 
                new CommandContext(contextUI, previousRibbonTabId
                                 , RibbonTabURI, RibbonTabID
                                 , TaskPaneId, PreviousTaskPaneId, contextMenu);
            
            // The language passed in by the caller is logged here, not the _language read at
            // Start.
            CommandInfo commandInfo = 
                new CommandInfo(commandID, commandName, sourceID
                            , sourceDesc, commandContext, keyBoardUsed, language);
            
            EventInfo eventInfo = new EventInfo(EventType.Command, commandInfo);
            Log(eventInfo);
        }

        /// <summary>
        /// Logs an environment event.
        /// </summary>
        /// <param name="environmentInfo">Environment information to be logged</param>
        public void LogEnvironment(IEnvironmentInfo environmentInfo)
        {
            // The "as" cast yields null for any IEnvironmentInfo that is not an EnvironmentInfo,
            // so such an entry is logged without environment data.
            EventInfo info = new EventInfo(EventType.Environment, environmentInfo as EnvironmentInfo);
            Log(info);
        }

        /// <summary>
        /// StartLogService starts the LogService which is responsible for all 
        /// sending UsageLogs to the backend.
        /// </summary>
        public void StartLogService()
        {
            // Any failure to start the sender is swallowed, and the caller gets no indication of
            // it.
            try
            {
                Utils.StartLogSenderService();
            }
            catch 
            {
            }
        }

        /// <summary>
        /// StopLogService stops the LogService which is responsible for all 
        /// sending UsageLogs to the backend.
        /// </summary>
        public void StopLogService()
        {
            try
            {
                Utils.StopLogSenderService();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Archive method signals the log class via a public method to archive its current set of log files. 
        /// </summary>
        internal void Archive()
        {
            // Valid only after Start has created the logger. _logger is null before that and after
            // Dispose.
            _logger.Archive();
        }
        #endregion

        #region Private Methods

        private void Initialize()
        {
            // Convert.ToString turns a missing registry value (null) into an empty string, so
            // _language is never null after this.
            _language = Convert.ToString(RegistryUtils.ReadHklmRegistryValue( 
                                            @"Software\Elnerex\MindManager\9\Settings\", 
                                            "ResourceLanguage"));
            InitializeLogger();
        }

        /// <summary>
        /// Logs an event.
        /// </summary>
        /// <param name="info">EventInfo class containing the information to log.</param>
        private void Log(EventInfo info)
        {
            // Entries are dropped before Start, after Dispose, or when InitializeLogger failed.
            if (!_isInitialized)
            {
                return;
            }

            // Every entry carries the process-wide user and session guids.
            _logger.Log(new LogEntry(_userGuid, _sessionGuid, info));
        }

        /// <summary>
        /// Initializes the Userguid and the Sessionguid
        /// </summary>
        private static void InitializeGuids()
        {
            //get user settings / guid
            _userGuid = SettingsManager.GetSettings().GetUserGuid();

            //set up a new session guid
            _sessionGuid = Guid.NewGuid();
        }

        /// <summary>
        /// Initializes the logger.
        /// </summary>
        private void InitializeLogger()
        {
            try
            {
                var settings = SettingsManager.GetSettings();

                _logBufferSize = settings.GetLogBufferSize();

                // A second Start keeps the existing logger, so a buffer size read again above does
                // not reach it.
                if (_logger == null)
                {
                    _logger = new Logger(_userGuid.ToString(), _logBufferSize);
                }

                _isInitialized = true;
            }
            catch
            {
                // Any failure leaves logging disabled instead of throwing out of Start.
                _isInitialized = false;
            }
        }


        /// <summary>
        /// Creates / Set Log information for a start command
        /// </summary>
        private void LogStartupCommandInformation()
        {
            // All ids are null, so the context gets no RibbonTab, no TaskPaneTab and no
            // ContextMenu.
            CommandContext commandContext =
                new CommandContext(CommandContextUI.Application, null, null, null, null, null, null);

            // sourceID is null and the source name is the fixed "Application".
            CommandInfo commandInfo =
                new CommandInfo(Startup, ApplicationStartup, null, Application, commandContext, false, _language);

            EventInfo info = new EventInfo(EventType.Command, commandInfo);

            Log(info);
        }

        /// <summary>
        /// Creates / Set Log information for a shutdown command
        /// </summary>
        private void LogShutdownCommandInformation()
        {
            CommandContext commandContext =
                new CommandContext(CommandContextUI.Application, null, null, null, null, null, null);

            CommandInfo commandInfo =
                new CommandInfo(Shutdown, ApplicationShutdown, null, Application, commandContext, false, _language);

            EventInfo info = new EventInfo(EventType.Command, commandInfo);

            Log(info);
        }

        /// <summary>
        /// Creates / Set Log information for a environment information
        /// </summary>
        private void LogStartupEnvironmentInformation()
        {
            // Initialize queries WMI, the screens and the registry on the caller's thread. Only
            // OS, memory, disk, video and product data are filled; the other environment parts
            // stay null in this entry.
            EnvironmentInfo envInfo = new EnvironmentInfo();
            envInfo.Initialize();
            EventInfo info = new EventInfo(EventType.Environment, envInfo);
            Log(info);
        }
        #endregion

    }
}
