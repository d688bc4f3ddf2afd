/*
 * Declares the COM interface that records a string array of contents, through SetContents or
 * Contents.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// COM interface of QatInfo
    /// </summary>
    [Guid("EF004328-065D-4817-A843-FE2BDAB70ED9")]
    public interface IQatInfo
    {
        void SetContents(string[] contents);

        string[] Contents { get; set; }
    }
}
