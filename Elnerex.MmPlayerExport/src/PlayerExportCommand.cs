/*
 * Exports the active map to PDF or SWF by posting its XML to a remote transformation service and
 * writing the returned bytes to a file, which can then be e-mailed. The click handlers pick a
 * target path and call Execute. Execute starts BackgroundExecute on a worker thread and blocks on
 * a modal progress dialog until the worker closes it. The worker rewrites relative hyperlinks,
 * reads the service URL and key from the host options, and posts through the system proxy,
 * prompting once for proxy credentials on a 407 reply. Results come back through shared fields
 * such as _isSucceeded and _exception, which Execute reads after the dialog closes and rethrows on
 * failure.
 */
using System;

namespace Elnerex.MmPlayerExport {
    public partial class PlayerExportCommand : IDisposable {
        private const string ExportGroupUri = "http://www.elnerex.com/MindManager/Ribbon/2007/GeneralExportGroup";
        private const string PlayerExportCommandName = "PlayerExportCommand";
        private const string PlayerPdfAppMenuCommandName = "PlayerExportAppMenu2Command";
        private const string PlayerSwfAppMenuCommandName = "PlayerExportAppMenu3Command";
        private const string SendAppMenuCommandName = "PlayerExportAppMenuCommand";
        private const string _playerExportSmallImageFilename = "PlayerExport.png";
        private const string _playerExportLargeImageFilename = "PlayerExportLarge.png";
        private const string _playerExportSwfSmallImageFilename = "PlayerExportSwf.png";
        private const string _playerExportSwfLargeImageFilename = "PlayerExportSwfLarge.png";
        private const string _sendSmallImageFileName = "PlayerSend.png";
        private const string _sendLargeImageFileName = "PlayerSendLarge.png";
        /// <summary>
        /// Modal dialog shown by Execute while the worker runs; the worker closes it through
        /// BeginInvoke.
        /// </summary>
        private ShowProgressDialog _progressDialog;
        private string _fileName;
        /// <summary>
        /// Failure captured on the worker thread and rethrown by Execute on the calling thread;
        /// null means there is no exception to report.
        /// </summary>
        private Exception _exception;
        private Elnerex.MindManager.Interop.Document _document;
        private string _filePath;
        /// <summary>
        /// Result read by Execute after the progress dialog closes; it is set true only at the end
        /// of the parameterless CallWebService.
        /// </summary>
        private bool _isSucceeded;
        private bool _openOnComplete;
        private bool _success;
        /// <summary>
        /// Substrings marking hyperlink URLs that ResolveDocumentXmlforRelativeLinks leaves
        /// unchanged; it must be non-null before an export runs.
        /// </summary>
        private string[] _acceptedUri;
        private string _proxyUserName;
        private string _proxyPassword;
        /// <summary>
        /// Set on the first WebException and not reset here, so later calls on this instance also
        /// attach the stored proxy credentials.
        /// </summary>
        private bool _proxySpecified;
        private string _proxyServerUrl;
        private string _key;
        /// <summary>
        /// Service setting split on ';', where element 0 is the base URL and element 1 is the
        /// optional key.
        /// </summary>
        private string[] _infoFromMM;
        private string _documentXml;
        private Elnerex.MindManager.Interop.Application _application;
        private PlayerExportAddIn _addIn;
        /// <summary>
        /// True for the export commands, so Execute offers to open the written file, and false for
        /// sending by e-mail.
        /// </summary>
        private Boolean _doingExport;
        private Elnerex.MindManager.Interop.Command _playerPdfAppMenuCommand;
        private Elnerex.MindManager.Interop.Command _playerSwfAppMenuCommand;
        private Elnerex.MindManager.Interop.Command _sendAppMenuCommand;
        private Elnerex.MindManager.Interop.ExportFilter _exportFilterPdf;
        private Elnerex.MindManager.Interop.ExportFilter _exportFilterSwf;

        /// <summary>
        /// Returns the existing command registered under this add-in and name, or adds a new one;
        /// the caption is set only on a newly added command. Non-matching commands are released as
        /// the loop passes them, while the returned one stays with the caller.
        /// </summary>
        private Elnerex.MindManager.Interop.Command CreateCommand(string addinName, string commandName, string commandCaption)
        {
            Elnerex.MindManager.Interop.Commands commands = _application.Commands;
            foreach (Elnerex.MindManager.Interop.Command command in commands) {
                if (command.RegisteredAddInName.Equals(addinName) && command.RegisteredName.Equals(commandName))
                    return command;
                ComUtilities.Release(command);
            }
            Elnerex.MindManager.Interop.Command commandCreate = commands.Add(addinName, commandName);
            commandCreate.Caption = commandCaption;
            return commandCreate;
        }

        #region Web Service call thread

        /// <summary>
        /// Runs on the worker thread started by Execute. Every exit path ends in the finally block,
        /// which marshals CloseProgressDialog onto the dialog's thread so that the modal ShowDialog
        /// in Execute returns.
        /// </summary>
        public void BackgroundExecute() {
            try {
                _documentXml = ResolveDocumentXmlforRelativeLinks(_document.Xml);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // A setting "U;K" gives base URL U and key K, while "U" alone has one element, so
                // the key falls back to "Alg1".
                _infoFromMM = _application.Options.GetTransformationServiceUrl().Split(';');
                _isSucceeded = false;
                if (!string.IsNullOrEmpty(_infoFromMM[0])) {
                    _key = null;
                    if (_infoFromMM.Length > 1) {
                        _key = _infoFromMM[1];
                    }
                    if (string.IsNullOrEmpty(_key)) {
                        _key = "Alg1";
                    }
                    CallWebService();
                }
                else {
                    _isSucceeded = false;
                    HandleError(new Exception(MmPlayerExport.WebServiceError));
                }
            }
            catch (System.ComponentModel.Win32Exception wex) {
                _isSucceeded = false;
                _exception = wex;
            }
            catch (System.Net.WebException wex) {
                // Once this is set, the next CallWebService attaches a NetworkCredential built
                // from the prompted user name and password.
                _proxySpecified = true;
                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)wex.Response;
                // Only a 407 reply leads to the credential prompt. Any other WebException leaves
                // _exception null, so Execute returns false without throwing, after CallWebService
                // has already shown its message.
                if (response != null && response.StatusCode == System.Net.HttpStatusCode.ProxyAuthenticationRequired) {
                    // The proxy address recorded by the failed call is the target name shown in
                    // the prompt.
                    System.Text.StringBuilder serverSB = new System.Text.StringBuilder(_proxyServerUrl);
                    AddInUtilities.CREDUI_INFO credui = new AddInUtilities.CREDUI_INFO();
                    credui.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(credui);

                    AddInUtilities.CREDUI_FLAGS flags = AddInUtilities.CREDUI_FLAGS.GENERIC_CREDENTIALS |
                        AddInUtilities.CREDUI_FLAGS.EXPECT_CONFIRMATION;

                    System.Text.StringBuilder userNameSB = new System.Text.StringBuilder(AddInUtilities.CRED_MAX_USERNAME_LENGTH + 1);
                    System.Text.StringBuilder passwordSB = new System.Text.StringBuilder(AddInUtilities.CREDUI_MAX_PASSWORD_LENGTH + 1);

                    Int32 save = 0;
                    bool fSave = false;
                    // Buffer sizes, and the builders' capacities, are the maximum lengths plus one,
                    // to leave room for the terminating null character.
                    AddInUtilities.CredUIReturnCodes credUIStatus = AddInUtilities.CredUIPromptForCredentials(ref credui, serverSB, IntPtr.Zero, save, userNameSB, AddInUtilities.CRED_MAX_USERNAME_LENGTH + 1, passwordSB, AddInUtilities.CREDUI_MAX_PASSWORD_LENGTH + 1, ref fSave, flags);

                    // Cancelling ends the export as a failure with no exception; any other status
                    // retries once with whatever the buffers hold.
                    if (credUIStatus == AddInUtilities.CredUIReturnCodes.ERROR_CANCELLED)
                        _isSucceeded = false;
                    else {
                        _proxyUserName = userNameSB.ToString();
                        _proxyPassword = passwordSB.ToString();
                        // A second failure, including another 407, is stored for Execute instead
                        // of prompting again.
                        try {
                            CallWebService();
                        }
                        catch (System.Net.WebException webEx) {
                            _isSucceeded = false;
                            // GetBaseException reports the innermost cause of the retried
                            // request's failure.
                            _exception = webEx.GetBaseException();
                        }
                        catch (Exception e) {
                            _isSucceeded = false;
                            _exception = e;
                        }
                    }
                }
            }
            catch (Exception e) {
                _isSucceeded = false;
                _exception = e;
            }
            finally {
                System.Windows.Forms.MethodInvoker mi = new System.Windows.Forms.MethodInvoker(CloseProgressDialog);
                _progressDialog.BeginInvoke(mi);
            }
        }

        private void CallWebService() {
            // Takes the last three characters of the path: "map.pdf" has length 7, so Substring(4,
            // 3) gives "pdf". The comparison below is case-sensitive.
            switch (_filePath.Substring(_filePath.Length + 1 - 4, 3)) {
                case "swf":
                    CallWebService(_documentXml, _filePath, Elnerex.MmPlayerExport.Utilities.Utils.BuildUri(_infoFromMM[0], Elnerex.MmPlayerExport.Utilities.Format.Xmmap, Elnerex.MmPlayerExport.Utilities.Format.Swf), _key);
                    break;
                case "pdf":
                    CallWebService(_documentXml, _filePath, Elnerex.MmPlayerExport.Utilities.Utils.BuildUri(_infoFromMM[0], Elnerex.MmPlayerExport.Utilities.Format.Xmmap, Elnerex.MmPlayerExport.Utilities.Format.Pdf), _key);
                    break;
                // Any other extension, including upper-case "PDF", shows the invalid-extension
                // message and then converts to SWF.
                default:
                    System.Windows.Forms.MessageBox.Show(MmPlayerExport.InvalidExtension,
                        MmPlayerExport.DisplayName, System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Asterisk);
                    CallWebService(_documentXml, _filePath, Elnerex.MmPlayerExport.Utilities.Utils.BuildUri(_infoFromMM[0], Elnerex.MmPlayerExport.Utilities.Format.Xmmap, Elnerex.MmPlayerExport.Utilities.Format.Swf), _key);
                    break;
            }

            // Process.Start runs before _isSucceeded is set, so if opening the file throws, the
            // export still counts as failed.
            if (_openOnComplete)
                System.Diagnostics.Process.Start(_filePath);

            _isSucceeded = true;
            _success = true;
        }

        /// <summary>
        /// Runs on the dialog's own thread, invoked by BeginInvoke from the worker.
        /// </summary>
        private void CloseProgressDialog() {
            _progressDialog.Close();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Blocks the caller until the worker finishes, because ShowDialog returns only when
        /// CloseProgressDialog runs. Failures captured by the worker are rethrown here on the
        /// calling thread.
        /// </summary>
        public void Execute(Elnerex.MindManager.Interop.Document document, string filename, out bool isSucceeded, bool openOnComplete) {
            _document = document;
            _openOnComplete = openOnComplete;
            _filePath = filename;
            _exception = null;
            _fileName = System.IO.Path.GetFileName(filename);
            _progressDialog = new ShowProgressDialog(document.Name);

            System.Threading.Thread callwebThread = new System.Threading.Thread(new System.Threading.ThreadStart(BackgroundExecute));
            callwebThread.IsBackground = true;
            // Copies the UI culture so that resource strings shown from the worker use the
            // caller's language.
            callwebThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            callwebThread.Start();
            _progressDialog.ShowDialog();
            // Processes messages still queued after the dialog closed, before the worker's result
            // is read.
            System.Windows.Forms.Application.DoEvents();
            isSucceeded = _isSucceeded;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            // The open-file prompt appears only for exports and not on the e-mail path, which sets
            // _doingExport to false.
            if (_isSucceeded && _doingExport) {
                ShowOpenFileDialog showOpenFileDialog = new ShowOpenFileDialog(_fileName, filename);
                showOpenFileDialog.ShowDialog();
                showOpenFileDialog.Dispose();
            }
            if (!_isSucceeded && _exception != null) {
                // This is an exact type check, so subclasses of Win32Exception take the plain
                // rethrow branch.
                if (_exception.GetType() == typeof(System.ComponentModel.Win32Exception)) {
                    System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + _filePath + "\"");
                    throw _exception;
                }
                else {
                    throw _exception;
                }
            }
        }

        /// <summary>
        /// Posts the map XML as UTF-8 to uri and writes the response bytes to outputFilePath,
        /// replacing any existing file. The key selects a value from the embedded
        /// clientRestrictions.config, and that value is sent in the HTTP header whose name the same
        /// file gives.
        /// </summary>
        void CallWebService(string inputMapXml, string outputFilePath, string uri, string key) {
            byte[] outputBits = null;
            using (System.Net.WebClient webClient = new System.Net.WebClient()) {
                try {
                    using (System.IO.Stream resourceStream = GetStream(System.Reflection.Assembly.GetExecutingAssembly(), "clientRestrictions.config")) {
                        System.Xml.XPath.XPathDocument doc = new System.Xml.XPath.XPathDocument(resourceStream);
                        System.Xml.XPath.XPathNavigator nav = doc.CreateNavigator();
                        // If no entry matches the key, SelectSingleNode returns null and reading
                        // Value throws, which BackgroundExecute stores as the failure.
                        string value = nav.SelectSingleNode("/Elnerex.TransformationServices.ClientRestrictionConfig/add[@key = '" + key + "']/@value").Value;
                        webClient.Headers[nav.SelectSingleNode("/Elnerex.TransformationServices.ClientRestrictionConfig/add[@key = 'HttpHeaderName']/@value").Value] = value;
                        System.Net.WebProxy proxy = null;
                        Uri webServiceUrl = new Uri(uri);
                        System.Net.IWebProxy webProxy = System.Net.WebRequest.DefaultWebProxy;
                        // GetProxy returns the destination itself when the request bypasses the
                        // proxy, so a proxy object is built only when the two differ; otherwise
                        // the null proxy sends the request directly.
                        Uri proxyUri = webProxy.GetProxy(webServiceUrl);
                        if (!string.IsNullOrEmpty(proxyUri.AbsoluteUri) && proxyUri.AbsoluteUri != webServiceUrl.AbsoluteUri) {
                            proxy = new System.Net.WebProxy(proxyUri);
                            // Default credentials are used unless a prompt has filled in the proxy
                            // user name and password.
                            proxy.UseDefaultCredentials = true;
                            // Kept as the target name for the credential prompt in
                            // BackgroundExecute.
                            _proxyServerUrl = proxyUri.ToString();
                            if (_proxySpecified)
                                proxy.Credentials = new System.Net.NetworkCredential(_proxyUserName, _proxyPassword);
                        }
                        webClient.Proxy = proxy;
                        outputBits = webClient.UploadData(uri, "POST", System.Text.Encoding.UTF8.GetBytes(inputMapXml));

                    }
                }
                catch (System.Net.WebException wex) {
                    // The error box appears before the rethrow, so a 407 reply shows this message
                    // first and then the credential prompt.
                    HandleError(new Exception(MmPlayerExport.WebServiceError));
                    throw wex;
                }


                // A failed upload rethrows above, so the file is written only from a completed
                // response.
                if (outputBits != null) {
                    System.IO.File.WriteAllBytes(outputFilePath, outputBits);
                }


            }
        }
        #endregion

        #region private Methods
        /// <summary>
        /// Manifest resource names use dots for folders, so "sub/clientRestrictions.config" becomes
        /// "sub.clientRestrictions.config" and matches any resource name ending with it. The first
        /// match in the returned order wins.
        /// </summary>
        private static System.IO.Stream GetStream(System.Reflection.Assembly owningAssembly, string resourceRelativePath) {
            // first, replace all "/" or "\" with "."
            System.Text.StringBuilder localPath = new System.Text.StringBuilder(resourceRelativePath);
            localPath.Replace('/', '.').Replace('\\', '.');
            string fullTypeName = localPath.ToString();
            foreach (string resourceName in owningAssembly.GetManifestResourceNames()) {
                if (resourceName.EndsWith(fullTypeName))
                    return owningAssembly.GetManifestResourceStream(resourceName);
            }
            // if we failed to find a match, just assume it's a fully-qualified name in and of itself
            return owningAssembly.GetManifestResourceStream(resourceRelativePath);
        }

        /// <summary>
        /// Turns relative hyperlinks into absolute ones under the host's clipart directory before
        /// the map is sent, except URLs that contain any _acceptedUri entry. For example, Url
        /// "icons\a.png" with clipart path P becomes P + "icons\a.png" with Absolute set to "true",
        /// the two parts joined by plain concatenation.
        /// </summary>
        private string ResolveDocumentXmlforRelativeLinks(string pDocumentXml) {
            System.Xml.XmlDocument xDocument = null;

            try {

                xDocument = new System.Xml.XmlDocument();
                xDocument.LoadXml(pDocumentXml);

                System.Xml.XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(xDocument.NameTable);
                AddNamespaces(nsmgr);

                // Only ap:Hyperlink elements whose Absolute attribute is exactly 'false' are
                // rewritten, and each must carry a Url attribute.
                System.Xml.XmlNodeList xNodelist = xDocument.SelectNodes("//ap:Hyperlink[@Absolute ='false']", nsmgr);

                foreach (System.Xml.XmlNode xNode in xNodelist) {
                    //only hyper while exporting swf/pdf
                    bool isAcceptedUri = false;
                    foreach (string uri in _acceptedUri) {
                        if (xNode.Attributes["Url"].Value.IndexOf(uri) >= 0) {
                            isAcceptedUri = true;
                            break;
                        }
                    }
                    if (!isAcceptedUri) {
                        string path = _application.get_Path(Elnerex.MindManager.Interop.MmDirectory.mmDirectoryClipart);
                        xNode.Attributes["Absolute"].Value = "true";
                        xNode.Attributes["Url"].Value = path + xNode.Attributes["Url"].Value;
                    }
                }
            }
            catch (Exception e) {
                throw e;
            }
            return xDocument.OuterXml;
        }

        /// <summary>
        /// Prefixes used by the XPath in ResolveDocumentXmlforRelativeLinks; the ap URI must match
        /// the map XML's namespace for any node to be selected.
        /// </summary>
        private static void AddNamespaces(System.Xml.XmlNamespaceManager nsmgr) {
            nsmgr.AddNamespace("ap", "http://schemas.elnerex.com/MindManager/Application/2003");
            nsmgr.AddNamespace("cor", "http://schemas.elnerex.com/MindManager/Core/2003");
            nsmgr.AddNamespace("pri", "http://schemas.elnerex.com/MindManager/Primitive/2003");
        }

        /// <summary>
        /// Shows the message modally with no owner window and blocks whichever thread calls it,
        /// including the worker thread, until it is dismissed.
        /// </summary>
        public void HandleError(Exception se) {
            System.Windows.Forms.MessageBoxOptions options = 0;
            System.Windows.Forms.MessageBox.Show(null, se.Message, MmPlayerExport.ErrorMessageCaption,
            System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk,
            System.Windows.Forms.MessageBoxDefaultButton.Button1, options);
        }

        /// <summary>
        /// Enables the command only when the trial has not expired and there is an active browsable
        /// document whose external document is not loading; isChecked is always false.
        /// </summary>
        private void OnUpdateState(ref bool isEnabled, ref bool isChecked) {
            isChecked = false;
            isEnabled = false;
            if (_application.GetTrialExpired())
                return;
            Elnerex.MindManager.Interop.Document activeDocument = _application.ActiveDocument;
            if (activeDocument != null && !_application.GetTrialExpired()) {
                Elnerex.MindManager.Interop.ExternalDocument externalDocument = activeDocument.ExternalDocument;
                if (activeDocument.IsBrowsable && !externalDocument.IsLoading)
                    isEnabled = true;
                // Each COM object fetched here is released after its properties are read.
                ComUtilities.Release(externalDocument);
            }

            ComUtilities.Release(activeDocument);
        }

        /// <summary>
        /// Export entry point that takes the file name from the caller. _doingExport is true while
        /// Execute runs, and the file is not opened automatically.
        /// </summary>
        private void OnExport(Elnerex.MindManager.Interop.Document document, string fileName, out bool isSucceeded) {
            this._doingExport = true;
            Execute(document, fileName, out isSucceeded, false);
            this._doingExport = false;
        }

        private void OnSwfClick() {
            OnExportClick("swf");
        }

        private void OnClick() {
            OnExportClick("pdf");
        }

        /// <summary>
        /// Shows the host's export file dialog, limited to this add-in's filter and with a default
        /// name next to the active map, then runs Execute on the chosen path.
        /// </summary>
        private void OnExportClick(string fileExtension) {

            bool isSucceeded = false;
            this._doingExport = true;
            Elnerex.MindManager.Interop.FileDialog dialog = _application.GetFileDialog(Elnerex.MindManager.Interop.MmFileDialogType.mmFileDialogForExport);

            // If, for some reason the filter was invalid (doesn't contain the Player extension)
            // remove it from the Export list
            for (int i = 1; i <= dialog.Filters.Count; i++) {
                 string extensions = (dialog.Filters[i]).Extensions;
                 if (extensions.IndexOf(";") == -1) {
                     if ((dialog.Filters[i]).Description.IndexOf(MmPlayerExport.ExportFilterName) < 0) {
                            dialog.Filters.Delete(i);
                            i--;
                     }
				 } else {
                        // if there are multiple extensions (indices on ; character) in the string, that's a bogus filter, kill it
                        dialog.Filters.Delete(i);
                        i--;
                }
            }
            dialog.Title = MmPlayerExport.ExportDialogTitle;
            // Falls back to the hyperlink base when the map has no saved path; for example, path
            // "C:\Maps" and name "Plan.mmap" give "C:\Maps\Plan.pdf" after ChangeExtension.
            string filename = _application.ActiveDocument.Path;
            if (filename.Length == 0)
                filename = _application.ActiveDocument.Properties.CurrentHyperlinkBase;
            filename += "\\";
            filename += _application.ActiveDocument.Name;
            filename = System.IO.Path.ChangeExtension(filename, fileExtension);

            dialog.InitialFileName = filename;
            // A nonzero result means a file was chosen, and dialog.Item holds its path.
            if (dialog.Show() != 0) {
                Execute(_application.ActiveDocument, dialog.Item, out isSucceeded, false);
            }
            ComUtilities.Release(dialog);
            dialog = null;

            this._doingExport = false;
        }

        /// <summary>
        /// Exports to a temporary file in the chosen format without the open-file prompt, then
        /// creates an e-mail with that file.
        /// </summary>
        private void OnSendClick() {
            this._doingExport = false;
            SendFormatSelectionDialog sendFormatDialog = new SendFormatSelectionDialog(_application);
            if (sendFormatDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                string filePath = GetTempFilePathfromFileName(System.IO.Path.GetFileName(_application.ActiveDocument.Name));
                filePath = System.IO.Path.ChangeExtension(filePath, sendFormatDialog.SelectedFormat);// As per format selected (PDF or SWF)
                bool isSucceeded = false;
                Execute(_application.ActiveDocument,
                        filePath,
                        out isSucceeded, false);
                // The e-mail is created only when the export succeeded, so a missing or older
                // file of the same name is never attached.
                if (isSucceeded)
                    Mailer.CreateEmail(filePath);
            }
            ComUtilities.Release(sendFormatDialog);
            sendFormatDialog = null;
        }
        /// <summary>
        /// Places the file directly in the local application data folder, so a later export of the
        /// same name overwrites it.
        /// </summary>
        private static string GetTempFilePathfromFileName(string fileName) {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\" + fileName;
        }
        #endregion

    }

    #region Other classes

    enum MailType { HTML, PlainText }
    #endregion
}
