// Stand-in for the back-end's PDF export (ledger and bill-wise outstanding): a minimal PDF writer that puts a
// title and a table of rows on A4 pages in a fixed-width font.
using System.Text;

namespace StandIn.Server;

public static class PdfWriter
{
    const int LinesPerPage = 60;

    public static byte[] Table(string title, string[] head, IEnumerable<string[]> rows)
    {
        var body = rows.ToList();
        int[] widths = head.Select((h, i) => Math.Min(i == 1 ? 40 : 16, body.Select(r => r[i]?.Length ?? 0).Append(h.Length).Max())).ToArray();
        string Line(string[] cells) => string.Join("  ", cells.Select((t, i) =>
        {
            t = (t ?? "").Length > widths[i] ? t[..widths[i]] : t ?? "";
            return i >= 2 ? t.PadLeft(widths[i]) : t.PadRight(widths[i]);
        }));
        var lines = new List<string> { title, "", Line(head), new('-', widths.Sum() + 2 * (widths.Length - 1)) };
        lines.AddRange(body.Select(Line));
        if (body.Count == 0) lines.Add("(nothing)");
        var pages = lines.Chunk(LinesPerPage).ToList();

        // Objects: 1 catalog, 2 pages, 3 font, then a page and its content stream per page.
        var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>",
            $"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((_, i) => $"{4 + 2 * i} 0 R"))}] /Count {pages.Count} >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Courier >>" };
        for (int i = 0; i < pages.Count; i++)
        {
            var text = new StringBuilder("BT /F1 8 Tf 11 TL 30 810 Td");
            foreach (var l in pages[i]) text.Append(" (").Append(Escape(l)).Append(") Tj T*");
            text.Append(" ET");
            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * i} 0 R >>");
            objects.Add($"<< /Length {text.Length} >>\nstream\n{text}\nendstream");
        }
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Count; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        int xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets) pdf.Append($"{o:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }

    /// <summary>PDF string text: ASCII only, with ( ) \ escaped.</summary>
    static string Escape(string s) =>
        new string(s.Select(ch => ch is >= ' ' and <= '~' ? ch : '?').ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
}
