namespace Elnerex.MmPlayerExport {
    /// <summary>
    /// Creates e-mails in the user's mail program.
    /// </summary>
    internal static class Mailer {
        private const MailType BodyType = MailType.PlainText;

        /// <summary>
        /// Writes an unsent draft, "&lt;file&gt;.eml", with the file attached beside the file, and
        /// opens it in the user's mail program, the handler of .eml files.
        /// </summary>
        public static void CreateEmail(string path) {
            // The folder may be joined with either separator.
            string fileName = path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            string boundary = "=_" + System.Guid.NewGuid().ToString("N");
            string draftPath = path + ".eml";

            System.Text.StringBuilder draft = new System.Text.StringBuilder();
            draft.Append("X-Unsent: 1\r\n");
            draft.Append("Subject: " + fileName + "\r\n");
            draft.Append("MIME-Version: 1.0\r\n");
            draft.Append("Content-Type: multipart/mixed; boundary=\"" + boundary + "\"\r\n\r\n");
            draft.Append("--" + boundary + "\r\n");
            draft.Append("Content-Type: " + (BodyType == MailType.HTML ? "text/html" : "text/plain") + "; charset=utf-8\r\n\r\n");
            draft.Append(string.Format(MmPlayerExport.EmailBody, fileName) + "\r\n");
            draft.Append("--" + boundary + "\r\n");
            draft.Append("Content-Type: application/octet-stream; name=\"" + fileName + "\"\r\n");
            draft.Append("Content-Transfer-Encoding: base64\r\n");
            draft.Append("Content-Disposition: attachment; filename=\"" + fileName + "\"\r\n\r\n");
            draft.Append(System.Convert.ToBase64String(System.IO.File.ReadAllBytes(path), System.Base64FormattingOptions.InsertLineBreaks) + "\r\n");
            draft.Append("--" + boundary + "--\r\n");
            System.IO.File.WriteAllText(draftPath, draft.ToString());

            System.Diagnostics.Process.Start(draftPath);
        }
    }
}
