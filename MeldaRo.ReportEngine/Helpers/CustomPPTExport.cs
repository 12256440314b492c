/*
 * Turns an XtraReport into a slide deck by rendering each report page to a 600 dpi PNG in a new,
 * randomly named folder under Assets/PPT in the working directory. Each image is added as a page
 * of a CustomPresentation and deleted right away. ExportToPowerPoint leaves the saved .ppt on
 * disk, while GetPPTBytes sizes the slides from the report's usable page area, reads the saved
 * file back as bytes and removes the file and its folder. LibraryPathHelper supplies the random
 * folder name and the assembly's directory.
 */
using System;
using System.Linq;
using DevExpress.XtraReports.UI;
using System.Drawing;
using System.IO;
using System.Reflection;
using DevExpress.Drawing;
using DevExpress.XtraPrinting;
using DevExpress.Office.Utils;

namespace MeldaRo.ReportEngine.Helpers
{
    public class CustomPPTExport
    {
        public void ExportToPowerPoint(XtraReport _report, string reportName)
        {
            string basePath = Directory.GetCurrentDirectory();
            // Eight characters drawn from 62 letters and digits give each export its own folder,
            // so concurrent exports do not write into the same one.
            string randomCode = LibraryPathHelper.GenerateRandomCode(8);
            string reportPath = Path.Combine(basePath, "Assets/PPT/" + randomCode);

            if (!Directory.Exists(reportPath))
            {
                Directory.CreateDirectory(reportPath);
            }
            // SingleFilePageByPage together with a PageRange set on each pass writes exactly one
            // report page per PNG file.
            var imageOptions = new ImageExportOptions()
            {
                ExportMode = ImageExportMode.SingleFilePageByPage,
                Format = System.Drawing.Imaging.ImageFormat.Png,
                PageBorderColor = Color.White,
                Resolution = 600
            };
            CustomPresentation presentation = new CustomPresentation();
            for (int i = 0; i < _report.Pages.Count; i++)
            {
                // The file name uses the zero-based index while PageRange is one-based: for i = 0,
                // "0.png" holds page "1".
                String path = String.Format("{0}\\{1}.png", reportPath, i);

                // Page of the report.
                imageOptions.PageRange = (i + 1).ToString();

                // Export the report.
                _report.ExportToImage(path, imageOptions);
                presentation.AddPage(path);
                File.Delete(path);

            }
            presentation.SaveAs(String.Format("{0}\\{1}.ppt", reportPath, reportName));
        }
        
        public byte[] GetPPTBytes(XtraReport report, string documentId)
        {
            try
            {
                string basePath = Directory.GetCurrentDirectory();
                string randomCode = LibraryPathHelper.GenerateRandomCode(8);
                string reportPath = Path.Combine(basePath, "Assets/PPT/" + randomCode);

                if (!Directory.Exists(reportPath))
                {
                    Directory.CreateDirectory(reportPath);
                }
                var imageOptions = new ImageExportOptions()
                {
                    ExportMode = ImageExportMode.SingleFilePageByPage,
                    Format = System.Drawing.Imaging.ImageFormat.Png,
                    PageBorderColor = Color.White,
                    Resolution = 600
                };
                // Slides take the size computed from the report's usable page area rather than the
                // presentation's default size.
                CustomPresentation presentation = new CustomPresentation(CalculateSize(report));
                for (int i = 0; i < report.Pages.Count; i++)
                {
                    String path = String.Format("{0}\\{1}_{2}.png", reportPath, documentId, i);

                    // Page of the report.
                    imageOptions.PageRange = (i + 1).ToString();

                    // Export the report.
                    report.ExportToImage(path, imageOptions);
                    presentation.AddPage(path);
                    File.Delete(path);

                }
                string outputFileName = String.Format("{0}\\{1}.ppt", reportPath, documentId);
                presentation.SaveAs(outputFileName);
                // The bytes are read into memory before the file is deleted, so they outlive the
                // temporary file.
                byte[] bytes = File.ReadAllBytes(outputFileName);
                if (File.Exists(outputFileName))
                {
                    File.Delete(outputFileName);
                }

                // Directory.Delete without the recursive flag only succeeds on an empty folder;
                // every PNG and the .ppt were deleted above.
                Directory.Delete(reportPath);
               
                return bytes;

            }
            catch (Exception ex)
            {
                // Any failure yields null instead of an exception, so callers must check the
                // result.
                return null;
            }
        }
        System.Drawing.Size CalculateSize(XtraReport report)
        {
            
            // Treats the usable page size as hundredths of an inch and converts it to points,
            // truncating: a width of 850 becomes 8.5 inches, which is 612 points.
            return new System.Drawing.Size((int)DevExpress.Office.Utils.Units.InchesToPointsF(report.PrintingSystem.PageSettings.UsablePageSize.Width / 100f), (int)DevExpress.Office.Utils.Units.InchesToPointsF(report.PrintingSystem.PageSettings.UsablePageSize.Height / 100f));
        }

        public void GeneratePowerPoint(XtraReport report)
        {
            PowerPointGenerator powerPointGenerator = new PowerPointGenerator();
            // The generator is always called with the fixed name "input".
            powerPointGenerator.GeneratePowerPoint(report, "input");
        }
        public void ReleaseObject(object obj)
        {
            try
            {
                
                obj = null;
            }
            catch (Exception ex)
            {
                obj = null;
                Console.WriteLine("Exception Occurred while releasing object " + ex.ToString());
            }
            finally
            {
                // A full garbage collection runs on every call, whether or not the try block
                // succeeds.
                GC.Collect();
            }
        }
    }


    public static class LibraryPathHelper
    {
        public static string GetLibraryPath()
        {
            // Returns the folder of the executing assembly, which can differ from the working
            // directory the exports write into.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static string GenerateRandomCode(int length)
        {
            // A new Random is made per call, and each of the length positions is picked from the
            // 62 letters and digits, so the result is always safe to use as a folder name.
            Random random = new Random();
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return new string(
                Enumerable.Repeat(chars, length)
                          .Select(s => s[random.Next(s.Length)])
                          .ToArray());
        }
    }
}
