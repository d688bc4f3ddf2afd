namespace Elnerex.UsageLog.Client
{   
    /// <summary>
    /// Class for containing information about RibbonTabs for logging information
    /// </summary>
    public class RibbonTab
    {
        #region Constructors
        /// <summary>
        /// Base constructor
        /// </summary>
        public RibbonTab()
        {
            // CommandContext only creates a RibbonTab when an id or a URI is non-empty, so the
            // all-null state mainly comes from direct construction.
            _uri = null;
            _id = null;
            _previousId = null;
        }

        /// <summary>
        /// Constructor with parameter initialization
        /// </summary>
        /// <param name="id">ID of the Ribbon Tab</param>
        /// <param name="uri">URI of the Ribbon Tab</param>
        /// <param name="previousid">ID of the previous RibbonTab</param>
        public RibbonTab(string id, string uri, string previousid)
        {
            // Values are stored as given. Either id or uri may be null or empty when the other is
            // set.
            _uri = uri;
            _id = id;
            _previousId = previousid;
        } 
        #endregion

        #region Properties
        /// <summary>
        /// ID of the module within Mindmanager, i.e. selected tab
        /// </summary>
        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// URI of the module within Mindmanager, i.e selected tab
        /// </summary>
        public string Uri
        {
            get { return _uri; }
            set { _uri = value; }
        }

        /// <summary>
        /// ID of previous RibbonTab
        /// </summary>
        public string PreviousId
        {
            get { return _previousId; }
            set { _previousId = value; }
        } 
        #endregion

        #region Private Fields
        string _previousId;
        string _id;
        string _uri;
        #endregion
    }
}
