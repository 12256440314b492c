using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using DevExpress.Spreadsheet;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;

namespace MeldaRo.ReportEngine.Helpers
{
    public class CustomExcelExport
    {
        /// <summary>
        /// Returns one xlsx with a sheet per DetailReportBand. With no detail bands, no sheets are
        /// copied in.
        /// </summary>
        public Byte[] ExportToExcel(XtraReport report)
        {
            var streams = ExportDetailBandsToExcel(report);

            List<MemoryStream> values = new List<MemoryStream>();
            foreach (KeyValuePair<string, MemoryStream> kvp in streams)
            {
                values.Add(kvp.Value);
            }
            return MergeExcelStreams(values);
        }

        /// <summary>
        /// Outlines rows under fund-category headings on every sheet and saves over the same file.
        /// Any exception is only written to the console, and the file is left unsaved if the
        /// failure comes before SaveDocument.
        /// </summary>
        public void ProcessDynamicGrouping(string filePath)
        {
            try
            {
                // Load the workbook
                Workbook workbook = new Workbook();
                workbook.LoadDocument(filePath);

                // Process each worksheet
                foreach (Worksheet worksheet in workbook.Worksheets)
                {
                    Console.WriteLine($"Processing sheet: {worksheet.Name}");

                    // Apply structural grouping
                    ApplyStructuralGrouping(worksheet);

                    // Ensure outline symbols are displayed
                    worksheet.ActiveView.ShowOutlineSymbols = true;
                }

                // Save the modified workbook
                workbook.SaveDocument(filePath);
                Console.WriteLine("WYSIWYG converted to structural grouping successfully.");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error converting WYSIWYG to structural grouping: {ex.Message}");
            }
        }
        /// <summary>
        /// Each heading row opens a collapsed group that runs from the row below it to the row
        /// above the next heading. Example: headings at rows 2 and 7 group rows 3–6. Rows above the
        /// first heading are never grouped.
        /// </summary>
        private void ApplyStructuralGrouping(Worksheet sheet)
        {
            // Iterate through the rows to find group headers
            var usedRange = sheet.GetUsedRange();
            int? groupStart = null; // Tracks the start of the group

            for (int rowIndex = usedRange.TopRowIndex; rowIndex <= usedRange.BottomRowIndex; rowIndex++)
            {
                // Check if the current row is a group header
                if (IsGroupHeader(sheet, rowIndex))
                {
                    // If we were already grouping rows, close the previous group
                    if (groupStart.HasValue)
                    {
                        // Two adjacent headings would give an empty range, so that group is
                        // skipped.
                        if (groupStart <= rowIndex - 1)
                        {
                            sheet.Rows.Group(
                                groupStart.Value,
                                rowIndex - 1,
                                collapsed: true
                            );
                        }
                    }

                    // Start a new group at the next row (following the BODY convention)
                    groupStart = rowIndex + 1;
                }
            }

            // Close any remaining open group at the end of the BODY
            if (groupStart.HasValue && groupStart < usedRange.BottomRowIndex)
            {
                // Reached only when the trailing group spans at least two rows, because a start
                // equal to the bottom row is excluded.
                sheet.Rows.Group(
                    groupStart.Value,
                    usedRange.BottomRowIndex,
                    collapsed: true
                );
            }
        }

        /// <summary>
        /// A row at or past LastUsedIndex is never a heading. The match is a case-insensitive
        /// substring test, so "Equity" also hits "Equity, less Fund of Funds channel" and any other
        /// text containing it.
        /// </summary>
        private bool IsGroupHeader(Worksheet sheet, int rowIndex)
        {
            // Ensure rowIndex is valid
            if (rowIndex < 0 || rowIndex >= sheet.Rows.LastUsedIndex)
            {
                return false;
            }

            // Check first column for group names
            string cellValue = sheet.Cells[rowIndex, 0].Value.TextValue?.Trim(); // Column A

            // Known group names (text from the BODY column)
            string[] groupNames = new string[]
            {
        "AIF - SIF",
        "Alternative",
        "Asset Allocation",
        "Asset Allocation, less Fund of Funds channel",
        "Closed End Funds",
        "Equity",
        "Equity, less Fund of Funds channel",
        "FI Long Term",
        "FI Long Term, less Fund of Funds channel",
        "FI Short Term",
        "FI Short Term, less Fund of Funds channel",
        "FI Ultra Short Term",
        "FI Ultra Short Term, less Fund of Funds channel",
        "Long Term - DST Mutual Funds",
        "Long Term, less Fund of Funds channel",
        "Managed Account",
            };

            // Match cell text with group names (case-insensitive substring match)
            foreach (var groupName in groupNames)
            {
                if (!string.IsNullOrEmpty(cellValue) && cellValue.Contains(groupName, StringComparison.OrdinalIgnoreCase))
                {
                    return true; // Dynamically identified as a group header
                }
            }

            return false; // Not a group header
        }

        /// <summary>
        /// Builds a zip with one entry per band, named like DetailSheet_1.xlsx.
        /// </summary>
        public Byte[] ExportToZip(XtraReport report)
        {
            Dictionary<string, MemoryStream> streams = ExportDetailBandsToExcel(report);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // leaveOpen keeps memoryStream usable after the archive is disposed. Disposal
                // writes the zip directory, so ToArray must come after this block.
                using (ZipArchive archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    foreach (KeyValuePair<string, MemoryStream> pair in streams)
                    {
                        var entryName = pair.Key + ".xlsx";
                        var entry = archive.CreateEntry(entryName);
                        using (Stream entryStream = entry.Open())
                        {
                            // Relies on each stream being rewound to 0 by
                            // ExportDetailBandsToExcel. Copying the same dictionary a second time
                            // would write empty entries.
                            pair.Value.CopyTo(entryStream);
                        }
                    }
                }
                memoryStream.Position = 0; // Reset the position to the start of the stream
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Exports each top-level DetailReportBand on its own, through a throwaway report with an
        /// empty DetailBand. Keys run DetailSheet_1, DetailSheet_2, … in band order, and the caller
        /// owns the returned streams.
        /// </summary>
        public Dictionary<string, MemoryStream> ExportDetailBandsToExcel(XtraReport report)
        {
            var detailBandStreams = new Dictionary<string, MemoryStream>();

            // Find all DetailReportBands in the report
            var detailReportBands = new List<DetailReportBand>();
            // Only top-level bands are scanned. Nested detail reports go out as part of their
            // parent band.
            foreach (Band band in report.Bands)
            {
                if (band is DetailReportBand detailReportBand)
                {
                    detailReportBands.Add(detailReportBand);
                }
            }

            if (detailReportBands.Count == 0)
            {
                // Handle error or warning if no DetailReportBands found
                Console.WriteLine("No DetailReportBands found in the report.");
                // With an empty dictionary, ExportToExcel merges nothing and ExportToZip produces
                // an archive with no entries.
                return detailBandStreams;
            }

            // Export options
            var xlsxOptions = new XlsxExportOptions();

            for (int i = 0; i < detailReportBands.Count; i++)
            {

                // Generate a unique name for each page
                var pageName = $"DetailSheet_{i + 1}";
                // One options object is reused for every band, so the sheet name is set before
                // each export.
                xlsxOptions.SheetName = pageName;
                // Create a new MemoryStream for each page
                MemoryStream pageStream = new MemoryStream();

                // Create a new report with the same DetailBand for each DetailReportBand
                var newReport = new XtraReport();
                var detailBand = new DevExpress.XtraReports.UI.DetailBand(); // Create a new DetailBand

                newReport.Bands.Add(detailBand); // Add the new DetailBand to the new report
                newReport.Bands.Add(detailReportBands[i]); // Add the DetailReportBand to the new report

                // Export the new report to the MemoryStream
                newReport.ExportToXlsx(pageStream, xlsxOptions);

                // Reset the position of the MemoryStream to the beginning
                pageStream.Position = 0;

                // Add the MemoryStream to the dictionary
                detailBandStreams.Add(pageName, pageStream);
                xlsxOptions.SheetName = string.Empty;

            }

            return detailBandStreams;
        }

        /// <summary>
        /// Releases a COM reference and forces a collection. Setting obj to null only clears the
        /// local parameter.
        /// </summary>
        public void ReleaseObject(object obj)
        {
            try
            {
                Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch (Exception ex)
            {
                obj = null;
                Console.WriteLine("Exception Occurred while releasing object " + ex.ToString());
            }
            finally
            {
                GC.Collect();
            }
        }
        /// <summary>
        /// Copies only the first worksheet of each stream, in list order. Each stream must be
        /// positioned at its start and is not disposed here.
        /// </summary>
        public Byte[] MergeExcelStreams(List<MemoryStream> excelStreams)
        {

            using var finalWorkbook = new Workbook();

            foreach (var excelStream in excelStreams)
            {
                using var workbook = new Workbook();
                workbook.LoadDocument(excelStream);

                var worksheet = workbook.Worksheets[0];

                // New sheets are appended after any sheet finalWorkbook already has.
                finalWorkbook.Worksheets.Add().CopyFrom(worksheet);
            }

            // The new workbook's own empty sheet goes once the copied sheets are in.
            if (excelStreams.Count > 0)
            {
                finalWorkbook.Worksheets.RemoveAt(0);
            }

            using (var finalStream = new MemoryStream())
            {
                finalWorkbook.SaveDocument(finalStream, DocumentFormat.Xlsx);
                
                return finalStream.ToArray();
            }
        }
    }
}
