// Stand-in for MmDesignPartner.exe, the usage-log uploader that MindManager installs and that
// Utils.StartLogSenderService starts. It uploads nothing: it only shows the window, titled
// Constants.LogSenderWindowTitle, by which StopLogSenderService finds it, until it is closed.
using System;
using System.Windows.Forms;
using Elnerex.UsageLog.Common;

namespace MmDesignPartner
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Form window = new Form();
            window.Text = Constants.LogSenderWindowTitle;
            Application.Run(window);
        }
    }
}
