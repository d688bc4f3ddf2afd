/*
 * Holds the registry key paths, registry value names and default settings shared by the usage-log
 * settings, registry and process helpers. Most product values are read from the current-user hive;
 * the server address and install folder are read from the local-machine hive.
 */
using System;
using System.IO;

namespace Elnerex.UsageLog.Common
{
	public static class Constants
	{      
		#region Constants		

		// Registry key names
		public const string MmKeyName = @"Software\Elnerex\MindManager\9\";
		/// <summary>
		/// Parent key of nearly every usage-log value that SettingsManager reads and writes.
		/// </summary>
		public const string MmSettingsKeyName = @"Software\Elnerex\MindManager\9\Settings\";	
		public const string MmInstallerKeyName = @"Software\Elnerex\MindManager\9\Installer\";
		/// <summary>
		/// The current user's Run key; an entry here starts the log sender at logon.
		/// </summary>
		public const string WinStartUpApplns = @"Software\Microsoft\Windows\CurrentVersion\Run";

		// Registry values
		public const string UserGuidValueName = "UserGuid";
		public const string UsageLogBufferSizeValueName = "UsageLogBufferSize";
		public const string UsageLogFileSizeLimitValueName = "UsageLogFileSizeLimit";
		public const string UsageLogServerUriValueName = "UsageLogServerUri";
		public const string UsageLogLastUploadTimestampValueName = "UsageLogLastUploadTimestamp";
		public const string UsageLogUploadIntervalValueName = "UsageLogUploadInterval";
		public const string AllowLoggingValueName = "AllowLogging";
		public const string BetaLoggingValueName = "BetaLogging";
		public const string UsageLogFolderSizeLimitValueName = "UsageLogFolderSizeLimit";
		public const string UsageLogFailedAttmeptsValueName = "UsageLogFailedAttmepts";
		public const string ProductVersionMajorValueName = "ProductVersionMajor";
		public const string ProductVersionMinorValueName = "ProductVersionMinor";
		public const string ProductVersionBuildValueName = "ProductVersionBuild";		
		public const string ResourceLanguageValueName = "ResourceLanguage";
		public const string MMInstallationPath = "MainDir";	   
		public const string LocalUserDataDirectoryValueName = "LocalUserDataDirectory";

		// Constants
		public const int DefaultLogBufferSize						= 50;          // records
		public const int DefaultLogFolderSizeLimit					= 50;          // MB
		/// <summary>
		/// 524288 bytes is 512 × 1024, i.e. 512 KB per log file.
		/// </summary>
		public const long DefaultLogFileSizeLimit					= 524288;      // bytes
        public static string DefaultLocalUserDataDirectory
        {
            // Recomputed on each get. It falls under the user's local application data folder and
            // is used when no LocalUserDataDirectory value is stored.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Elnerex\MindManager\9"); }
        }

		public static string DesignPartnerFolderName
		{
			get { return "DesignPartner"; }
		}
		/// <summary>
		/// GetAllowLogging likewise returns false when no AllowLogging value is stored.
		/// </summary>
		public const bool DefaultUsageLogEnabled					= false; // default value for opt-in/out
		/// <summary>
		/// GetServerUri writes this to the local-machine hive when no server address is stored.
		/// </summary>
		public const string DefaultServerUri						= "http://usagelog.example/UsageLogServer/UsageLogServer.srf";
		public const int MaxFailedAttempts							= 10; 
		/// <summary>
		/// 4 × 3600 s × 1000 ms = 14,400,000 ms.
		/// </summary>
		public const long DefaultUploadInterval						= 14400000;    // 4 Hrs (This constant is set in mSec)		
		/// <summary>
		/// Also in milliseconds: 4 × 24 × 3,600,000 = 345,600,000.
		/// </summary>
		public const long MaxUploadInterval							= 345600000;   // 4 days
		public const int BytesPerKilobyte							= 1024;
		/// <summary>
		/// 1024 × 1024 = 1,048,576, evaluated at compile time; PathUtils divides folder byte totals
		/// by it.
		/// </summary>
		public const int BytesPerMegabyte							= (BytesPerKilobyte * BytesPerKilobyte);
		public const int MillisecondsPerSecond						= 1000;
		/// <summary>
		/// Used as the value name under the Run key, not as a path.
		/// </summary>
		public const string LogSenderApplnName                      = "MmDesignPartner.exe";
		/// <summary>
		/// Has no extension because Process.GetProcessesByName matches names without ".exe".
		/// </summary>
		public const string LogSenderProcessName                    = "MmDesignPartner";
		/// <summary>
		/// Must match the sender's window title exactly, since StopLogSenderService finds the
		/// window by title alone.
		/// </summary>
		public const string LogSenderWindowTitle                    = "MindManager DesignPartner Application";
		public const string TestLogFileName                         = "TestData.xml";
		public const string TestOutputLogFileName                   = "TestData-0000-0000-0000-000000000000";
		#endregion

	}

}
