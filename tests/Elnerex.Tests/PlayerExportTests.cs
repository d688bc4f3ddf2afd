using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Elnerex.MindManager.Interop;
using Elnerex.MmPlayerExport;
using ElnerexServices;
using Microsoft.Win32;
using Xunit;

namespace Elnerex.Tests
{
    /// <summary>
    /// Connects the add-in to the host stand-in and raises its commands and filters as the host
    /// does, against the services stand-in; the dialogs are answered as a user would.
    /// </summary>
    public class PlayerExportTests : IDisposable
    {
        /// <summary>
        /// The map has a root topic and two subtopics, one linking to a relative file and one to a
        /// web address, both marked Absolute=false, for the link test.
        /// </summary>
        private const string Map =
            "<ap:Map xmlns:ap=\"http://schemas.elnerex.com/MindManager/Application/2003\"><ap:OneTopic><ap:Topic><ap:Text PlainText=\"Launch plan\"/>" +
            "<ap:SubTopics><ap:Topic><ap:Text PlainText=\"Budget\"/><ap:Hyperlink Url=\"notes/budget.txt\" Absolute=\"false\"/></ap:Topic>" +
            "<ap:Topic><ap:Text PlainText=\"Site\"/><ap:Hyperlink Url=\"http://example.org/site\" Absolute=\"false\"/></ap:Topic></ap:SubTopics></ap:Topic></ap:OneTopic></ap:Map>";

        private readonly RegistrySnapshot _registry = new RegistrySnapshot();
        private readonly Services _services = new Services("127.0.0.1", WebUtilitiesTests.FreePort(), "alice", "secret");
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid());
        /// <summary>
        /// The GUID in the map name lets Dispose delete only this test's files from the shared
        /// local application data folder.
        /// </summary>
        private readonly string _name = "Plan-" + Guid.NewGuid().ToString("N");
        private readonly Elnerex.MindManager.Interop.Application _application = new Elnerex.MindManager.Interop.Application();
        private readonly PlayerExportAddIn _addIn = new PlayerExportAddIn();
        private readonly Document _document;
        private readonly DialogAnswerer _user;
        private string _sendFormat;

        public PlayerExportTests()
        {
            _services.Start();
            SetService(_services.BaseUrl + "transformation;Alg1");
            Directory.CreateDirectory(_folder);
            // Windows always has the local application data folder, where Send exports.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            File.WriteAllText(Path.Combine(_folder, _name + ".xmmap"), Map);
            _document = _application.OpenDocument(Path.Combine(_folder, _name + ".xmmap"));
            _addIn.OnConnection(_application);
            _user = new DialogAnswerer(Answer);
        }

        public void Dispose()
        {
            // Teardown runs in reverse of setup: the add-in is disconnected before the services
            // stop and before the registry snapshot is disposed.
            _user.Dispose();
            _addIn.OnDisconnection();
            _services.Dispose();
            _registry.Dispose();
            Directory.Delete(_folder, true);
            // Send writes into the local application data folder rather than _folder, so its
            // exports and .eml drafts are removed by their name prefix.
            foreach (string sent in Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _name + ".*"))
            {
                File.Delete(sent);
            }
        }

        private static void SetService(string urlAndKey)
        {
            RegistrySnapshot.Set(RegistrySnapshot.Hkcu, @"Software\Elnerex\MindManager\9\Settings", "TransformationServiceUrl", urlAndKey, RegistryValueKind.String);
        }

        /// <summary>
        /// Leaves the progress dialog to the add-in, picks _sendFormat in the format dialog (or
        /// cancels when it is null), and closes the rest.
        /// </summary>
        private bool Answer(Form form)
        {
            if (form.GetType().Name == "ShowProgressDialog")
            {
                return false;
            }
            // Only the format dialog has radio buttons; '&' is stripped because it marks the
            // access key in a button's text, and Single fails the test unless exactly one button
            // matches.
            RadioButton[] formats = form.Controls.OfType<RadioButton>().ToArray();
            if (formats.Length > 0 && _sendFormat != null)
            {
                formats.Single(f => f.Text.Replace("&", "").StartsWith(_sendFormat, StringComparison.OrdinalIgnoreCase)).Checked = true;
                // Clicking the AcceptButton goes through the dialog's own accept handling, as a
                // user pressing OK would.
                form.AcceptButton.PerformClick();
            }
            else
            {
                form.Close();
            }
            return true;
        }

        private Command Command(string name)
        {
            // Single fails the test if the add-in registered this name zero or several times.
            return _application.Commands.Cast<Command>().Single(c => c.RegisteredName == name);
        }

        private ExportFilter Filter(string extension)
        {
            // Filters are matched on their exact Extensions string, which must be unique.
            return _application.ExportFilters.Cast<ExportFilter>().Single(f => f.Extensions == extension);
        }

        [Theory]
        [InlineData("PlayerExportAppMenu2Command", "pdf", "%PDF")]
        [InlineData("PlayerExportAppMenu3Command", "swf", "FWS")]
        public void AnExportCommandWritesTheServicesFileAndOffersToOpenIt(string command, string extension, string signature)
        {
            // The trial must be marked unexpired; otherwise the command stays disabled and the
            // click does nothing.
            _application.SetTrialExpired(false);
            Command(command).RaiseClick();

            Elnerex.MindManager.Interop.FileDialog dialog = _application.LastFileDialog;
            // Both formats are offered whichever command ran, and Filters is indexed from 1.
            Assert.Equal(new[] { "Elnerex Player PDF (*.pdf)", "Elnerex Player SWF (*.swf)" },
                Enumerable.Range(1, dialog.Filters.Count).Select(i => dialog.Filters[i].Description));
            // The suggested file sits beside the map, joined with a backslash and given the chosen
            // extension.
            Assert.Equal(_folder + "\\" + _name + "." + extension, dialog.Item);
            string written = File.ReadAllText(Path.Combine(_folder, _name + "." + extension));
            Assert.StartsWith(signature, written);
            Assert.Contains("Budget", written);
            Assert.Equal(new[] { "Export Finished" }, _user.Answered);
        }

        [Fact]
        public void ExportingThroughTheFilterWritesTheFile()
        {
            // The filter path works although the trial was never marked unexpired in this test.
            Assert.True(Filter("pdf").RaiseExport(_document, Path.Combine(_folder, "out.pdf")));
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(_folder, "out.pdf")));
        }

        [Fact]
        public void SendAttachesTheFormatPickedToADraft()
        {
            _application.SetTrialExpired(false);
            _sendFormat = "swf";
            // Send writes its export into the local application data folder, named after the map.
            string sent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _name + ".swf");
            // Opening the draft needs the desktop's handler of .eml files.
            Assert.Throws<Win32Exception>(() => Command("PlayerExportAppMenuCommand").RaiseClick());

            // The draft is the export path plus .eml, and its first headers mark it unsent with
            // the export's file name as the subject.
            string draft = File.ReadAllText(sent + ".eml");
            Assert.StartsWith("X-Unsent: 1\r\nSubject: " + _name + ".swf\r\n", draft);
            // The export is attached as line-broken base64 that must match the file on disk byte
            // for byte.
            Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(sent), Base64FormattingOptions.InsertLineBreaks), draft);
            Assert.StartsWith("FWS", File.ReadAllText(sent));
        }

        [Fact]
        public void NothingIsSentWhenCancelledOrWhenTheExportFails()
        {
            _application.SetTrialExpired(false);
            // _sendFormat is still null, so the format dialog is cancelled and no request reaches
            // the services.
            Command("PlayerExportAppMenuCommand").RaiseClick();
            Assert.Empty(_services.Requests);

            _sendFormat = "pdf";
            SetService(_services.BaseUrl + "missing;Alg1");
            Command("PlayerExportAppMenuCommand").RaiseClick();
            Assert.Empty(Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _name + ".*"));
            // The two format dialogs and then the error message are answered, in that order.
            Assert.Equal(new[] { "Send Map", "Send Map", "Player Export Error" }, _user.Answered);
        }

        [Fact]
        public void TheCommandsAreEnabledOnlyForABrowsableLoadedMapInATrialThatHasNotExpired()
        {
            Command pdf = Command("PlayerExportAppMenu2Command");
            // A new Application starts with an expired trial, so the command is disabled.
            Assert.False(pdf.RaiseUpdateState());
            // The host runs no disabled command, so a click in an expired trial exports nothing.
            pdf.RaiseClick();
            Assert.Empty(_services.Requests);
            Assert.False(File.Exists(Path.Combine(_folder, _name + ".pdf")));
            _application.SetTrialExpired(false);
            Assert.True(pdf.RaiseUpdateState());
            Assert.True(Command("PlayerExportAppMenuCommand").RaiseUpdateState());

            // Each condition is broken on its own and must turn the state false: a map still
            // loading, a map that is not browsable, and no active document.
            _document.ExternalDocument.IsLoading = true;
            Assert.False(pdf.RaiseUpdateState());
            _document.ExternalDocument.IsLoading = false;
            _document.IsBrowsable = false;
            Assert.False(pdf.RaiseUpdateState());
            _application.ActiveDocument = null;
            Assert.False(pdf.RaiseUpdateState());

            // Disconnected, the add-in no longer answers the host.
            _application.ActiveDocument = _document;
            _document.IsBrowsable = true;
            // OnDisconnection runs here and again in Dispose, so a second call must not throw.
            _addIn.OnDisconnection();
            Assert.False(pdf.RaiseUpdateState());
            Assert.False(Filter("pdf").RaiseExport(_document, Path.Combine(_folder, "out.pdf")));
        }

        [Fact]
        public void RelativeLinksAreMadeAbsoluteAgainstTheClipartFolderUnlessAccepted()
        {
            Assert.True(Filter("swf").RaiseExport(_document, Path.Combine(_folder, "out.swf")));

            XmlDocument sent = new XmlDocument();
            // Transformed must hold exactly one map, the one this filter posted.
            sent.LoadXml(_services.Transformed.Single());
            XmlNodeList links = sent.GetElementsByTagName("Hyperlink", "http://schemas.elnerex.com/MindManager/Application/2003");
            // The relative link becomes the clipart folder path followed by the unchanged URL,
            // with Absolute set to true; the web address keeps both its URL and false.
            Assert.Equal(_application.get_Path(MmDirectory.mmDirectoryClipart) + "notes/budget.txt", links[0].Attributes["Url"].Value);
            Assert.Equal("true", links[0].Attributes["Absolute"].Value);
            Assert.Equal("http://example.org/site", links[1].Attributes["Url"].Value);
            Assert.Equal("false", links[1].Attributes["Absolute"].Value);
        }

        [Fact]
        public void ServiceErrorsAreShownAndTheExportFails()
        {
            // An empty service setting fails the export before any request is made.
            SetService("");
            Assert.False(Filter("pdf").RaiseExport(_document, Path.Combine(_folder, "out.pdf")));
            Assert.Empty(_services.Requests);

            // The value of the header's own entry is not the key's value, so the service refuses it.
            SetService(_services.BaseUrl + "transformation;HttpHeaderName");
            Assert.False(Filter("pdf").RaiseExport(_document, Path.Combine(_folder, "out.pdf")));
            Assert.EndsWith("403", _services.Requests.Single());
            Assert.False(File.Exists(Path.Combine(_folder, "out.pdf")));
            // Each failed export shows one error message.
            Assert.Equal(new[] { "Player Export Error", "Player Export Error" }, _user.Answered);
        }

        [Fact]
        public void AFileNameThatIsNeitherPdfNorSwfIsWarnedAboutAndConvertedAsSwf()
        {
            // A .txt name through the pdf filter still succeeds, but only after a warning titled
            // Player Export, and the output is the SWF form.
            Assert.True(Filter("pdf").RaiseExport(_document, Path.Combine(_folder, "out.txt")));
            Assert.StartsWith("FWS", File.ReadAllText(Path.Combine(_folder, "out.txt"), Encoding.UTF8));
            Assert.Equal(new[] { "Player Export", "Export Finished" }, _user.Answered);
        }
    }
}
