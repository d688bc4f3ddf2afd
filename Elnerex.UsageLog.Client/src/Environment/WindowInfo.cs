/*
 * Keeps one WindowState value in a COM-creatable object. EnvironmentInfo holds two, for the
 * MindManager and workspace manager windows, and COM callers reach them through IWindowInfo.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// WindowInfo class
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("88CE9FA0-E106-4c67-8168-1463241A3DFA")]
    [ProgId("Elnerex.Library.WindowInfo")]
    public class WindowInfo : IWindowInfo
    {
        private WindowState _state;

        /// <summary>
        /// Defaults to WindowState.Normal until SetState or the State setter changes it.
        /// </summary>
        public WindowInfo()
            : this(WindowState.Normal)
        {
        }

        public WindowInfo(WindowState state)
        {
            _state = state;
        }

        public void SetState(WindowState state)
        {
            _state = state;
        }

        public WindowState State
        {
            get { return _state; }
            set { _state = value; }
        }
    }
}
