/*
 * Tests for the usage-log common library: SettingsManager reading, defaulting and writing back
 * registry values, plus the compression, folder, date, dialog and power helpers. Each
 * SettingsManager test works inside the using block of a RegistrySnapshot and sets or deletes the
 * values it depends on before calling SettingsManager.GetSettings, so the manager sees exactly
 * that state. UtilitiesTests makes a fresh temporary folder in its constructor and deletes it with
 * its contents in Dispose; xUnit builds one instance per test, so no test sees another's files.
 */
using System;
using System.IO;
using Elnerex.UsageLog.Common;
using Elnerex.UsageLog.Common.Utilities;
using Microsoft.Win32;
using Xunit;

namespace Elnerex.Tests
{
    /// <summary>
    /// Checks how SettingsManager fills in, replaces and reads values below Key in both
    /// RegistrySnapshot.Hkcu and RegistrySnapshot.Hklm.
    /// </summary>
    public class SettingsManagerTests
    {
        private const string Key = Constants.MmSettingsKeyName;

        [Fact]
        public void MissingSettingsGetTheirDefaultsWrittenBack()
        {
            using (new RegistrySnapshot())
            {
                // Every per-user value and the machine-wide server address are removed, so each
                // getter below has to take its default.
                RegistrySnapshot.Delete(RegistrySnapshot.Hkcu, Key, Constants.UsageLogBufferSizeValueName, Constants.UsageLogFileSizeLimitValueName,
                    Constants.UsageLogFolderSizeLimitValueName, Constants.UsageLogUploadIntervalValueName, Constants.UsageLogLastUploadTimestampValueName,
                    Constants.UsageLogFailedAttmeptsValueName, Constants.AllowLoggingValueName, Constants.BetaLoggingValueName, Constants.UserGuidValueName);
                RegistrySnapshot.Delete(RegistrySnapshot.Hklm, Key, Constants.UsageLogServerUriValueName);
                // The data folder and installation path are pinned so that the path assertions
                // have fixed expected values.
                RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.LocalUserDataDirectoryValueName, "/tmp/usagelog", RegistryValueKind.String);
                RegistrySnapshot.Set(RegistrySnapshot.Hklm, Constants.MmInstallerKeyName, Constants.MMInstallationPath, "/opt/mindmanager", RegistryValueKind.String);
                SettingsManager settings = SettingsManager.GetSettings();

                // These are the defaults for missing values; logging is off, and an upload time
                // that was never set reads as DateTime.MinValue.
                Assert.Equal(50, settings.GetLogBufferSize());
                Assert.Equal(524288L, settings.GetLogFileSizeLimit());
                Assert.Equal(50, settings.GetLogFolderSizeLimit());
                Assert.Equal(14400000L, settings.GetUploadInterval());
                Assert.Equal(0, settings.GetFailedAttempts());
                Assert.False(settings.GetAllowLogging());
                Assert.Equal(new Uri(Constants.DefaultServerUri), settings.GetServerUri());
                Assert.Equal("/opt/mindmanager", settings.GetInstallationPath());
                Assert.Equal(DateTime.MinValue, settings.GetLastUploadTimestamp());
                // With no stored GUID one is made; it must not be Guid.Empty, and it names both
                // the log file and the archive.
                Guid user = settings.GetUserGuid();
                Assert.NotEqual(Guid.Empty, user);
                Assert.Equal(Path.Combine("/tmp/usagelog", "DesignPartner"), settings.GetLogFolderPath());
                Assert.Equal(user + ".txt", settings.GetLogFilename());
                Assert.Equal(Path.Combine("/tmp/usagelog", "DesignPartner", user + ".txt"), settings.GetLogFilePath());
                // The archive name must have exactly 17 digits between the GUID and .txt.
                Assert.Matches("^" + user + @"\.\d{17}\.txt$", settings.GetLogArchiveFilename());

                // Each default taken is also expected in the registry, and the value's type
                // matters because Assert.Equal compares boxed objects: the file limit and interval
                // must be long and the sizes int, and the server address goes to Hklm, not Hkcu.
                Assert.Equal(50, RegistrySnapshot.Get(RegistrySnapshot.Hkcu, Key, Constants.UsageLogBufferSizeValueName));
                Assert.Equal(524288L, RegistrySnapshot.Get(RegistrySnapshot.Hkcu, Key, Constants.UsageLogFileSizeLimitValueName));
                Assert.Equal(50, RegistrySnapshot.Get(RegistrySnapshot.Hkcu, Key, Constants.UsageLogFolderSizeLimitValueName));
                Assert.Equal(14400000L, RegistrySnapshot.Get(RegistrySnapshot.Hkcu, Key, Constants.UsageLogUploadIntervalValueName));
                Assert.Equal(user.ToString(), RegistrySnapshot.Get(RegistrySnapshot.Hkcu, Key, Constants.UserGuidValueName));
                Assert.Equal(Constants.DefaultServerUri, RegistrySnapshot.Get(RegistrySnapshot.Hklm, Key, Constants.UsageLogServerUriValueName));

                // The GUID is made once: a new process reads the stored one.
                RegistrySnapshot.ResetSettingsManager();
                Assert.Equal(user, SettingsManager.GetSettings().GetUserGuid());
            }
        }

        [Fact]
        public void ZeroSettingsAreReplacedByTheirDefaults()
        {
            using (new RegistrySnapshot())
            {
                // Zero in any of these four values counts as unset; the file limit and interval
                // are stored as QWord here.
                RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.UsageLogBufferSizeValueName, 0, RegistryValueKind.DWord);
                RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.UsageLogFolderSizeLimitValueName, 0, RegistryValueKind.DWord);
                RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.UsageLogFileSizeLimitValueName, 0L, RegistryValueKind.QWord);
                RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.UsageLogUploadIntervalValueName, 0L, RegistryValueKind.QWord);
                SettingsManager settings = SettingsManager.GetSettings();

                // Each zero is replaced by the same default that a missing value gets, and that
                // default is written back.
                Assert.Equal(50, settings.GetLogBufferSize());
                Assert.Equal(50, settings.GetLogFolderSizeLimit());
                Assert.Equal(524288L, settings.GetLogFileSizeLimit());
                Assert.Equal(14400000L, settings.GetUploadInterval());
                Assert.Equal(50, RegistrySnapshot.Get(RegistrySnapshot.Hkcu, Key, Constants.UsageLogBufferSizeValueName));
                Assert.Equal(50, RegistrySnapshot.Get(RegistrySnapshot.Hkcu, Key, Constants.UsageLogFolderSizeLimitValueName));
                // The zero file limit is rewritten as a DWord, which the next read accepts.
                Assert.Equal(524288, RegistrySnapshot.Get(RegistrySnapshot.Hkcu, Key, Constants.UsageLogFileSizeLimitValueName));
                // After the reset the rewritten DWord is still read as the long 524288.
                RegistrySnapshot.ResetSettingsManager();
                Assert.Equal(524288L, SettingsManager.GetSettings().GetLogFileSizeLimit());
                // The interval, unlike the file limit, is written back as a long.
                Assert.Equal(14400000L, RegistrySnapshot.Get(RegistrySnapshot.Hkcu, Key, Constants.UsageLogUploadIntervalValueName));
            }
        }

        [Fact]
        public void StoredSettingsAreRead()
        {
            using (new RegistrySnapshot())
            {
                // The timestamp is stored as its Ticks in a QWord and must read back as the same
                // DateTime.
                DateTime lastUpload = new DateTime(2026, 3, 4, 5, 6, 7);
                RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.UsageLogBufferSizeValueName, 7, RegistryValueKind.DWord);
                // A file limit stored as the DWord 2048 reads as the long 2048.
                RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.UsageLogFileSizeLimitValueName, 2048, RegistryValueKind.DWord);
                RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.UsageLogLastUploadTimestampValueName, lastUpload.Ticks, RegistryValueKind.QWord);
                // A server address in Hklm takes the place of Constants.DefaultServerUri.
                RegistrySnapshot.Set(RegistrySnapshot.Hklm, Key, Constants.UsageLogServerUriValueName, "http://127.0.0.1:1/log", RegistryValueKind.String);
                // Without LocalUserDataDirectory the log folder falls under
                // Constants.DefaultLocalUserDataDirectory.
                RegistrySnapshot.Delete(RegistrySnapshot.Hkcu, Key, Constants.LocalUserDataDirectoryValueName);
                SettingsManager settings = SettingsManager.GetSettings();

                Assert.Equal(7, settings.GetLogBufferSize());
                Assert.Equal(2048L, settings.GetLogFileSizeLimit());
                Assert.Equal(lastUpload, settings.GetLastUploadTimestamp());
                Assert.Equal(new Uri("http://127.0.0.1:1/log"), settings.GetServerUri());
                Assert.Equal(Path.Combine(Constants.DefaultLocalUserDataDirectory, "DesignPartner"), settings.GetLogFolderPath());
            }
        }

        [Fact]
        public void UploadIntervalAndFailedAttemptsAreSet()
        {
            using (new RegistrySnapshot())
            {
                SettingsManager settings = SettingsManager.GetSettings();
                // Only a positive interval is kept: the calls with 0 and -5 leave 60000 in place.
                settings.SetUploadInterval(60000);
                settings.SetUploadInterval(0);
                settings.SetUploadInterval(-5);
                Assert.Equal(60000L, settings.GetUploadInterval());

                settings.SetFailedAttempts(3);
                Assert.Equal(3, settings.GetFailedAttempts());
                // A count stored as a DWord is read too.
                RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.UsageLogFailedAttmeptsValueName, 4, RegistryValueKind.DWord);
                // The same settings object returns 4, so the count is expected to be read from the
                // registry on each call rather than held from the earlier set.
                Assert.Equal(4, settings.GetFailedAttempts());
            }
        }

        /// <summary>
        /// A missing AllowLogging gives false even with BetaLogging 1, while AllowLogging 0 with
        /// BetaLogging 1 gives true, so AllowLogging must be present and then either value set to 1
        /// allows logging.
        /// </summary>
        [Theory]
        [InlineData(null, 1, false)]
        [InlineData(0, null, false)]
        [InlineData(0, 1, true)]
        [InlineData(1, 0, true)]
        public void AllowLoggingNeedsAllowLoggingOrBetaLogging(object allow, object beta, bool expected)
        {
            using (new RegistrySnapshot())
            {
                // Both values are cleared first, so a null in a row really means the value is
                // absent.
                RegistrySnapshot.Delete(RegistrySnapshot.Hkcu, Key, Constants.AllowLoggingValueName, Constants.BetaLoggingValueName);
                if (allow != null)
                {
                    RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.AllowLoggingValueName, allow, RegistryValueKind.DWord);
                }
                if (beta != null)
                {
                    RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.BetaLoggingValueName, beta, RegistryValueKind.DWord);
                }
                Assert.Equal(expected, SettingsManager.GetSettings().GetAllowLogging());
            }
        }

        [Fact]
        public void AStoredGuidThatIsNotAGuidThrows()
        {
            using (new RegistrySnapshot())
            {
                // A stored GUID that does not parse makes GetUserGuid throw FormatException
                // instead of returning a fresh GUID.
                RegistrySnapshot.Set(RegistrySnapshot.Hkcu, Key, Constants.UserGuidValueName, "not a guid", RegistryValueKind.String);
                Assert.Throws<FormatException>(() => SettingsManager.GetSettings().GetUserGuid());
            }
        }
    }

    public class UtilitiesTests : IDisposable
    {
        /// <summary>
        /// The GUID in the folder name keeps each test's files apart inside the shared temp folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "common-" + Guid.NewGuid());

        public UtilitiesTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Recursive delete also removes the archives and outputs that each test leaves behind.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void AFileIsGzippedAndRestored()
        {
            string file = Path.Combine(_folder, "log.txt");
            string compressed = file;
            string error = null;
            // The first text is two GUIDs long, so its archive is longer than the one made from
            // the shorter text that follows.
            File.WriteAllText(file, Guid.NewGuid().ToString() + Guid.NewGuid());
            Assert.True(Compression.CompressFile(ref compressed, false, ref error));
            // The older, longer archive of the same name is replaced, not overwritten in part.
            File.WriteAllText(file, "<LogEntry>usage</LogEntry>");
            compressed = file;

            Assert.True(Compression.CompressFile(ref compressed, false, ref error));
            // CompressFile sets the ref path to the archive it wrote, the source name plus .gzip.
            Assert.Equal(file + ".gzip", compressed);
            Assert.True(Compression.DecompressFile(compressed, file + ".out", false, ref error));
            Assert.Equal("<LogEntry>usage</LogEntry>", File.ReadAllText(file + ".out"));
            string fresh = file + ".out";
            // Compressing the decompressed copy with overwrite true must give byte-identical
            // output, so nothing of the longer first archive may remain in the replaced one.
            Assert.True(Compression.CompressFile(ref fresh, true, ref error));
            Assert.Equal(File.ReadAllBytes(fresh), File.ReadAllBytes(compressed));
        }

        [Fact]
        public void CompressionFailsWithoutThrowing()
        {
            string file = Path.Combine(_folder, "log.txt");
            File.WriteAllText(file, "usage");
            File.WriteAllText(file + ".gzip", "older");
            string compressed = file;
            string error = null;

            // overwrite demands a new file, so an existing archive makes it fail.
            Assert.False(Compression.CompressFile(ref compressed, true, ref error));
            // A missing source file returns false instead of throwing.
            string missing = Path.Combine(_folder, "missing.txt");
            Assert.False(Compression.CompressFile(ref missing, false, ref error));
            // Decompressing plain text, which is not gzip data, also returns false.
            Assert.False(Compression.DecompressFile(file, file + ".out", false, ref error));
        }

        [Fact]
        public void FolderSizeIsInWholeMegabytesAndTheOldestFileIsDeleted()
        {
            // old.txt holds one megabyte and new.txt half of one, and the creation times put
            // old.txt first.
            File.WriteAllBytes(Path.Combine(_folder, "old.txt"), new byte[Constants.BytesPerMegabyte]);
            File.WriteAllBytes(Path.Combine(_folder, "new.txt"), new byte[Constants.BytesPerMegabyte / 2]);
            File.SetCreationTime(Path.Combine(_folder, "old.txt"), DateTime.Now.AddHours(-2));
            File.SetCreationTime(Path.Combine(_folder, "new.txt"), DateTime.Now.AddHours(-1));

            // 1.5 megabytes reads as 1, so the size is truncated to whole megabytes; after old.txt
            // is gone, the remaining 0.5 reads as 0.
            Assert.Equal(1L, PathUtils.GetFolderSizeInMegabytes(_folder));
            // The file with the earliest creation time is the one removed.
            PathUtils.DeleteOldestFile(_folder);
            Assert.Equal(new[] { "new.txt" }, Array.ConvertAll(new DirectoryInfo(_folder).GetFiles(), f => f.Name));
            Assert.Equal(0L, PathUtils.GetFolderSizeInMegabytes(_folder));
        }

        [Fact]
        public void FolderHelpersThrowOnAMissingOrEmptyFolder()
        {
            // The folder exists but is empty here, and DeleteOldestFile throws
            // NullReferenceException on it; a folder that does not exist gives
            // DirectoryNotFoundException from the size helper.
            Assert.Throws<NullReferenceException>(() => PathUtils.DeleteOldestFile(_folder));
            Assert.Throws<DirectoryNotFoundException>(() => PathUtils.GetFolderSizeInMegabytes(Path.Combine(_folder, "missing")));
        }

        [Fact]
        public void RegistryDateTimesAreParsedAsUtc()
        {
            // The stored form is month-day-year, a bar, then 24-hour time, and the result must be
            // marked Utc.
            DateTime parsed = Utils.ParseMmRegistryDateTime("3-15-2020|13:45:30");
            Assert.Equal(new DateTime(2020, 3, 15, 13, 45, 30), parsed);
            Assert.Equal(DateTimeKind.Utc, parsed.Kind);
            // A string without the bar, or with month 13, throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Utils.ParseMmRegistryDateTime("2020-03-15"));
            Assert.Throws<ArgumentException>(() => Utils.ParseMmRegistryDateTime("13-15-2020|13:45:30"));
        }

        [Fact]
        public void ErrorsAreShownInAMessageBox()
        {
            // The answerer closes each dialog and records its title, so both calls must show a
            // dialog titled Elnerex MindManager.
            using (DialogAnswerer answerer = new DialogAnswerer())
            {
                Utils.HandleError(new InvalidOperationException("broken"));
                Utils.ShowExceptionDialog("also broken");
                Assert.Equal(new[] { "Elnerex MindManager", "Elnerex MindManager" }, answerer.Answered);
            }
        }

        [Fact]
        public void ThePowerStateIsAlwaysOn()
        {
            // IsPowered is expected to report true on this machine.
            Assert.True(SystemStatus.IsPowered());
        }
    }
}
