/*
 * Shows a fixed-size completion message that names the exported file, with Open and Close buttons.
 * Open hands the full path to the shell, which opens it in the program registered for its
 * extension, and then closes the form with OK. Close, or Esc, closes the form with Cancel.
 */
namespace Elnerex.MmPlayerExport {
    /// <summary>
    /// Says that the export finished and offers to open the file or to close.
    /// </summary>
    internal class ShowOpenFileDialog : System.Windows.Forms.Form {
        /// <summary>
        /// The path handed to the shell when Open is clicked; fileName is only displayed.
        /// </summary>
        private readonly string _fullPath;

        public ShowOpenFileDialog(string fileName, string fullPath) {
            _fullPath = fullPath;
            Text = MmPlayerExport.ExportFinishedTitle;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(360, 84);

            System.Windows.Forms.Label message = new System.Windows.Forms.Label();
            message.Text = string.Format(MmPlayerExport.ExportFinishedMessage, fileName);
            message.AutoEllipsis = true;
            message.SetBounds(12, 12, 336, 20);
            System.Windows.Forms.Button open = new System.Windows.Forms.Button();
            open.Text = MmPlayerExport.OpenButton;
            open.SetBounds(192, 48, 75, 24);
            // Open has no DialogResult of its own, so this handler runs Process.Start before
            // closing the form; Enter also triggers it, because it is the AcceptButton.
            open.Click += OnOpenClick;
            System.Windows.Forms.Button close = new System.Windows.Forms.Button();
            close.Text = MmPlayerExport.CloseButton;
            close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            close.SetBounds(273, 48, 75, 24);
            Controls.Add(message);
            Controls.Add(open);
            Controls.Add(close);
            AcceptButton = open;
            CancelButton = close;
        }

        private void OnOpenClick(object sender, System.EventArgs e) {
            System.Diagnostics.Process.Start(_fullPath);
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }
    }
}
