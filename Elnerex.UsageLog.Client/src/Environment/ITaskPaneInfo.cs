/*
 * Declares the COM interface that records the active pane's name, through SetActivePane or
 * ActivePane.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// COM interface of TaskPaneInfo
    /// </summary>
    [Guid("F0C76B7D-650E-4F34-B604-0682416B9D34")]
    public interface ITaskPaneInfo
    {
        void SetActivePane(string activePane);

        string ActivePane { get; set; }
    }
}
