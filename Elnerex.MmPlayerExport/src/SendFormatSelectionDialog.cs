/*
 * Builds a fixed-size modal form with a prompt, PDF and SWF radio buttons, and OK and Cancel
 * buttons, then reports the choice through SelectedFormat. The caller shows the form, checks for
 * DialogResult.OK and reads SelectedFormat. PDF is checked at the start, so the answer is "pdf"
 * unless the user picks SWF.
 */
namespace Elnerex.MmPlayerExport {
    /// <summary>
    /// Lets the user pick the format, PDF or SWF, of the file to send.
    /// </summary>
    internal class SendFormatSelectionDialog : System.Windows.Forms.Form {
        /// <summary>
        /// Only the SWF button is kept in a field: both buttons sit in the same container, so
        /// checking one unchecks the other, and SelectedFormat needs only this one.
        /// </summary>
        private readonly System.Windows.Forms.RadioButton _swf;

        public SendFormatSelectionDialog(Elnerex.MindManager.Interop.Application application) {
            Text = MmPlayerExport.SendFormatTitle;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(260, 130);

            System.Windows.Forms.Label prompt = new System.Windows.Forms.Label();
            prompt.Text = MmPlayerExport.SendFormatPrompt;
            prompt.SetBounds(12, 12, 236, 20);
            System.Windows.Forms.RadioButton pdf = new System.Windows.Forms.RadioButton();
            pdf.Text = MmPlayerExport.PdfFormat;
            pdf.Checked = true;
            pdf.SetBounds(24, 36, 224, 20);
            _swf = new System.Windows.Forms.RadioButton();
            _swf.Text = MmPlayerExport.SwfFormat;
            _swf.SetBounds(24, 60, 224, 20);
            System.Windows.Forms.Button ok = new System.Windows.Forms.Button();
            ok.Text = MmPlayerExport.OKButton;
            // A button's DialogResult closes the modal form with that result without a Click
            // handler, and AcceptButton and CancelButton map Enter and Esc to these buttons.
            ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            ok.SetBounds(92, 96, 75, 24);
            System.Windows.Forms.Button cancel = new System.Windows.Forms.Button();
            cancel.Text = MmPlayerExport.CancelButton;
            cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancel.SetBounds(173, 96, 75, 24);
            Controls.AddRange(new System.Windows.Forms.Control[] { prompt, pdf, _swf, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The extension of the format picked: "pdf" or "swf".
        /// </summary>
        public string SelectedFormat {
            get { return _swf.Checked ? "swf" : "pdf"; }
        }
    }
}
