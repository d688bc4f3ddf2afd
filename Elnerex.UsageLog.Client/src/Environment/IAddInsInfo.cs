/*
 * Declares the COM interface that records the add-in names, through SetAddIns or the AddIns
 * property.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// COM interface of AddInsInfo
    /// </summary>
    [Guid("49278CCE-794A-498C-9A27-26FD7A4849D8")]
    public interface IAddInsInfo
    {
        void SetAddIns(string[] addIns);

        string[] AddIns { get; set; }
    }
}
