namespace Elnerex.MmPlayerExport {
    /// <summary>
    /// Modal dialog shown while the map is exported on a worker thread, which closes it through
    /// BeginInvoke. The window handle is made at construction, so the worker may call BeginInvoke
    /// before ShowDialog has shown the dialog.
    /// </summary>
    internal class ShowProgressDialog : System.Windows.Forms.Form {
        public ShowProgressDialog(string documentName) {
            Text = MmPlayerExport.DisplayName;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(360, 84);

            System.Windows.Forms.Label message = new System.Windows.Forms.Label();
            message.Text = string.Format(MmPlayerExport.ProgressMessage, documentName);
            message.AutoEllipsis = true;
            message.SetBounds(12, 12, 336, 20);
            System.Windows.Forms.ProgressBar progress = new System.Windows.Forms.ProgressBar();
            progress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            progress.SetBounds(12, 44, 336, 20);
            Controls.Add(message);
            Controls.Add(progress);

            CreateHandle();
        }
    }
}
