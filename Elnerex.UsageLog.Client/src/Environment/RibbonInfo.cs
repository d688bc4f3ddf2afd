/*
 * Registers a member-less COM class under its ProgId and Guid; ClassInterfaceType.None keeps COM
 * from generating a class interface.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// RibbonInfo class
    /// </summary>
    [ProgId("Elnerex.Library.RibbonInfo")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("6A1289D8-9908-4E2A-9DFA-2007196D8961")]
    public class RibbonInfo
    {
        public RibbonInfo()
        {
        }
    }
}
