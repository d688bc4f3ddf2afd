using System;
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
    /// command line names and disconnects. Like MindManager, it runs no command that the add-in
    /// reports disabled. A thread of its own answers the add-in's dialogs as a user would.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: PlayerExportExample <services address> <map file> pdf | swf | send | export <file>");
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

            switch (args[2])
            {
                case "pdf":
                    Click(application, "PlayerExportAppMenu2Command");
                    break;
                case "swf":
                    Click(application, "PlayerExportAppMenu3Command");
                    break;
                case "send":
                    Click(application, "PlayerExportAppMenuCommand");
                    break;
                case "export":
                    ExportFilter filter = application.ExportFilters.Cast<ExportFilter>().First(f => f.Extensions == "pdf");
                    Console.WriteLine("Export through \"{0}\" to {1}: succeeded {2}", filter.Description, args[3], filter.RaiseExport(document, args[3]));
                    break;
            }
            addIn.OnDisconnection();
            return 0;
        }

        private static void Click(Elnerex.MindManager.Interop.Application application, string commandName)
        {
            Command command = application.Commands.Cast<Command>().First(c => c.RegisteredName == commandName);
            Console.WriteLine("Clicking \"{0}\"", command.Caption);
            if (!command.RaiseClick())
            {
                Console.WriteLine("MindManager finds \"{0}\" disabled (the trial has expired): nothing is exported", command.Caption);
            }
        }

        /// <summary>
        /// The user's part: closes the finished dialog and message boxes, and leaves the progress
        /// dialog to the add-in.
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
