using System;


namespace Elnerex.UsageLog.Client
{
    /// <summary>
    /// LogEntry class contains the log entry for the event log.
    /// </summary>
    public class LogEntry
    {

        #region Private Fields
        /// <summary>
        /// User GUID for identification of a unique user
        /// </summary>
        private string _userGuid;

        /// <summary>
        /// Session GUID for identification of a specific session 
        /// </summary>
        private string _sessionGuid;

        /// <summary>
        /// A single log entry GUID for identification of a unique entry
        /// </summary>
        private Guid _entryGuid;

        /// <summary>
        /// The timestamp for the Log event
        /// </summary>
        private DateTime _timestamp;

        /// <summary>
        /// Event information
        /// </summary>
        private EventInfo _eventInfo;
        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public LogEntry() : this(Guid.Empty, Guid.Empty, null)
        {            
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="userGuid">User Guid</param>
        /// <param name="sessionGuid">Session Guid</param>        
        /// <param name="eventInfo">Event information</param>
        public LogEntry(Guid userGuid, Guid sessionGuid, EventInfo eventInfo)
        {
            // An empty guid is stored as null rather than as text. Otherwise ToString gives the
            // 36-character hyphenated form.
            if (userGuid != Guid.Empty)
            {
                _userGuid = userGuid.ToString();
            }
            else
            {
                _userGuid = null;

            }

            // The same rule as the user guid: an empty session guid becomes null.
            if (sessionGuid != Guid.Empty)
            {
                _sessionGuid = sessionGuid.ToString();
            }
            else
            {
                _sessionGuid = null;
            }

            //create a new GUID for this entry
            _entryGuid = Guid.NewGuid();

            // store a UTC timestamp for uniform treatment and sorting of timezones
            _timestamp = DateTime.UtcNow;

            // The EventInfo is stored by reference, so later changes to it change this entry.
            _eventInfo = eventInfo;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Guid for the client.
        /// </summary>
        public string ClientGuid
        {
            // Holds the user guid from the constructor, exposed under the name ClientGuid.
            get { return _userGuid; }
            set { _userGuid = value; }
        }

        /// <summary>
        /// Guid for the session, routed from UsageLog class
        /// </summary>
        public string SessionGuid
        {
            get { return _sessionGuid; }
            set { _sessionGuid = value; }
        }

        /// <summary>
        /// Guid for the Entry, created at construction
        /// </summary>
        public Guid EntryGuid
        {
            get { return _entryGuid; }
            set { _entryGuid = value; }
        }

        /// <summary>
        /// Timestamp for the current entry, created at construction
        /// </summary>
        public DateTime Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        /// <summary>
        /// Information about the event
        /// </summary>
        public EventInfo EntryInformation
        {
            get { return _eventInfo; }
            set { _eventInfo = value; }
        }
        #endregion
    }
}
