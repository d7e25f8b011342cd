using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Unibase.Core.Helpers
{
    /// <summary>Stand-in (Unibase platform): writes an HTML fragment to a PDF file as its text (line
    /// breaks and block ends start new lines; the other markup is dropped), in the standard
    /// Helvetica font, 50 lines a page.</summary>
    public static class PdfHelper
    {
        public static System.Threading.Tasks.Task CreateFromFileAsync(string filePath, string html)
        {
            CreateFromFile(filePath, html);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public static void CreateFromFile(string filePath, string html)
        {
            var text = Regex.Replace(html ?? "", @"<\s*(br|/p|/div|/tr|/h\d|/li)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", ""));
            var lines = new List<string>();
            foreach (var raw in text.Replace("\r", "").Split('\n'))
            {
                var line = raw.TrimEnd();
                do { lines.Add(line.Length > 95 ? line.Substring(0, 95) : line); line = line.Length > 95 ? line.Substring(95) : ""; } while (line.Length > 0);
            }
            var pages = lines.Select((l, i) => (l, i)).GroupBy(x => x.i / 50, x => x.l).Select(g => g.ToList()).DefaultIfEmpty(new List<string>()).ToList();

            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var kids = new List<int>();
            foreach (var page in pages)
            {
                var content = new StringBuilder("BT /F1 11 Tf 14 TL 50 800 Td\n");
                foreach (var l in page) content.Append('(').Append(l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
                content.Append("ET");
                objects.Add("<< /Length " + Encoding.Latin1.GetByteCount(content.ToString()) + " >>\nstream\n" + content + "\nendstream");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + objects.Count + " 0 R >>");
                kids.Add(objects.Count);
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids.Select(k => k + " 0 R")) + "] /Count " + kids.Count + " >>";

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var o in offsets) pdf.Append(o.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllBytes(filePath, Encoding.Latin1.GetBytes(pdf.ToString()));
        }
    }
}
