// Stand-in for Elnerex.MindManager.Interop, the interop of MindManager: the host program that
// loads the Player export add-in. It is not MindManager: it has only what the add-in calls, opens
// a document from a map's XML file, shows no window, and gives the host's code (an example or a
// test) a way to raise the events that MindManager raises. Like MindManager, it runs no disabled
// command: a click asks the command's state first. Its trial check answers expired; only a test's
// own call sets it otherwise.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Elnerex.MindManager.Interop
{
    public enum MmFileDialogType
    {
        mmFileDialogForExport
    }

    public enum MmDirectory
    {
        mmDirectoryClipart
    }

    public delegate void ClickEventHandler();

    public delegate void UpdateStateEventHandler(ref bool isEnabled, ref bool isChecked);

    public delegate void ExportEventHandler(Document document, string fileName, out bool isSucceeded);

    /// <summary>
    /// The running host.
    /// </summary>
    public class Application
    {
        /// <summary>
        /// The export formats of the host itself, as (description, extensions) pairs.
        /// </summary>
        private static readonly string[,] OwnExportFormats = {
            { "Web Page (*.html;*.htm)", "html;htm" },
            { "Portable Network Graphics (*.png)", "png" },
            { "Rich Text Format (*.rtf)", "rtf" }
        };

        private bool _trialExpired = true;

        public Application()
        {
            Commands = new Commands();
            ExportFilters = new ExportFilters();
            Options = new Options();
        }

        public Commands Commands { get; private set; }

        /// <summary>
        /// Where add-ins register the export filters that the Export dialog lists after the host's
        /// own formats.
        /// </summary>
        public ExportFilters ExportFilters { get; private set; }

        public Options Options { get; private set; }

        public Document ActiveDocument { get; set; }

        /// <summary>
        /// The dialog that GetFileDialog made last.
        /// </summary>
        public FileDialog LastFileDialog { get; private set; }

        /// <summary>
        /// Opens a map's XML file as the active document.
        /// </summary>
        public Document OpenDocument(string fileName)
        {
            ActiveDocument = new Document(fileName);
            return ActiveDocument;
        }

        /// <summary>
        /// MindManager's trial check.
        /// </summary>
        public bool GetTrialExpired()
        {
            return _trialExpired;
        }

        public void SetTrialExpired(bool expired)
        {
            _trialExpired = expired;
        }

        public FileDialog GetFileDialog(MmFileDialogType type)
        {
            FileDialog dialog = new FileDialog();
            for (int i = 0; i < OwnExportFormats.GetLength(0); i++)
            {
                dialog.Filters.List.Add(new FileDialogFilter(OwnExportFormats[i, 0], OwnExportFormats[i, 1]));
            }
            foreach (ExportFilter filter in ExportFilters)
            {
                dialog.Filters.List.Add(new FileDialogFilter(filter.Description, filter.Extensions));
            }
            LastFileDialog = dialog;
            return dialog;
        }

        /// <summary>
        /// A folder of the host's, ending in a separator.
        /// </summary>
        public string get_Path(MmDirectory directory)
        {
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Elnerex", "MindManager", "9", "Library", "Clipart") + System.IO.Path.DirectorySeparatorChar;
        }
    }

    /// <summary>
    /// The host's options.
    /// </summary>
    public class Options
    {
        /// <summary>
        /// "url;key" of the transformation service, from the string TransformationServiceUrl under
        /// HKCU Software\Elnerex\MindManager\9\Settings; empty when it is not set.
        /// </summary>
        public string GetTransformationServiceUrl()
        {
            using (RegistryKey settings = Registry.CurrentUser.OpenSubKey(@"Software\Elnerex\MindManager\9\Settings"))
            {
                return settings == null ? "" : Convert.ToString(settings.GetValue("TransformationServiceUrl", ""));
            }
        }
    }

    /// <summary>
    /// A map opened from its XML file.
    /// </summary>
    public class Document
    {
        public Document(string fileName)
        {
            Xml = System.IO.File.ReadAllText(fileName);
            Name = System.IO.Path.GetFileName(fileName);
            Path = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(fileName));
            IsBrowsable = true;
            ExternalDocument = new ExternalDocument();
            Properties = new DocumentProperties();
            Properties.CurrentHyperlinkBase = Path;
        }

        public string Xml { get; set; }

        /// <summary>
        /// The file name, with its extension.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The folder; empty for a map not saved yet.
        /// </summary>
        public string Path { get; set; }

        public bool IsBrowsable { get; set; }

        public ExternalDocument ExternalDocument { get; private set; }

        public DocumentProperties Properties { get; private set; }
    }

    public class ExternalDocument
    {
        public bool IsLoading { get; set; }
    }

    public class DocumentProperties
    {
        public string CurrentHyperlinkBase { get; set; }
    }

    public class Commands : IEnumerable
    {
        private readonly List<Command> _commands = new List<Command>();

        public Command Add(string addInName, string commandName)
        {
            Command command = new Command(addInName, commandName);
            _commands.Add(command);
            return command;
        }

        public IEnumerator GetEnumerator()
        {
            return _commands.GetEnumerator();
        }
    }

    /// <summary>
    /// A command an add-in registered.
    /// </summary>
    public class Command
    {
        internal Command(string addInName, string commandName)
        {
            RegisteredAddInName = addInName;
            RegisteredName = commandName;
        }

        public string RegisteredAddInName { get; private set; }

        public string RegisteredName { get; private set; }

        public string Caption { get; set; }

        public event ClickEventHandler Click;

        public event UpdateStateEventHandler UpdateState;

        /// <summary>
        /// Raised by the host when the command is clicked. As MindManager greys out a disabled
        /// command, Click is raised only when UpdateState answers enabled; false when it is not.
        /// </summary>
        public bool RaiseClick()
        {
            if (!RaiseUpdateState())
            {
                return false;
            }
            if (Click != null)
            {
                Click();
            }
            return true;
        }

        /// <summary>
        /// Raised by the host to ask whether the command is enabled.
        /// </summary>
        public bool RaiseUpdateState()
        {
            bool isEnabled = false;
            bool isChecked = false;
            if (UpdateState != null)
            {
                UpdateState(ref isEnabled, ref isChecked);
            }
            return isEnabled;
        }
    }

    public class ExportFilters : IEnumerable
    {
        private readonly List<ExportFilter> _filters = new List<ExportFilter>();

        public ExportFilter Add(string description, string extensions)
        {
            ExportFilter filter = new ExportFilter(description, extensions);
            _filters.Add(filter);
            return filter;
        }

        public IEnumerator GetEnumerator()
        {
            return _filters.GetEnumerator();
        }
    }

    /// <summary>
    /// An export format an add-in registered.
    /// </summary>
    public class ExportFilter
    {
        internal ExportFilter(string description, string extensions)
        {
            Description = description;
            Extensions = extensions;
        }

        public string Description { get; private set; }

        public string Extensions { get; private set; }

        public event ExportEventHandler Export;

        /// <summary>
        /// Raised by the host when the user exports through this filter; false when nothing handles it.
        /// </summary>
        public bool RaiseExport(Document document, string fileName)
        {
            bool isSucceeded = false;
            if (Export != null)
            {
                Export(document, fileName, out isSucceeded);
            }
            return isSucceeded;
        }
    }

    /// <summary>
    /// A file dialog that opens no window: Show accepts the initial file name.
    /// </summary>
    public class FileDialog
    {
        internal FileDialog()
        {
            Filters = new FileDialogFilters();
        }

        public FileDialogFilters Filters { get; private set; }

        public string Title { get; set; }

        public string InitialFileName { get; set; }

        public string Item { get; private set; }

        public int Show()
        {
            Item = InitialFileName;
            return 1;
        }
    }

    public class FileDialogFilters
    {
        internal readonly List<FileDialogFilter> List = new List<FileDialogFilter>();

        public int Count
        {
            get { return List.Count; }
        }

        /// <summary>
        /// 1-based, as in COM.
        /// </summary>
        public FileDialogFilter this[int index]
        {
            get { return List[index - 1]; }
        }

        public void Delete(int index)
        {
            List.RemoveAt(index - 1);
        }
    }

    public class FileDialogFilter
    {
        internal FileDialogFilter(string description, string extensions)
        {
            Description = description;
            Extensions = extensions;
        }

        public string Description { get; private set; }

        public string Extensions { get; private set; }
    }
}
