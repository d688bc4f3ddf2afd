/*
 * Writes the installation values into the registry first, then drives one UsageLog through a full
 * session: Start, one ribbon command event per argument, one menu Save event, a single environment
 * snapshot, then StartLogService, ShutDown and Dispose. Every UsageLog call shares the one
 * instance, and the log file path is printed only after that instance has been disposed.
 */
using System;
using System.Globalization;
using Elnerex.UsageLog.Client;
using Elnerex.UsageLog.Client.Environment;
using Elnerex.UsageLog.Common;
using Elnerex.UsageLog.Common.Utilities;
using Microsoft.Win32;

namespace UsageLogExample
{
    /// <summary>
    /// Does MindManager's part for the usage-log client: records what MindManager's installation
    /// leaves in the registry, then drives UsageLog as MindManager does from startup to exit.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The registry values are written before any UsageLog call, so each run begins with
            // them present.
            RecordInstallation();

            UsageLog log = new UsageLog();
            log.Start();
            foreach (string command in args)
            {
                // Each argument becomes one ribbon command event with the same topic, tabs, panes
                // and context menu; with no arguments none is logged and only the Save event
                // follows.
                log.LogCommandEvent(command, command + " command", "topic-1", "Central Topic", CommandContextUI.Ribbon,
                    "HomeTab", "http://www.elnerex.com/MindManager/Ribbon/2007/HomeTab", "InsertTab",
                    "MapIndexPane", "LibraryPane", "TopicContextMenu", false, "en");
            }
            // Save goes through the general LogEvent, with a CommandContext whose only non-null
            // part is the menu name "FileMenu".
            log.LogEvent(EventType.Command, new CommandInfo("Save", "Save map", null, "Map",
                new CommandContext(CommandContextUI.Menu, null, null, null, null, null, "FileMenu"), true, "en"));

            // The snapshot is filled field by field and logged once, after all the command events.
            EnvironmentInfo environment = new EnvironmentInfo();
            environment.MindManagerWindow = new WindowInfo(WindowState.Maximized);
            environment.WorkspaceManagerWindow = new WindowInfo(WindowState.Minimized);
            QatInfo qat = new QatInfo();
            qat.SetContents(new string[] { "Save", "Undo", "Redo" });
            environment.MindManagerQat = qat;
            environment.TaskPane = new TaskPaneInfo("MapIndexPane");
            AddInsInfo addIns = new AddInsInfo();
            addIns.SetAddIns(new string[] { "Elnerex.MmPlayerExport" });
            environment.AddInsInfo = addIns;
            environment.PurchasedState = new PurchasedStatusInfo(false);
            environment.AutomaticSignIn = new AutomaticSignInInfo(true);
            log.LogEnvironment(environment);

            log.StartLogService();
            // ShutDown comes before Dispose, and the path is read from SettingsManager rather than
            // from the disposed log.
            log.ShutDown();
            log.Dispose();
            Console.WriteLine(SettingsManager.GetSettings().GetLogFilePath());
        }

        /// <summary>
        /// Writes, where they are missing, the values MindManager's installer leaves: the version,
        /// the UI language, the installation time and folder, and the Run key Windows always has.
        /// </summary>
        private static void RecordInstallation()
        {
            // The three DWORD values together give version 9.1.442.
            RegistryUtils.InitializeHklmRegistryValue(Constants.MmSettingsKeyName, Constants.ProductVersionMajorValueName, 9, RegistryValueKind.DWord);
            RegistryUtils.InitializeHklmRegistryValue(Constants.MmSettingsKeyName, Constants.ProductVersionMinorValueName, 1, RegistryValueKind.DWord);
            RegistryUtils.InitializeHklmRegistryValue(Constants.MmSettingsKeyName, Constants.ProductVersionBuildValueName, 442, RegistryValueKind.DWord);
            RegistryUtils.InitializeHklmRegistryValue(Constants.MmSettingsKeyName, Constants.ResourceLanguageValueName, "en", RegistryValueKind.String);
            // The install time is three days before now, formatted with the invariant culture; the
            // single-letter fields print without leading zeros, so 14:05:09 becomes "14:5:9".
            RegistryUtils.InitializeHklmRegistryValue(Constants.MmInstallerKeyName, "InstallTime",
                DateTime.UtcNow.AddDays(-3).ToString("M-d-yyyy|H:m:s", CultureInfo.InvariantCulture), RegistryValueKind.String);
            // The installation folder recorded is this program's own base directory.
            RegistryUtils.InitializeHklmRegistryValue(Constants.MmInstallerKeyName, Constants.MMInstallationPath, AppDomain.CurrentDomain.BaseDirectory, RegistryValueKind.String);
            // CreateSubKey opens the key or creates it under HKCU, and Close releases the handle
            // at once because no value is written.
            Registry.CurrentUser.CreateSubKey(Constants.WinStartUpApplns).Close();
        }
    }
}
