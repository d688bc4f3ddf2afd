// Stand-in for the Elnerex transformation service that the Player export add-in posts maps to. It
// is a renderer, so a plain one: for Pdf a one-page PDF listing the topic texts of the posted map,
// for Swf those texts after an SWF signature. Requests without the client restriction header that
// the add-in's clientRestrictions.config names, holding the value of the configured key, are
// refused with 403.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace ElnerexServices
{
    public partial class Services
    {
        /// <summary>
        /// The key that the configuration document gives with the transformation service.
        /// </summary>
        private const string TransformationKey = "Alg1";

        private string _restrictionHeader;
        private string _restrictionValue;

        /// <summary>
        /// The maps posted to the transformation service and accepted.
        /// </summary>
        public readonly List<string> Transformed = new List<string>();

        private void LoadClientRestrictions()
        {
            XDocument restrictions = XDocument.Load(typeof(Services).Assembly.GetManifestResourceStream("clientRestrictions.config"));
            Func<string, string> value = key => restrictions.Root.Elements("add").First(add => (string)add.Attribute("key") == key).Attribute("value").Value;
            _restrictionHeader = value("HttpHeaderName");
            _restrictionValue = value(TransformationKey);
        }

        private int Transform(HttpListenerContext context, string map)
        {
            if (context.Request.Headers[_restrictionHeader] != _restrictionValue)
            {
                return Reply(context, 403, new XElement("Error", 403));
            }

            List<string> texts = XDocument.Parse(map).Descendants().Where(e => e.Name.LocalName == "Text" && e.Attribute("PlainText") != null)
                .Select(e => e.Attribute("PlainText").Value).ToList();
            switch ((context.Request.QueryString["target"] ?? "").ToLowerInvariant())
            {
                case "pdf":
                    Transformed.Add(map);
                    return Reply(context, 200, Pdf(texts), "application/pdf");
                case "swf":
                    Transformed.Add(map);
                    byte[] movie = Encoding.UTF8.GetBytes(string.Join("\n", texts));
                    byte[] header = { (byte)'F', (byte)'W', (byte)'S', 10 };
                    return Reply(context, 200, header.Concat(BitConverter.GetBytes((uint)(8 + movie.Length))).Concat(movie).ToArray(), "application/x-shockwave-flash");
                default:
                    return Reply(context, 400, new XElement("Error", "Unknown target"));
            }
        }

        /// <summary>
        /// A one-page PDF with one line of Helvetica per text; characters outside ASCII print as '?'.
        /// </summary>
        private static byte[] Pdf(List<string> lines)
        {
            StringBuilder content = new StringBuilder("BT /F1 12 Tf 72 720 Td 16 TL\n");
            foreach (string line in lines)
            {
                StringBuilder text = new StringBuilder();
                foreach (char c in line)
                {
                    text.Append(c == '(' || c == ')' || c == '\\' ? "\\" + c : c < 32 || c > 126 ? "?" : c.ToString());
                }
                content.Append("(" + text + ") Tj T*\n");
            }
            content.Append("ET");

            string[] objects = {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream"
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
