using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Elnerex.UsageLog.Common;
using Elnerex.UsageLog.Common.Utilities;

namespace Elnerex.UsageLog.Client
{
    /// <summary>
    /// Internal class that performs the actual logging: entries are buffered and appended as XML
    /// to the user's log file, which is archived once it grows past its size limit.
    /// </summary>
    internal class Logger : IDisposable
    {
        #region Private Fields
        /// <summary>
        /// Writes each entry as one LogEntry element, without an XML declaration, so the log file
        /// is a sequence of entries
        /// </summary>
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(LogEntry));

        /// <summary>
        /// Entries not yet written to the log file
        /// </summary>
        private readonly List<LogEntry> _buffer;

        /// <summary>
        /// The number of entries that are buffered before they are written
        /// </summary>
        private readonly int _bufferSize;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for the Logger class
        /// </summary>
        /// <param name="userGuid">Guid of the user; SettingsManager names the log file after it</param>
        /// <param name="bufferSize">The number of entries that are buffered before they are written</param>
        public Logger(string userGuid, int bufferSize)
        {
            _bufferSize = bufferSize;
            _buffer = new List<LogEntry>();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Buffers an entry, and writes the buffer once it holds bufferSize entries
        /// </summary>
        /// <param name="entry">The entry to log</param>
        public void Log(LogEntry entry)
        {
            _buffer.Add(entry);
            if (_buffer.Count >= _bufferSize)
            {
                Flush();
            }
        }

        /// <summary>
        /// Writes the buffer and moves the log file to an archive
        /// </summary>
        public void Archive()
        {
            Flush();
            ArchiveLogFile();
        }

        /// <summary>
        /// Writes every buffered entry
        /// </summary>
        public void Dispose()
        {
            Flush();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Appends the buffered entries to the log file, and archives it when it has grown past its
        /// size limit
        /// </summary>
        private void Flush()
        {
            if (_buffer.Count == 0)
            {
                return;
            }

            SettingsManager settings = SettingsManager.GetSettings();
            Directory.CreateDirectory(settings.GetLogFolderPath());
            string logFilePath = settings.GetLogFilePath();

            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.OmitXmlDeclaration = true;
            writerSettings.Indent = true;
            using (StreamWriter stream = new StreamWriter(logFilePath, true, new UTF8Encoding(false)))
            {
                foreach (LogEntry entry in _buffer)
                {
                    using (XmlWriter writer = XmlWriter.Create(stream, writerSettings))
                    {
                        _serializer.Serialize(writer, entry);
                    }
                    stream.WriteLine();
                }
            }
            _buffer.Clear();

            if (new FileInfo(logFilePath).Length > settings.GetLogFileSizeLimit())
            {
                ArchiveLogFile();
            }
        }

        /// <summary>
        /// Moves the log file to an archive in the same folder, then deletes the oldest files while
        /// the folder holds more than its size limit
        /// </summary>
        private void ArchiveLogFile()
        {
            SettingsManager settings = SettingsManager.GetSettings();
            string logFolderPath = settings.GetLogFolderPath();
            string logFilePath = settings.GetLogFilePath();
            if (!File.Exists(logFilePath))
            {
                return;
            }

            File.Move(logFilePath, Path.Combine(logFolderPath, settings.GetLogArchiveFilename()));
            while (PathUtils.GetFolderSizeInMegabytes(logFolderPath) > settings.GetLogFolderSizeLimit())
            {
                PathUtils.DeleteOldestFile(logFolderPath);
            }
        }
        #endregion
    }
}
