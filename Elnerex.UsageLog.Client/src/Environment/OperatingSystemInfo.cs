using System;

namespace Elnerex.UsageLog.Client.Environment
{   
    /// <summary>
    /// Provides access to an EnvironmentInfo OperatingSystemInfo instance
    /// </summary>
    public class OperatingSystemInfo
    {
        #region Constructors
        /// <summary>
        /// Base constructor
        /// </summary>
        public OperatingSystemInfo() : this(null)
        {
        }

        /// <summary>
        /// Constructor with parameter initialization
        /// </summary>
        /// <param name="version">OS version</param>
        public OperatingSystemInfo(string version)
        {
            _version = version;
        } 
        #endregion

        #region Public Methods
        /// <summary>
        /// Call to initialize all OperatingSystemInfo properties at once.
        /// </summary>
        public void Initialize()
        {
            // Whatever the runtime reports for this process, as a string like "Microsoft Windows
            // NT 6.1.7601 Service Pack 1".
            _version = System.Environment.OSVersion.VersionString;
        } 
        #endregion

        #region Properties
        /// <summary>
        /// Operating system version
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        #endregion

        #region Private Fields
        string _version; 
        #endregion
    }
}
