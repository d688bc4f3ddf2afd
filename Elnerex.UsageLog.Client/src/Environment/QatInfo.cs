/*
 * Stores a string array of contents in a COM-creatable object. EnvironmentInfo keeps two
 * instances, MindManagerQat and WorkspaceManagerQat, and COM callers reach it through IQatInfo.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// QatInfo class
    /// </summary>
    [Guid("B815DF48-B59D-4ba2-9DE2-5ECAC7754851")]
    [ProgId("Elnerex.Library.QatInfo")]
    [ClassInterface(ClassInterfaceType.None)]
    public class QatInfo : IQatInfo
    {
        private string[] _contents;

        public QatInfo()
            : this(null)
        {
        }

        private QatInfo(string[] contents)
        {
            _contents = contents;
        }

        /// <summary>
        /// SetContents and the Contents setter do the same thing: both store the caller's array
        /// reference without copying it.
        /// </summary>
        public void SetContents(string[] contents)
        {
            _contents = contents;
        }

        public string[] Contents
        {
            get { return _contents; }
            set { _contents = value; }
        }
    }
}
