/*
 * Runs the usage log end to end against the real registry and a throwaway folder. The constructor
 * writes the settings and product values the log reads, each test drives Start, the Log calls,
 * ShutDown or Dispose, and Entries parses the resulting file back into LogEntry objects for the
 * asserts. The RegistrySnapshot field records the registry before the constructor changes it and
 * restores it afterwards, so tests may overwrite values freely. With the default buffer of 50,
 * entries reach disk only when the log is disposed; tests that lower the buffer size see writes as
 * they happen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Elnerex.UsageLog.Client;
using Elnerex.UsageLog.Client.Environment;
using Elnerex.UsageLog.Common;
using Microsoft.Win32;
using Xunit;

namespace Elnerex.Tests
{
    /// <summary>
    /// Drives UsageLog as MindManager does, with the log in a folder of its own, and reads the
    /// entries back from the log file.
    /// </summary>
    public class UsageLogTests : IDisposable
    {
        private const string Key = Constants.MmSettingsKeyName;
        /// <summary>
        /// Field initializers run before the constructor body, so the snapshot records the registry
        /// before any of the Set and Delete calls below, and its Dispose puts those earlier values
        /// back.
        /// </summary>
        private readonly RegistrySnapshot _registry = new RegistrySnapshot();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own GUID-named folder
        /// and never reads another test's log.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "usagelog-" + Guid.NewGuid());
        private readonly string _logFolder;
        private readonly UsageLog.Client.UsageLog _log;

        public UsageLogTests()
        {
            // The log is expected in this subfolder of the user data directory; the archiving test
            // fills it with old files before Start.
            _logFolder = Path.Combine(_folder, "DesignPartner");
            RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.LocalUserDataDirectoryValueName, _folder, RegistryValueKind.String);
            // 50 entries is more than any test here logs, so nothing is written until Dispose
            // unless a test lowers this value.
            RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.UsageLogBufferSizeValueName, 50, RegistryValueKind.DWord);
            RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, "ColorScheme", 3, RegistryValueKind.DWord);
            // Removing both limits leaves the log with its own defaults; only the archiving test
            // sets them.
            RegistrySnapshot.Delete(RegistrySnapshot.Hkcu, Key, Constants.UsageLogFileSizeLimitValueName, Constants.UsageLogFolderSizeLimitValueName);
            // These three values make up the version the environment entry reports: 9, 1 and 442
            // give "9.1.442".
            RegistrySnapshot.Set(RegistrySnapshot.Hklm, Key, Constants.ProductVersionMajorValueName, 9, RegistryValueKind.DWord);
            RegistrySnapshot.Set(RegistrySnapshot.Hklm, Key, Constants.ProductVersionMinorValueName, 1, RegistryValueKind.DWord);
            RegistrySnapshot.Set(RegistrySnapshot.Hklm, Key, Constants.ProductVersionBuildValueName, 442, RegistryValueKind.DWord);
            RegistrySnapshot.Set(RegistrySnapshot.Hklm, Key, Constants.ResourceLanguageValueName, "de", RegistryValueKind.String);
            // The startup test expects this string back as InstallationDate, with the first field
            // read as the month and the second as the day.
            RegistrySnapshot.Set(RegistrySnapshot.Hklm, Constants.MmInstallerKeyName, "InstallTime", "6-1-2026|8:30:0", RegistryValueKind.String);
            // With no installation path, StartLogService has nothing to launch until its own test
            // writes one.
            RegistrySnapshot.Delete(RegistrySnapshot.Hklm, Constants.MmInstallerKeyName, Constants.MMInstallationPath);
            // Built last, once the registry holds every test value.
            _log = new UsageLog.Client.UsageLog();
        }

        public void Dispose()
        {
            // The log is disposed first so its buffer is written into _folder while the registry
            // still points there; only then is the registry restored and the folder deleted with
            // everything written into it.
            _log.Dispose();
            _registry.Dispose();
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        /// <summary>
        /// The log is a series of top-level LogEntry elements with no enclosing root, which is why
        /// the reader uses ConformanceLevel.Fragment. Without a path it reads the file the current
        /// settings name, so call it only after the log has written; XmlReader.Create throws on a
        /// missing file.
        /// </summary>
        private static List<LogEntry> Entries(string path = null)
        {
            List<LogEntry> entries = new List<LogEntry>();
            XmlSerializer serializer = new XmlSerializer(typeof(LogEntry));
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            using (XmlReader reader = XmlReader.Create(path ?? SettingsManager.GetSettings().GetLogFilePath(), settings))
            {
                // MoveToContent skips whitespace between entries and returns Element while another
                // entry follows; Deserialize consumes that element, so the loop stops at end of
                // file.
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    entries.Add((LogEntry)serializer.Deserialize(reader));
                }
            }
            return entries;
        }

        private void LogCommand(string name)
        {
            // The name fills both of the first two arguments, and "fr" is passed as the command's
            // own language, unlike the startup entry, which takes "de" from the registry.
            _log.LogCommandEvent(name, name, "topic-1", "Central Topic", CommandContextUI.Ribbon, "HomeTab", "mm://ribbon/home", "InsertTab",
                "MapIndexPane", "LibraryPane", "TopicMenu", true, "fr");
        }

        [Fact]
        public void StartLogsTheStartupCommandAndTheEnvironment()
        {
            _log.Start();
            // Disposing flushes the buffered entries, so the file exists for Entries.
            _log.Dispose();

            List<LogEntry> entries = Entries();
            // Start on its own writes exactly two entries, the startup command and then the
            // environment; later tests index past them from 2.
            Assert.Equal(2, entries.Count);
            CommandInfo startup = entries[0].EntryInformation.CommandInformation;
            Assert.Equal(EventType.Command, entries[0].EntryInformation.EventType);
            Assert.Equal("Application Startup", startup.Name);
            Assert.Equal("de", startup.Language);
            Assert.Equal(CommandContextUI.Application, startup.CommandContext.CommandContextUI);

            EnvironmentInfo environment = entries[1].EntryInformation.EnvironmentInformation;
            Assert.Equal(EventType.Environment, entries[1].EntryInformation.EventType);
            Assert.Equal(System.Environment.OSVersion.VersionString, environment.OperatingSystem.Version);
            // Memory and disk are live figures, so only their ordering is checked.
            Assert.True(environment.PhysicalMemory.Total > environment.PhysicalMemory.Free && environment.PhysicalMemory.Free > 0);
            Assert.True(environment.HardDisk.Total > environment.HardDisk.Free && environment.HardDisk.Free > 0);
            Assert.NotEmpty(environment.Video.Displays);
            Assert.Equal("9.1.442", environment.MindManager.Version);
            Assert.Equal(new DateTime(2026, 6, 1, 8, 30, 0), environment.MindManager.InstallationDate);
            // The ColorScheme DWord of 3 written in the constructor is expected to map to Black.
            Assert.Equal(MmColorScheme.Black, environment.MindManager.ColorScheme);
            Assert.True(environment.MindManager.Trial.Expired);
        }

        [Fact]
        public void ACommandIsLoggedWithItsContext()
        {
            _log.Start();
            LogCommand("AddTopic");
            _log.Dispose();

            // Index 2 skips the startup and environment entries that Start writes.
            CommandInfo command = Entries()[2].EntryInformation.CommandInformation;
            Assert.Equal("AddTopic", command.Name);
            Assert.Equal("topic-1", command.SourceID);
            Assert.Equal("Central Topic", command.SourceName);
            Assert.Equal(CommandContextUI.Ribbon, command.CommandContext.CommandContextUI);
            Assert.Equal("HomeTab", command.CommandContext.RibbonTab.ID);
            Assert.Equal("mm://ribbon/home", command.CommandContext.RibbonTab.Uri);
            Assert.Equal("InsertTab", command.CommandContext.RibbonTab.PreviousId);
            Assert.Equal("MapIndexPane", command.CommandContext.TaskPaneTab.Id);
            Assert.Equal("LibraryPane", command.CommandContext.TaskPaneTab.PreviousId);
            Assert.Equal("TopicMenu", command.CommandContext.ContextMenu);
            Assert.True(command.KeyBoardUsed);
            Assert.Equal("fr", command.Language);
        }

        [Fact]
        public void EventsAreLoggedButGeneralOnesAreDropped()
        {
            // Logged before Start, so it must not appear in the file.
            LogCommand("BeforeStart");
            _log.Start();
            _log.LogEvent(EventType.General, new CommandInfo("Open", "General open", null, "Map", null, false, "en"));
            _log.LogEvent(EventType.Command, new CommandInfo("Save", "Save map", null, "Map", null, false, "en"));
            _log.Dispose();

            List<LogEntry> entries = Entries();
            // Expected: the startup command, the environment entry (null, as it has no
            // CommandInformation), then the Command event; the pre-Start command and the General
            // event are missing. Name holds the second CommandInfo argument, "Save map", not
            // "Save".
            Assert.Equal(new[] { "Application Startup", null, "Save map" },
                entries.ConvertAll(e => e.EntryInformation.CommandInformation == null ? null : e.EntryInformation.CommandInformation.Name));
        }

        [Fact]
        public void TheHostsEnvironmentIsLogged()
        {
            EnvironmentInfo environment = new EnvironmentInfo();
            // The host-side values are set through the IEnvironmentInfo view of the same object
            // that is then passed to LogEnvironment.
            IEnvironmentInfo host = environment;
            host.MindManagerWindow = new WindowInfo(WindowState.Maximized);
            host.WorkspaceManagerWindow = new WindowInfo(WindowState.Minimized);
            host.MindManagerQat = new QatInfo();
            host.MindManagerQat.SetContents(new[] { "Save", "Undo" });
            host.TaskPane = new TaskPaneInfo("MapIndexPane");
            host.AddInsInfo = new AddInsInfo();
            host.AddInsInfo.SetAddIns(new[] { "Elnerex.MmPlayerExport" });
            host.PurchasedState = new PurchasedStatusInfo(true);
            host.AutomaticSignIn = new AutomaticSignInInfo(true);
            _log.Start();
            _log.LogEnvironment(environment);
            _log.Dispose();

            // The LogEnvironment entry comes third and holds only what the host set;
            // OperatingSystem stays null, unlike in the environment entry Start gathers itself.
            EnvironmentInfo logged = Entries()[2].EntryInformation.EnvironmentInformation;
            Assert.Equal(WindowState.Maximized, logged.MindManagerWindow.State);
            Assert.Equal(WindowState.Minimized, logged.WorkspaceManagerWindow.State);
            Assert.Equal(new[] { "Save", "Undo" }, logged.MindManagerQat.Contents);
            Assert.Equal("MapIndexPane", logged.TaskPane.ActivePane);
            Assert.Equal(new[] { "Elnerex.MmPlayerExport" }, logged.AddInsInfo.AddIns);
            Assert.True(logged.PurchasedState.PurchasedStatus);
            Assert.True(logged.AutomaticSignIn.AutomaticSignIn);
            Assert.Null(logged.OperatingSystem);
        }

        [Fact]
        public void ShutDownIsLoggedAndDisposeWritesTheBuffer()
        {
            _log.Start();
            _log.ShutDown();
            // ShutDown only buffers its entry: three entries are far below the buffer size of 50.
            Assert.False(File.Exists(SettingsManager.GetSettings().GetLogFilePath()));
            _log.Dispose();

            List<LogEntry> entries = Entries();
            Assert.Equal(3, entries.Count);
            Assert.Equal("Application Shutdown", entries[2].EntryInformation.CommandInformation.Name);
        }

        [Fact]
        public void TheBufferIsWrittenWhenFull()
        {
            // Set after the log was built and without resetting SettingsManager; the test expects
            // Start to use the size of 3 all the same.
            RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.UsageLogBufferSizeValueName, 3, RegistryValueKind.DWord);
            _log.Start();
            // Start buffers two entries, one short of three.
            Assert.False(File.Exists(SettingsManager.GetSettings().GetLogFilePath()));
            LogCommand("Third");
            // The third entry fills the buffer, and all three are written while the log is still
            // open.
            Assert.Equal(3, Entries().Count);
        }

        [Fact]
        public void ALogPastItsSizeLimitIsArchivedAndTheOldestFilesGo()
        {
            // A buffer of one writes each entry as soon as it is logged, so every write can
            // trigger the size checks.
            RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.UsageLogBufferSizeValueName, 1, RegistryValueKind.DWord);
            RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.UsageLogFileSizeLimitValueName, 1500, RegistryValueKind.DWord);
            RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.UsageLogFolderSizeLimitValueName, 1, RegistryValueKind.DWord);
            Directory.CreateDirectory(_logFolder);
            // Two filler files of BytesPerMegabyte bytes each, created one and two days back, put
            // the folder over a folder limit of 1 before anything is logged.
            File.WriteAllBytes(Path.Combine(_logFolder, "oldest.txt"), new byte[Constants.BytesPerMegabyte]);
            File.WriteAllBytes(Path.Combine(_logFolder, "older.txt"), new byte[Constants.BytesPerMegabyte]);
            File.SetCreationTime(Path.Combine(_logFolder, "oldest.txt"), DateTime.Now.AddDays(-2));
            File.SetCreationTime(Path.Combine(_logFolder, "older.txt"), DateTime.Now.AddDays(-1));

            // The startup entry stays under the limit; the environment entry takes the file past it.
            _log.Start();
            string logFile = SettingsManager.GetSettings().GetLogFilePath();
            Assert.False(File.Exists(logFile));
            // Only the filler with the earliest creation time is expected to go; the newer one and
            // the archive stay.
            Assert.False(File.Exists(Path.Combine(_logFolder, "oldest.txt")));
            Assert.True(File.Exists(Path.Combine(_logFolder, "older.txt")));
            // The archive keeps the log's base name with an extra dot-separated part before .txt,
            // and holds both entries from Start.
            string[] archives = Directory.GetFiles(_logFolder, Path.GetFileNameWithoutExtension(logFile) + ".*.txt");
            Assert.Single(archives);
            Assert.Equal(2, Entries(archives[0]).Count);

            // After archiving, the next entry starts a new file at the original path that holds
            // only that entry.
            LogCommand("AddTopic");
            Assert.Single(Entries(logFile));
        }

        [Fact]
        public void AColorSchemeThatCantBeReadIsLoggedAsUnknown()
        {
            // A string where a DWord is expected makes the scheme unreadable, and the environment
            // entry reports Unknown instead of failing.
            RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, "ColorScheme", "Blue", RegistryValueKind.String);
            _log.Start();
            _log.Dispose();
            Assert.Equal(MmColorScheme.Unknown, Entries()[1].EntryInformation.EnvironmentInformation.MindManager.ColorScheme);
        }

        [Fact]
        public void StartLogServiceStartsTheUploaderAndRegistersIt()
        {
            // The uploader is expected in the installation folder, which this test later points at
            // its own output directory.
            string uploader = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constants.LogSenderApplnName);
            RegistrySnapshot.Delete(RegistrySnapshot.Hkcu, Constants.WinStartUpApplns, Constants.LogSenderApplnName);
            // Without an installation folder there is nothing to start.
            _log.StartLogService();
            Assert.Null(RegistrySnapshot.Get(RegistrySnapshot.Hkcu, Constants.WinStartUpApplns, Constants.LogSenderApplnName));

            RegistrySnapshot.Set(RegistrySnapshot.Hklm, Constants.MmInstallerKeyName, Constants.MMInstallationPath, AppDomain.CurrentDomain.BaseDirectory, RegistryValueKind.String);
            // The installation path is read through the settings, so the cached SettingsManager is
            // dropped for StartLogService to see the new value.
            RegistrySnapshot.ResetSettingsManager();
            _log.StartLogService();

            Assert.Equal(uploader, RegistrySnapshot.Get(RegistrySnapshot.Hkcu, Constants.WinStartUpApplns, Constants.LogSenderApplnName));
            // Besides checking that the uploader runs, this kills it so it does not outlive the
            // test.
            Assert.True(KillProcessRunning(Constants.LogSenderApplnName));
        }

        /// <summary>
        /// Mono names a started managed program mono-sgen, so it is found by its command line.
        /// </summary>
        private static bool KillProcessRunning(string program)
        {
            bool found = false;
            // Numeric subdirectories of /proc are process IDs; each whose cmdline file contains
            // the program name is killed, and the result is true if at least one matched.
            foreach (string process in Directory.GetDirectories("/proc"))
            {
                int id;
                try
                {
                    if (int.TryParse(Path.GetFileName(process), out id) && File.ReadAllText(Path.Combine(process, "cmdline")).Contains(program))
                    {
                        Process.GetProcessById(id).Kill();
                        found = true;
                    }
                }
                catch (Exception)
                {
                    // The process ended while it was looked at.
                }
            }
            return found;
        }
    }
}
