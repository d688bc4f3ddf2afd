/*
 * Declares the COM interface that records a window's Normal, Minimized or Maximized state, through
 * SetState or State.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// COM interface of WindowInfo
    /// </summary>
    [Guid("6B8A6A1B-D7C2-4F1D-A74D-1A8D4B40536F")]
    public interface IWindowInfo
    {
        void SetState(WindowState state);

        WindowState State { get; set; }
    }
}
