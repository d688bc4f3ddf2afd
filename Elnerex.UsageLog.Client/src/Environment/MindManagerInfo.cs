using System;
using Elnerex.UsageLog.Common.Utilities;

namespace Elnerex.UsageLog.Client.Environment
{   
    /// <summary>
    /// Provides access to an EnvironmentInfo MindManagerInfo instance
    /// </summary>
    public class MindManagerInfo
    {
        #region Constructors
        /// <summary>
        /// Base constructor
        /// </summary>
        public MindManagerInfo() : this(null, DateTime.MinValue, MmColorScheme.Unknown, null)
        {
        }

        /// <summary>
        /// Constructor with parameter initialization
        /// </summary>
        /// <param name="version">The version of MindManager</param>
        /// <param name="installationDate">Date when MindManager was installed</param>
        /// <param name="colorScheme">The MindManager color scheme</param>
        /// <param name="trialInfo">TrialInfo instance</param>
        public MindManagerInfo(string version, DateTime installationDate, 
                               MmColorScheme colorScheme, TrialInfo trialInfo)
        {
            // The defaults mean "unknown": null version, DateTime.MinValue date, Unknown scheme
            // and null trial.
            _version = version;
            _installationDate = installationDate;
            _colorScheme = colorScheme;
            _trialInfo = trialInfo;
        } 
        #endregion
 
        #region Public Methods
        /// <summary>
        /// Call to initialize all MindManagerInfo properties at once
        /// </summary>
        public void Initialize()
        {
            // Each registry read has its own try, so one missing value does not lose the others. A
            // failure keeps the prior value.
            try
            {
                //get all version pieces and create a version string
                string major = Convert.ToString(
                    RegistryUtils.ReadHklmRegistryValue(
                        @"Software\Elnerex\MindManager\9\Settings\", "ProductVersionMajor"));
                string minor = Convert.ToString(RegistryUtils.ReadHklmRegistryValue(
                    @"Software\Elnerex\MindManager\9\Settings\", "ProductVersionMinor"));
                string build = Convert.ToString(RegistryUtils.ReadHklmRegistryValue(
                    @"Software\Elnerex\MindManager\9\Settings\", "ProductVersionBuild"));
                // Convert.ToString gives an empty string for a missing part. For example, major 9,
                // minor 1 and no build gives "9.1.".
                _version = string.Format("{0}.{1}.{2}", major, minor, build);
            }
            catch
            {
                //do nothing, no logging information is available.
            }

            try
            {
                // This is the same InstallTime value TrialInfo uses to compute the trial days.
                string installTime = (string)RegistryUtils.ReadHklmRegistryValue( 
                    @"Software\Elnerex\MindManager\9\Installer\", "InstallTime");
                this._installationDate = Utils.ParseMmRegistryDateTime(installTime);
            }
            catch
            {
                //do nothing, no logging information is available.
            }

            // Read from HKCU, unlike the other values. Unboxing to the enum needs a boxed int, so
            // null or another type throws and Unknown is kept.
            try
            {
                //read color scheme
                this._colorScheme = (MmColorScheme)RegistryUtils.ReadHkcuRegistryValue(
                    @"Software\Elnerex\MindManager\9\Settings\",
                    "ColorScheme");
            }
            catch
            {
                //do nothing, no logging information is available.
            }

            try
            {
                // TrialInfo catches its own registry and parse failures. If construction fails,
                // the previous _trialInfo is kept.
                _trialInfo = new TrialInfo();
                _trialInfo.Initialize();
            }
            catch
            {
                //do nothing, no logging information is available.
            }
        } 
        #endregion

        #region Properties
        /// <summary>
        /// The version of MindManager
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Date when MindManager was installed
        /// </summary>
        public DateTime InstallationDate
        {
            get { return _installationDate; }
            set { _installationDate = value; }
        }

        /// <summary>
        /// The MindManager color scheme
        /// </summary>
        public MmColorScheme ColorScheme
        {
            get { return _colorScheme; }
            set { _colorScheme = value; }
        }

        /// <summary>
        /// TrialInfo instance
        /// </summary>
        public TrialInfo Trial
        {
            get { return _trialInfo; }
            set { _trialInfo = value; }
        }

        #endregion

        #region Private Fields
        TrialInfo _trialInfo;
        string _version;
        DateTime _installationDate;
        MmColorScheme _colorScheme;
        #endregion
    }
}
