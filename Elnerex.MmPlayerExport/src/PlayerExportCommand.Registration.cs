/*
 * Wires this add-in's commands and export filters into MindManager, and unwires them again. The
 * constructor stores the application and add-in and creates three commands under the add-in's
 * ProgId, hooking their Click and UpdateState handlers. It then adds PDF and SWF export filters
 * whose Export events both go to one OnExport handler. Dispose undoes this in two passes: it
 * detaches every handler first, then releases each COM object and nulls its field. Dispose expects
 * the constructor to have completed, since it dereferences every field without a null check.
 */
namespace Elnerex.MmPlayerExport {
    public partial class PlayerExportCommand {
        #region Constructor
        /// <summary>
        /// Creates the PDF, SWF and Send commands and registers the PDF and SWF export filters.
        /// </summary>
        public PlayerExportCommand(Elnerex.MindManager.Interop.Application application, PlayerExportAddIn addIn) {
            _application = application;
            _addIn = addIn;
            // Relative links holding one of these are left as they are when the others are made
            // absolute.
            _acceptedUri = new string[] { "http:", "https:", "ftp:", "mailto:", "file:" };

            // All three commands share OnUpdateState, so their enabled state is decided in one
            // place, while each Click goes to its own handler.
            _playerPdfAppMenuCommand = CreateCommand(PlayerExportAddIn.AddInName, PlayerPdfAppMenuCommandName, MmPlayerExport.PdfCommandCaption);
            _playerPdfAppMenuCommand.Click += OnClick;
            _playerPdfAppMenuCommand.UpdateState += OnUpdateState;
            _playerSwfAppMenuCommand = CreateCommand(PlayerExportAddIn.AddInName, PlayerSwfAppMenuCommandName, MmPlayerExport.SwfCommandCaption);
            _playerSwfAppMenuCommand.Click += OnSwfClick;
            _playerSwfAppMenuCommand.UpdateState += OnUpdateState;
            _sendAppMenuCommand = CreateCommand(PlayerExportAddIn.AddInName, SendAppMenuCommandName, MmPlayerExport.SendCommandCaption);
            _sendAppMenuCommand.Click += OnSendClick;
            _sendAppMenuCommand.UpdateState += OnUpdateState;

            // OnExportClick keeps only the filters whose description holds ExportFilterName.
            _exportFilterPdf = _application.ExportFilters.Add(MmPlayerExport.ExportFilterName + " PDF (*.pdf)", "pdf");
            _exportFilterPdf.Export += OnExport;
            _exportFilterSwf = _application.ExportFilters.Add(MmPlayerExport.ExportFilterName + " SWF (*.swf)", "swf");
            _exportFilterSwf.Export += OnExport;
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Unhooks and releases the commands and export filters.
        /// </summary>
        public void Dispose() {
            // Handlers are detached before the releases below, because removing them afterwards
            // would go through COM objects that are already released.
            _playerPdfAppMenuCommand.Click -= OnClick;
            _playerPdfAppMenuCommand.UpdateState -= OnUpdateState;
            _playerSwfAppMenuCommand.Click -= OnSwfClick;
            _playerSwfAppMenuCommand.UpdateState -= OnUpdateState;
            _sendAppMenuCommand.Click -= OnSendClick;
            _sendAppMenuCommand.UpdateState -= OnUpdateState;
            _exportFilterPdf.Export -= OnExport;
            _exportFilterSwf.Export -= OnExport;

            ComUtilities.Release(_playerPdfAppMenuCommand);
            ComUtilities.Release(_playerSwfAppMenuCommand);
            ComUtilities.Release(_sendAppMenuCommand);
            ComUtilities.Release(_exportFilterPdf);
            ComUtilities.Release(_exportFilterSwf);
            _playerPdfAppMenuCommand = null;
            _playerSwfAppMenuCommand = null;
            _sendAppMenuCommand = null;
            _exportFilterPdf = null;
            _exportFilterSwf = null;
        }
        #endregion
    }
}
