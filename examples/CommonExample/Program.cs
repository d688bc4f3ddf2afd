using System;
using System.IO;
using Elnerex.UsageLog.Common;
using Elnerex.UsageLog.Common.Utilities;

namespace CommonExample
{
    /// <summary>
    /// Starts the Common library as the usage-log client and the uploader do: reads the settings,
    /// gzips and restores the file named on the command line, and measures the log folder.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: CommonExample <file to gzip>");
                return 2;
            }

            SettingsManager settings = SettingsManager.GetSettings();
            // Each value comes from SettingsManager.GetSettings, the same object Logger uses to
            // find its folder, file and limits.
            Console.WriteLine("Log buffer size:       {0} entries", settings.GetLogBufferSize());
            Console.WriteLine("Log file size limit:   {0} bytes", settings.GetLogFileSizeLimit());
            Console.WriteLine("Log folder size limit: {0} MB", settings.GetLogFolderSizeLimit());
            Console.WriteLine("Upload interval:       {0} ms", settings.GetUploadInterval());
            Console.WriteLine("Failed attempts:       {0}", settings.GetFailedAttempts());
            Console.WriteLine("Allow logging:         {0}", settings.GetAllowLogging());
            Console.WriteLine("Server URI:            {0}", settings.GetServerUri());
            Console.WriteLine("User GUID:             {0}", settings.GetUserGuid());
            Console.WriteLine("Installation path:     {0}", settings.GetInstallationPath());
            Console.WriteLine("Last upload:           {0}", settings.GetLastUploadTimestamp());
            Console.WriteLine("Log folder:            {0}", settings.GetLogFolderPath());
            Console.WriteLine("Log file name:         {0}", settings.GetLogFilename());
            Console.WriteLine("Log file path:         {0}", settings.GetLogFilePath());
            Console.WriteLine("Log archive name:      {0}", settings.GetLogArchiveFilename());

            string source = Path.GetFullPath(args[0]);
            // CompressFile takes the path by ref and may replace it with the compressed file's
            // name, so source keeps the original path for the messages and the comparison.
            string compressed = source;
            string error = null;
            if (!Compression.CompressFile(ref compressed, false, ref error))
            {
                Console.Error.WriteLine("Could not compress {0}: {1}", source, error);
                return 1;
            }
            // A separate name leaves the original untouched so the two can be compared; for
            // example, notes.txt is restored to notes.txt.restored.
            string restored = source + ".restored";
            if (!Compression.DecompressFile(compressed, restored, true, ref error))
            {
                Console.Error.WriteLine("Could not decompress {0}: {1}", compressed, error);
                return 1;
            }
            Console.WriteLine("Compressed:            {0} ({1} bytes)", compressed, new FileInfo(compressed).Length);
            Console.WriteLine("Restored:              {0} ({1} bytes, {2})", restored, new FileInfo(restored).Length,
                File.ReadAllText(restored) == File.ReadAllText(source) ? "same as the original" : "DIFFERENT from the original");

            // The log writer creates the folder on its first write; it may not be there yet.
            Directory.CreateDirectory(settings.GetLogFolderPath());
            // This is the same measure Logger checks against the folder size limit when it deletes
            // the oldest archives.
            Console.WriteLine("Log folder size:       {0} MB", PathUtils.GetFolderSizeInMegabytes(settings.GetLogFolderPath()));
            return 0;
        }
    }
}
