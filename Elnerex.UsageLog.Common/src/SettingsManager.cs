/*
 * Resolves the usage-log settings from the registry: user GUID, log folder and file names, buffer
 * and size limits, server address, upload timing, failure count and opt-in flags. Missing or zero
 * values are filled in from Constants. A single lazily created instance caches most values after
 * the first successful read, so later registry edits to those values are not seen. The upload
 * interval, failure count and opt-in flags are re-read on every call. The log file name comes from
 * the user GUID and the folder from a stored data directory or the default, which is why
 * GetLogFilePath chains GetLogFolderPath and GetLogFilename.
 */
using System;
using System.IO;
using System.Management;
using System.Windows.Forms;
using Elnerex.UsageLog.Common.Utilities;
using Microsoft.Win32;

namespace Elnerex.UsageLog.Common
{
    public sealed class SettingsManager
    {
        #region Constants

        private const string		LogFileExtension = "txt";
        /// <summary>
        /// Gives 17 digits, from year down to milliseconds, so archive names sort in time order.
        /// </summary>
        private const string		TimestampFormat = "yyyyMMddHHmmssfff";
        /// <summary>
        /// Produces base name, timestamp and extension, joined by dots.
        /// </summary>
        private const string		ArchiveNameFormat = "{0}.{1}.{2}";

        #endregion

        #region Fields

        /// <summary>
        /// Created on the first GetSettings call and kept for the rest of the process.
        /// </summary>
        static SettingsManager		_instance;
        /// <summary>
        /// In each of these fields, Guid.Empty, zero, null or MinValue means "not loaded yet", so a
        /// real value equal to that marker is re-read on every call.
        /// </summary>
        Guid						_userGuid;
        int							_logBufferSize;
        int                         _logFolderSizeLimit;
        long						_logFileSizeLimit;
        String                      _logFilename;
        String                      _logFolderPath;
        String                      _installationPath;
        Uri							_serverUri;               
        DateTime					_lastUploadTimestamp;
        long						_uploadInterval;

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so the only instance is the one handed out by GetSettings.
        /// </summary>
        private SettingsManager()
        { }

        #endregion

        #region Methods

        public static SettingsManager GetSettings()
        {
            if (_instance == null)
            {
                _instance = new SettingsManager();
            }
            return _instance;
        }

        public string GetLogFileExtension()
        {
            return LogFileExtension;
        }

        public string GetLogFolderPath()
		{
			if (string.IsNullOrEmpty(_logFolderPath))
			{              
                // If the stored value is not a string, this cast throws InvalidCastException.
                string folder = (string)RegistryUtils.ReadHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.LocalUserDataDirectoryValueName);
                if (string.IsNullOrEmpty(folder))
                {
                    _logFolderPath = Path.Combine(Constants.DefaultLocalUserDataDirectory, Constants.DesignPartnerFolderName);
                }
                else
                {
                    _logFolderPath = Path.Combine(folder, Constants.DesignPartnerFolderName);                    
                }
			}
			return _logFolderPath;
		}

        public string GetLogFilename()
		{
            if (string.IsNullOrEmpty(_logFilename))
			{               
                // For example, a user GUID g gives the name "g.txt".
                _logFilename = string.Format("{0}.{1}", GetUserGuid().ToString(), LogFileExtension);
			}
			return _logFilename;
		}

        public string GetLogFilePath()
        {
           return Path.Combine(GetLogFolderPath(), GetLogFilename());
        }

        public string GetLogArchiveFilename()
        {
            // With log file "g.txt", this returns "g.<17-digit UTC stamp>.txt". Two calls within
            // the same millisecond return the same name.
            return string.Format(ArchiveNameFormat, Path.GetFileNameWithoutExtension(GetLogFilename()), DateTime.UtcNow.ToString(TimestampFormat), LogFileExtension);
        }

        public Guid GetUserGuid()
		{
            // new Guid(id) below throws FormatException when the stored string is not a GUID.
            if (_userGuid == Guid.Empty)
            {
                String id = (String)RegistryUtils.ReadHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UserGuidValueName);
                if (string.IsNullOrEmpty(id))
                {
                    // A GUID is created and saved on first use so later sessions, and the log file
                    // name, stay the same.
                    _userGuid = Guid.NewGuid();
                    RegistryUtils.WriteHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UserGuidValueName, _userGuid.ToString(), RegistryValueKind.String);
                }
                else
                {
				    _userGuid = new Guid(id);
                } 
			}
			return _userGuid;
		}

        public int GetLogBufferSize()
		{
			if (_logBufferSize == 0)
			{
			    // Returns the default, writing it, when the value is absent. A stored DWord comes
			    // back as int, which suits this cast.
			    _logBufferSize = (int)RegistryUtils.InitializeHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogBufferSizeValueName, Constants.DefaultLogBufferSize, RegistryValueKind.DWord);
	            // A stored 0 is replaced: the result becomes 50 records and 50 is written back.
	            if (_logBufferSize == 0)
				{
                    _logBufferSize = Constants.DefaultLogBufferSize;
                    RegistryUtils.WriteHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogBufferSizeValueName, Constants.DefaultLogBufferSize, RegistryValueKind.DWord);
				}
            }
			return _logBufferSize;
		}

        public int GetLogFolderSizeLimit()
        {
            if (_logFolderSizeLimit == 0)
            {
                // Same pattern as the buffer size, in megabytes: an absent or zero value becomes
                // 50.
                _logFolderSizeLimit = (int)RegistryUtils.InitializeHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogFolderSizeLimitValueName, Constants.DefaultLogFolderSizeLimit, RegistryValueKind.DWord);
                if (_logFolderSizeLimit == 0)
                {
                    _logFolderSizeLimit = Constants.DefaultLogFolderSizeLimit;
                    RegistryUtils.WriteHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogFolderSizeLimitValueName, Constants.DefaultLogFolderSizeLimit, RegistryValueKind.DWord);
                }
            }
            return _logFolderSizeLimit;
        }

		public long GetLogFileSizeLimit()
		{
			if (_logFileSizeLimit == 0)
			{
                object sizeLimitValue = RegistryUtils.InitializeHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogFileSizeLimitValueName, Constants.DefaultLogFileSizeLimit, RegistryValueKind.QWord);                
				// Both int and long are accepted because the first initialization writes a QWord
				// (read as long), while the zero replacement below writes a DWord (read as int).
				// Any other type falls back to the default without being rewritten.
				if(sizeLimitValue != null && sizeLimitValue is int)
                {
					_logFileSizeLimit = (int)sizeLimitValue;
                }
                else if(sizeLimitValue != null && sizeLimitValue is long)
                {
                    _logFileSizeLimit = (long)sizeLimitValue;
                }
                else
                {
                    _logFileSizeLimit = Constants.DefaultLogFileSizeLimit;	
                }
				if (_logFileSizeLimit == 0)
				{
                    _logFileSizeLimit = Constants.DefaultLogFileSizeLimit;
                    RegistryUtils.WriteHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogFileSizeLimitValueName, Constants.DefaultLogFileSizeLimit, RegistryValueKind.DWord);
				}
			}
			return _logFileSizeLimit;
		}

		public Uri GetServerUri()
		{
			if (_serverUri == null)
			{
                // Read from, and defaulted into, the local-machine hive. If that write fails, the
                // default is still cached and returned.
                String serverUri = (string)RegistryUtils.ReadHklmRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogServerUriValueName);
				if (string.IsNullOrEmpty(serverUri))
				{
                    _serverUri = new Uri(Constants.DefaultServerUri);
                    RegistryUtils.WriteHklmRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogServerUriValueName, Constants.DefaultServerUri, RegistryValueKind.String);
				}
				else
				{
					// Throws UriFormatException when the stored string is not an absolute URI.
					_serverUri = new Uri(serverUri);
				}
			}
			return _serverUri;
		}

		public DateTime GetLastUploadTimestamp()
		{
			// When nothing is stored, MinValue is returned without being cached, so the next call
			// reads the registry again.
			if (_lastUploadTimestamp == DateTime.MinValue)
			{
                object timestampObj = RegistryUtils.ReadHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogLastUploadTimestampValueName);
                if (timestampObj == null)
				{
					return DateTime.MinValue;
				}
				
                // The stored value is a tick count and must come back as a long (a QWord); other
                // kinds make the cast throw.
                _lastUploadTimestamp = new DateTime((long)timestampObj);
			}
			return _lastUploadTimestamp;
		}

        public long GetUploadInterval()
		{
            // Not cached, so a value written by SetUploadInterval takes effect on the next call.
            // The unit is milliseconds.
            _uploadInterval = (long)RegistryUtils.InitializeHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogUploadIntervalValueName, Constants.DefaultUploadInterval, RegistryValueKind.QWord);
			if (_uploadInterval == 0)
			{
                _uploadInterval = Constants.DefaultUploadInterval;
                RegistryUtils.WriteHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogUploadIntervalValueName, Constants.DefaultUploadInterval, RegistryValueKind.QWord);
			}
			return _uploadInterval;
		}

        public void SetUploadInterval(long uploadInterval)
        {
            // Zero and negative intervals are ignored, leaving the stored value unchanged.
            if (uploadInterval > 0)
            {
                RegistryUtils.WriteHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogUploadIntervalValueName, uploadInterval, RegistryValueKind.QWord);
            }
        }

        public int GetFailedAttempts()
        {
            object failedAttemptsValue = RegistryUtils.ReadHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogFailedAttmeptsValueName);
            if (failedAttemptsValue != null)
            {
                // Parsing the ToString form accepts either a DWord or a QWord stored value.
                return int.Parse(failedAttemptsValue.ToString());
            }
            else
            {
                return 0;
            }
        }

        public void SetFailedAttempts(int failedAttempts)
        {
            // Stored as a QWord even though the count is an int.
            RegistryUtils.WriteHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogFailedAttmeptsValueName, failedAttempts, RegistryValueKind.QWord);
        }

        public Boolean GetAllowLogging()
        {
            Boolean sendLogging = false;
            object allowLoggingValue = RegistryUtils.ReadHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.AllowLoggingValueName);
            object betaLoggingValue = RegistryUtils.ReadHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.BetaLoggingValueName);
            if (allowLoggingValue != null)
            {
                // BetaLogging counts only when an AllowLogging value exists. AllowLogging=0 with
                // BetaLogging=1 gives true, but with no AllowLogging value the result is false
                // whatever BetaLogging holds.
                if ((int.Parse(allowLoggingValue.ToString()) == 1) || (betaLoggingValue != null && int.Parse(betaLoggingValue.ToString()) == 1))
                {
                    sendLogging = true;
                }
            }
            return sendLogging;
        }

        public String GetInstallationPath()
        {
            if (String.IsNullOrEmpty(_installationPath))
            {
                // The "as" cast yields null for a non-string value. A null result is not cached,
                // so the next call reads again.
                _installationPath = RegistryUtils.ReadHklmRegistryValue(Constants.MmInstallerKeyName, Constants.MMInstallationPath) as string;
                return _installationPath;
            }
            return _installationPath;
        }

        private String GetCurrentUsername()
        {
            String username = null;
            // Takes the first non-empty Username from the WMI Win32_ComputerSystem instances.
            ManagementClass cs = new ManagementClass("Win32_ComputerSystem");
            ManagementObjectCollection moc = cs.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                String tempUsername = (String)mo["Username"];
                if (!(String.IsNullOrEmpty(tempUsername)))
                {
                    username = tempUsername;
                    break;
                }
            }

            int domainSeparatorIndex = username.LastIndexOf(@"\");
            if (domainSeparatorIndex != -1)
            {
                username = username.Substring(domainSeparatorIndex + 1);
            }

            return username;
        }
        #endregion
    }
}
