/*
 * Registers a member-less COM class under its ProgId and Guid; ClassInterfaceType.None gives it no
 * automatic class interface.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// PanAndZoomInfo class
    /// </summary>
    [ProgId("Elnerex.Library.PanAndZoomInfo")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("61063716-C328-4FAE-A43E-68DA5551EDE7")]
    public class PanAndZoomInfo
    {
        public PanAndZoomInfo()
        {
        }
    }
}
