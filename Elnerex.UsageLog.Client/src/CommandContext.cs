namespace Elnerex.UsageLog.Client
{
    /// <summary>
    /// Container class for containing information about command context
    /// </summary>
    public class CommandContext
    {
        #region Constructor
        /// <summary>
        /// Base constructor
        /// </summary>
        public CommandContext()
        {
            // Unknown marks a context built without a UI source. The parameterised constructor
            // always sets one.
            _commandContextUI = CommandContextUI.Unknown;
            _ribbonTab = null;
            _taskPaneTab = null;
        }

        /// <summary>
        /// Constructor with parameter initialization
        /// </summary>
        /// <param name="contextUI"> Command Context UI</param>
        /// <param name="previousTabId"> Id of the previously selected ribbon tab</param>
        /// <param name="ribbonTabURI"> URI of the ribbon tab from which the command was fired</param>
        /// <param name="ribbonTabID"> Id of the Ribbon tab from which the command was fired</param>
        /// <param name="TaskPaneTabId"> Id of the task pane from which the command was fired</param>
        /// <param name="PreviousTaskPaneTabId"> Previously selected task pane</param>
        /// <param name="contextMenu"> Context menu cf the command</param>
        public CommandContext(CommandContextUI contextUI, 
            string previousTabId, string ribbonTabURI, string ribbonTabID, 
            string TaskPaneTabId, string PreviousTaskPaneTabId, string contextMenu)
        {
            _commandContextUI = contextUI;

            // A RibbonTab is created when either the id or the URI is non-empty. A previous tab id
            // on its own is dropped.
            if (!string.IsNullOrEmpty(ribbonTabID) || !string.IsNullOrEmpty(ribbonTabURI))
            {
                _ribbonTab = new RibbonTab(ribbonTabID, ribbonTabURI, previousTabId);
            }
            else
            {
                _ribbonTab = null;
            }

            // An empty context menu is normalised to null, so consumers see null and never an
            // empty string.
            if (!string.IsNullOrEmpty(contextMenu))
            {
                _contextMenu = contextMenu;
            }
            else
            {
                _contextMenu = null;
            }

            // A TaskPaneTab needs a current id. A previous task pane id given without one is
            // dropped.
            if (!string.IsNullOrEmpty(TaskPaneTabId))
            {
                _taskPaneTab = new TaskPaneTab(PreviousTaskPaneTabId, TaskPaneTabId);
            }
            else
            {
                _taskPaneTab = null;
            }
        } 
        #endregion

        #region Properties
        /// <summary>
        /// User interface object that command were fired from
        /// </summary>
        public CommandContextUI CommandContextUI
        {
            get { return _commandContextUI; }
            set { _commandContextUI = value; }
        }

        /// <summary>
        /// RibbonTab element containing Ribbonu Tab information
        /// </summary>
        public RibbonTab RibbonTab
        {
            get { return _ribbonTab; }
            set { _ribbonTab = value; }
        }

        /// <summary>
        /// Name of the context menu if command is issued from a context menu
        /// </summary>
        public string ContextMenu
        {
            get { return _contextMenu; }
            set { _contextMenu = value; }
        }

        /// <summary>
        /// TaskPaneTab Refers to the current task pane
        /// </summary>
        public TaskPaneTab TaskPaneTab
        {
            get { return _taskPaneTab; }
            set { _taskPaneTab = value; }
        }

        #endregion

        #region Private Fields
        CommandContextUI _commandContextUI;
        RibbonTab _ribbonTab;
        TaskPaneTab _taskPaneTab;
        string _contextMenu; 
        #endregion

    }
}
