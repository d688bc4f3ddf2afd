namespace Elnerex.UsageLog.Client
{
    /// <summary>
    /// Class to contain the information about commands 
    /// </summary>
    public class CommandInfo
    {
        #region Constructor
        /// <summary>
        /// Base constructor for CommandInfo class
        /// </summary>
        public CommandInfo()
        {
            // The default leaves every reference null and KeyBoardUsed false.
            _id = null;
            _name = null;
            _sourceID = null;
            _sourceName = null;
            _commandContext = null;
            _keyBoardUsed = false;
            _language = null;
        }

        /// <summary>
        /// Constructor for CommandInfo class with parameter initialization
        /// </summary>
        /// <param name="id">ID of the command to log</param>
        /// <param name="name">Name of the command</param>
        /// <param name="sourceID">Id of the element the command are targeted towards</param>
        /// <param name="sourceName">Name of the element the command is targeted towards</param>
        /// <param name="context">CommandContext for the command</param>
        /// <param name="keyboardUsed">Makes reference to if the key board was used to activate</param>
        /// <param name="language">Language of the UI</param>
        public CommandInfo(string id, string name, string sourceID, string sourceName, CommandContext context, bool keyboardUsed, string language)
        {
            // Strings are stored as given, without trimming or normalising. sourceID is null for
            // the startup and shutdown entries.
            _id = id;
            _name = name;
            _sourceID = sourceID;
            _sourceName = sourceName;
            // The context is shared, not copied, so changing it later changes this command's
            // context too.
            _commandContext = context;
            // A plain bool, so an unknown input method is indistinguishable from "not keyboard".
            _keyBoardUsed = keyboardUsed;
            _language = language;
        } 
        #endregion

        #region Fields
        private string _id;
        private string _name;

        private string _sourceID;
        private string _sourceName; 
        private string _language;
        #endregion

        #region Properties
        /// <summary>
        /// Name of the command
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Language of the MindManager UI
        /// </summary>
        public string Language
        {
            get { return _language; }
            set { _language = value; }
        } 

        /// <summary>
        /// ID of the object the command are targeted towards
        /// </summary>
        public string SourceID
        {
            get { return _sourceID; }
            set { _sourceID = value; }
        }

        /// <summary>
        /// Description of the object the command is targeted towards
        /// </summary>
        public string SourceName
        {
            get { return _sourceName; }
            set { _sourceName = value; }
        }

        /// <summary>
        /// CommandContext object the for the command
        /// </summary>
        public CommandContext CommandContext
        {
            get { return _commandContext; }
            set { _commandContext = value; }
        }

        /// <summary>
        /// Boolean flag for if the key board was used to activate
        /// </summary>
        public bool KeyBoardUsed
        {
            get { return _keyBoardUsed; }
            set { _keyBoardUsed = value; }
        }

        #endregion Properties

        #region Private Fields
        CommandContext _commandContext;

        bool _keyBoardUsed; 
        #endregion
    }

}
