// Stand-in for DevExpress Reporting's document engine and exporters: not DevExpress. A report is
// laid out into pages of text rows (a row per band instance, a cell per control); the exporters
// write those rows as PDF, XLSX (ClosedXML), XLS (NPOI), DOCX (Open XML SDK), CSV, HTML, and a
// PNG per page that shows each row as a bar, since the stand-in renders no fonts.
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using DevExpress.DataAccess.Json;
using DevExpress.XtraPrinting;
using DocumentFormat.OpenXml.Packaging;
using Newtonsoft.Json.Linq;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace DevExpress.XtraReports.UI
{
    internal static class DocumentBuilder
    {
        /// <summary>
        /// This stub puts a fixed number of rows on each page, while DevExpress breaks pages by
        /// band heights and page size.
        /// </summary>
        public const int RowsPerPage = 40;

        private record Context(XtraReport Report, JObject Data, string Member, JObject? Row, int Page, int PageCount);

        /// <summary>
        /// The body bands in order (a detail band once per row of the report's data member, a detail
        /// report band's detail bands once per row of its own), cut into pages of RowsPerPage rows,
        /// each framed by the top and bottom margin bands.
        /// </summary>
        public static List<Page> Build(XtraReport report)
        {
            var data = Data(report.DataSource);
            var body = new List<List<string>>();
            foreach (var band in report.Bands.Where(b => b.Kind is not (BandKind.TopMargin or BandKind.BottomMargin)))
            {
                if (band is DetailReportBand detailReport)
                {
                    var bandData = Data(detailReport.DataSource) ?? data;
                    foreach (var row in Rows(bandData, detailReport.DataMember))
                    {
                        foreach (var detail in detailReport.Controls.OfType<DetailBand>())
                        {
                            body.AddRange(Render(detail, new Context(report, bandData ?? [], detailReport.DataMember, row, 0, 0)));
                        }
                    }
                }
                else
                {
                    var rows = band is DetailBand ? Rows(data, report.DataMember) : [null];
                    foreach (var row in rows)
                    {
                        body.AddRange(Render(band, new Context(report, data ?? [], report.DataMember, row, 0, 0)));
                    }
                }
            }
            var chunks = body.Chunk(RowsPerPage).ToList();
            return chunks.Select((chunk, i) =>
            {
                var frame = new Context(report, data ?? [], "", null, i + 1, chunks.Count);
                var page = new Page();
                page.Rows.AddRange(Render(report.Bands[BandKind.TopMargin], frame));
                page.Rows.AddRange(chunk);
                page.Rows.AddRange(Render(report.Bands[BandKind.BottomMargin], frame));
                return page;
            }).ToList();
        }

        private static JObject? Data(object? dataSource) => (dataSource as JsonDataSource)?.Data;

        /// <summary>
        /// The rows of a data member; a single empty row when there is no member.
        /// </summary>
        private static IEnumerable<JObject?> Rows(JObject? data, string member)
        {
            if (string.IsNullOrEmpty(member))
            {
                return [null];
            }
            return (data?[member] as JArray)?.OfType<JObject>() ?? [];
        }

        /// <summary>
        /// One row of cells for the band's own controls, then the rows of each cross tab.
        /// </summary>
        private static List<List<string>> Render(Band? band, Context context)
        {
            var rows = new List<List<string>>();
            if (band == null)
            {
                return rows;
            }
            // Pictures, lines and charts give nothing here, while DevExpress draws them in the
            // exported pages.
            var cells = band.AllControls<XRControl>().Where(c => c is not (Band or XRPictureBox or XRLine or XRCrossTab or XRChart))
                .Select(c => Text(c, context)).Where(t => t != "").ToList();
            if (cells.Count > 0)
            {
                rows.Add(cells);
            }
            foreach (var crossTab in band.AllControls<XRCrossTab>())
            {
                var fields = crossTab.FieldNames.ToList();
                rows.Add(fields);
                rows.AddRange(Rows(Data(crossTab.DataSource) ?? context.Data, crossTab.DataMember).Select(r => fields.Select(f => r?[f]?.ToString() ?? "").ToList()));
            }
            return rows;
        }

        private static string Text(XRControl control, Context context)
        {
            if (control is XRPageInfo pageInfo)
            {
                // This stub always fills {0} with the page number and {1} with the page count.
                // DevExpress picks the shown value from the control's PageInfo setting.
                return string.Format(pageInfo.TextFormatString, context.Page, context.PageCount);
            }
            var binding = control.ExpressionBindings.FirstOrDefault(b => b.PropertyName == "Text");
            return binding == null ? control.Text : Evaluate(binding.Expression, context);
        }

        /// <summary>
        /// Replaces each [Field], [Member.Field] or [Parameters.Name] with its value: a field of the
        /// current row, or of the first row of another member.
        /// </summary>
        private static string Evaluate(string expression, Context context) => Regex.Replace(expression, @"\[([^\]]+)\]", match =>
        {
            // Only bracketed names are replaced, and operators and functions stay as literal text.
            // DevExpress evaluates the full expression language.
            string name = match.Groups[1].Value;
            int dot = name.LastIndexOf('.');
            string member = dot < 0 ? context.Member : name[..dot], field = name[(dot + 1)..];
            if (member == "Parameters")
            {
                return context.Report.Parameters.FirstOrDefault(p => p.Name == field)?.Value?.ToString() ?? "";
            }
            var row = member == context.Member ? context.Row : (context.Data[member] as JArray)?.FirstOrDefault() as JObject;
            return row?[field]?.ToString() ?? "";
        });
    }

    internal static class Exporters
    {
        private static IEnumerable<string> Lines(Page page) => page.Rows.Select(r => string.Join("  ", r));

        /// <summary>
        /// A PDF 1.4 file with one page per report page, its rows as lines of Helvetica text.
        /// </summary>
        public static void Pdf(IList<Page> pages, Stream stream)
        {
            var bodies = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>" };
            var kids = new List<string>();
            foreach (var page in pages.DefaultIfEmpty(new Page()))
            {
                string text = string.Concat(Lines(page).Select(l => "(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T*\n"));
                string content = "BT /F1 10 Tf 14 TL 40 800 Td\n" + text + "ET";
                // Every page is 612x842 points here, whatever the report's paper size, while
                // DevExpress takes the size from the report.
                bodies.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {bodies.Count + 2} 0 R >>");
                kids.Add($"{bodies.Count} 0 R");
                bodies.Add($"<< /Length {Latin1(content).Length} >>\nstream\n{content}\nendstream");
            }
            bodies[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>";

            var output = new MemoryStream();
            var offsets = new List<long>();
            void Write(string s) => output.Write(Latin1(s));
            Write("%PDF-1.4\n");
            for (int i = 0; i < bodies.Count; i++)
            {
                offsets.Add(output.Position);
                Write($"{i + 1} 0 obj\n{bodies[i]}\nendobj\n");
            }
            long xref = output.Position;
            Write($"xref\n0 {bodies.Count + 1}\n0000000000 65535 f \n" + string.Concat(offsets.Select(o => $"{o:D10} 00000 n \n")));
            Write($"trailer\n<< /Size {bodies.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            output.WriteTo(stream);
        }

        private static byte[] Latin1(string s) => Encoding.Latin1.GetBytes(s.Select(c => c > 255 ? '?' : c).ToArray());

        public static void Xlsx(IList<Page> pages, Stream stream, XlsxExportOptions options)
        {
            using var workbook = new XLWorkbook();
            var sheet = workbook.AddWorksheet(string.IsNullOrEmpty(options.SheetName) ? "Sheet1" : options.SheetName);
            sheet.ShowGridLines = options.ShowGridLines;
            var rows = pages.SelectMany(p => p.Rows).ToList();
            for (int r = 0; r < rows.Count; r++)
            {
                for (int c = 0; c < rows[r].Count; c++)
                {
                    sheet.Cell(r + 1, c + 1).Value = rows[r][c];
                }
            }
            workbook.SaveAs(stream);
        }

        public static void Xls(IList<Page> pages, Stream stream)
        {
            using var workbook = new NPOI.HSSF.UserModel.HSSFWorkbook();
            var sheet = workbook.CreateSheet("Sheet1");
            var rows = pages.SelectMany(p => p.Rows).ToList();
            for (int r = 0; r < rows.Count; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Count; c++)
                {
                    row.CreateCell(c).SetCellValue(rows[r][c]);
                }
            }
            workbook.Write(stream, true);
        }

        public static void Csv(IList<Page> pages, Stream stream)
        {
            static string Field(string s) => s.IndexOfAny([',', '"', '\n']) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
            var text = string.Concat(pages.SelectMany(p => p.Rows).Select(r => string.Join(",", r.Select(Field)) + "\r\n"));
            stream.Write(Encoding.UTF8.GetBytes(text));
        }

        public static void Html(IList<Page> pages, Stream stream, string title)
        {
            static string Escape(string s) => System.Net.WebUtility.HtmlEncode(s);
            var html = new StringBuilder($"<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>{Escape(title)}</title></head><body>\n");
            foreach (var page in pages)
            {
                html.Append("<table class=\"page\">\n");
                page.Rows.ForEach(r => html.Append("<tr>" + string.Concat(r.Select(c => $"<td>{Escape(c)}</td>")) + "</tr>\n"));
                html.Append("</table>\n");
            }
            stream.Write(Encoding.UTF8.GetBytes(html.Append("</body></html>\n").ToString()));
        }

        public static void Docx(IList<Page> pages, Stream stream)
        {
            var output = new MemoryStream();
            using (var document = WordprocessingDocument.Create(output, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var body = new W.Body();
                for (int i = 0; i < pages.Count; i++)
                {
                    if (i > 0)
                    {
                        body.Append(new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page })));
                    }
                    body.Append(Lines(pages[i]).Select(l => new W.Paragraph(new W.Run(new W.Text(l) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }))));
                }
                document.AddMainDocumentPart().Document = new W.Document(body);
            }
            output.WriteTo(stream);
        }

        /// <summary>
        /// A white 595x842 PNG with a grey bar per row, as long as the row's text.
        /// </summary>
        public static void Png(Page page, Stream stream)
        {
            const int width = 595, height = 842;
            var lines = Lines(page).ToList();
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                int line = (y - 40) / 16;
                bool inBar = y >= 40 && (y - 40) % 16 < 8 && line < lines.Count;
                int barEnd = inBar ? 40 + Math.Min(lines[line].Length * 6, width - 80) : 0;
                for (int x = 0; x < width; x++)
                {
                    byte shade = (byte)(x >= 40 && x < barEnd ? 120 : 255);
                    raw.Write([shade, shade, shade]);
                }
            }
            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Fastest, true))
            {
                raw.WriteTo(z);
            }
            var header = new byte[13];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, width);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            header[9] = 2;
            stream.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
            Chunk(stream, "IHDR", header);
            Chunk(stream, "IDAT", compressed.ToArray());
            Chunk(stream, "IEND", []);
        }

        private static void Chunk(Stream stream, string type, byte[] data)
        {
            byte[] typed = [.. Encoding.ASCII.GetBytes(type), .. data];
            var number = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
            stream.Write(number);
            stream.Write(typed);
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(number, System.IO.Hashing.Crc32.HashToUInt32(typed));
            stream.Write(number);
        }
    }
}
