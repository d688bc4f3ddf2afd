/*
 * Records the name of the active pane in a COM-creatable object held by EnvironmentInfo's TaskPane
 * property. COM callers use ITaskPaneInfo.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// TaskPaneInfo class
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Elnerex.Library.TaskPaneInfo")]
    [Guid("414B5A53-054E-4801-B20F-E9A55986C724")]
    public class TaskPaneInfo : ITaskPaneInfo
    {
        private string _activePane;

        /// <summary>
        /// Starts with a null active pane until SetActivePane or the ActivePane setter assigns one.
        /// </summary>
        public TaskPaneInfo()
            : this(null)
        {
        }

        public TaskPaneInfo(string activePane)
        {
            _activePane = activePane;
        }

        public void SetActivePane(string activePane)
        {
            _activePane = activePane;
        }

        public string ActivePane
        {
            get { return _activePane; }
            set { _activePane = value; }
        }
    }
}
