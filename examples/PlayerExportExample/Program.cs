using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Elnerex.MindManager.Interop;
using Elnerex.MmPlayerExport;
using Elnerex.Web.Utilities;
using Microsoft.Win32;

namespace PlayerExportExample
{
    /// <summary>
    /// Does MindManager's part for the Player export add-in: takes the transformation service
    /// from the services' configuration, opens the map, connects the add-in, raises what the
    /// command line names and disconnects. A thread of its own answers the add-in's dialogs as a
    /// user would.
    /// </summary>
    public static class Program
    {
        private static string _sendFormat = "pdf";

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: PlayerExportExample <services address> <map file> pdf | swf | send pdf|swf | export <file>");
                return 2;
            }

            // MindManager keeps the transformation service's "url;key" among its options.
            SmjBaseUrls urls = new ConfigurationClient().GetBaseUrls(args[0].TrimEnd('/') + "/configuration");
            using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(@"Software\Elnerex\MindManager\9\Settings"))
            {
                settings.SetValue("TransformationServiceUrl", urls.TransformationServicesUrl + ";" + urls.TransformationServicesKey);
            }

            Elnerex.MindManager.Interop.Application application = new Elnerex.MindManager.Interop.Application();
            Document document = application.OpenDocument(args[1]);
            PlayerExportAddIn addIn = new PlayerExportAddIn();
            addIn.OnConnection(application);
            Thread user = new Thread(AnswerDialogs);
            user.IsBackground = true;
            user.Start();

            try
            {
                switch (args[2])
                {
                    case "pdf":
                        Click(application, "PlayerExportAppMenu2Command");
                        break;
                    case "swf":
                        Click(application, "PlayerExportAppMenu3Command");
                        break;
                    case "send":
                        _sendFormat = args.Length > 3 ? args[3] : "pdf";
                        Click(application, "PlayerExportAppMenuCommand");
                        break;
                    case "export":
                        ExportFilter filter = application.ExportFilters.Cast<ExportFilter>().First(f => f.Extensions == "pdf");
                        Console.WriteLine("Export through \"{0}\" to {1}: succeeded {2}", filter.Description, args[3], filter.RaiseExport(document, args[3]));
                        break;
                }
            }
            catch (Win32Exception e)
            {
                // Opening a document goes through the desktop's file handler, which this machine may lack.
                Console.WriteLine("The add-in could not open what it wrote: {0}", e.Message);
            }
            if (application.LastFileDialog != null)
            {
                Console.WriteLine("The export dialog offered {0} and took {1}", string.Join(", ",
                    Enumerable.Range(1, application.LastFileDialog.Filters.Count).Select(i => application.LastFileDialog.Filters[i].Description)), application.LastFileDialog.Item);
            }
            addIn.OnDisconnection();
            return 0;
        }

        private static void Click(Elnerex.MindManager.Interop.Application application, string commandName)
        {
            Command command = application.Commands.Cast<Command>().First(c => c.RegisteredName == commandName);
            Console.WriteLine("Clicking \"{0}\"", command.Caption);
            command.RaiseClick();
        }

        /// <summary>
        /// The user's part: picks the format to send and confirms, closes the finished dialog and
        /// message boxes, and leaves the progress dialog to the add-in.
        /// </summary>
        private static void AnswerDialogs()
        {
            while (true)
            {
                Thread.Sleep(300);
                foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (!form.IsHandleCreated || !form.Visible || form.GetType().Name == "ShowProgressDialog")
                    {
                        continue;
                    }
                    form.BeginInvoke((MethodInvoker)delegate
                    {
                        Console.WriteLine("Dialog \"{0}\" answered", form.Text);
                        foreach (RadioButton format in form.Controls.OfType<RadioButton>())
                        {
                            format.Checked = format.Text.Replace("&", "").StartsWith(_sendFormat, StringComparison.OrdinalIgnoreCase);
                        }
                        Button ok = form.Controls.OfType<Button>().FirstOrDefault(b => b.DialogResult == DialogResult.OK);
                        if (ok != null)
                        {
                            ok.PerformClick();
                        }
                        else
                        {
                            form.Close();
                        }
                    }).AsyncWaitHandle.WaitOne(2000);
                }
            }
        }
    }
}
