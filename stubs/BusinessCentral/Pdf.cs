// Stands in for Business Central's report rendering; it is not the real service.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Cyvanor.Pritenia.Stubs.BusinessCentral
{
    /// <summary>
    /// Writes a one-page PDF holding a title and lines of text (Helvetica, WinAnsi).
    /// </summary>
    public static class Pdf
    {
        /// <summary>
        /// All lines share one page, each 18 points lower, with no wrapping or page break, so lines
        /// past the 43rd fall below the sheet; Business Central's own reports are laid out across
        /// pages from their layouts.
        /// </summary>
        public static byte[] FromLines(string title, IEnumerable<string> lines)
        {
            var text = new StringBuilder("BT /F1 16 Tf 56 780 Td (" + Escape(title) + ") Tj /F1 11 Tf");
            foreach (string line in lines)
            {
                text.Append(" 0 -18 Td (" + Escape(line) + ") Tj");
            }
            text.Append(" ET");
            Encoding latin1 = Encoding.GetEncoding(28591);
            byte[] content = latin1.GetBytes(text.ToString());

            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + content.Length + " >>\nstream\n" + latin1.GetString(content) + "\nendstream"
            };
            var pdf = new MemoryStream();
            var offsets = new List<long>();
            Write(pdf, "%PDF-1.4\n");
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                Write(pdf, (i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            long xref = pdf.Length;
            Write(pdf, "xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n" + string.Concat(offsets.Select(o => o.ToString("0000000000") + " 00000 n \n")));
            Write(pdf, "trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return pdf.ToArray();
        }

        private static string Escape(string value)
        {
            return (value ?? "").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        }

        private static void Write(Stream stream, string value)
        {
            byte[] bytes = Encoding.GetEncoding(28591).GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
