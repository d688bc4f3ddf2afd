namespace Elnerex.UsageLog.Client
{   
    /// <summary>
    /// Class for containing information about Task Panes for logging information
    /// </summary>
    public class TaskPaneTab
    {
        #region Constructors
        /// <summary>
        /// Base constructor
        /// </summary>
        public TaskPaneTab()
        {
            // Both ids start out null. CommandContext never builds one of these without a current
            // id.
            _previousId = null;
            _id = null;
        }

        /// <summary>
        /// Constructor with parameter initialization
        /// </summary>
        /// <param name="previousId">PreviousId of the TaskPane</param>
        /// <param name="id">TaskPaneId of the TaskPane</param>
        public TaskPaneTab(string previousId, string id)
        {
            // Arguments are previous id first, then current id. This is the reverse of RibbonTab,
            // which takes the current id first.
            _previousId = previousId;
            _id = id;
        } 
        #endregion

        #region Properties
        /// <summary>
        /// ID of the module within Mindmanager, i.e current task pane
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// ID of the module within Mindmanager, i.e previously selected task pane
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
        #endregion
    }
}
