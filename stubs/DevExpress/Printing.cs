// Stand-in for DevExpress's printing, drawing, JSON data source and unit types: not DevExpress.
using System.Collections.ObjectModel;
using System.Drawing;
using Newtonsoft.Json.Linq;

namespace DevExpress.XtraPrinting
{
    /// <summary>
    /// One laid-out page: its rows of cell texts.
    /// </summary>
    public class Page
    {
        public List<List<string>> Rows { get; } = new();
    }

    public class PageList : List<Page>
    {
    }

    public class PrintingSystemBase
    {
        private readonly DevExpress.XtraReports.UI.XtraReport _report;

        internal PrintingSystemBase(DevExpress.XtraReports.UI.XtraReport report)
        {
            _report = report;
        }

        public int PageCount => _report.Pages.Count;

        public XtraPageSettingsBase PageSettings { get; } = new();
    }

    /// <summary>
    /// Sizes in hundredths of an inch.
    /// </summary>
    public class XtraPageSettingsBase
    {
        /// <summary>
        /// The size is fixed at 800 by 1100 whatever the paper and margins, whereas in DevExpress
        /// the usable size is the page size minus the margins.
        /// </summary>
        public SizeF UsablePageSize { get; } = new(800, 1100);
    }

    public class ExportOptions
    {
        public XlsxExportOptions Xlsx { get; } = new();
        public XlsExportOptions Xls { get; } = new();
    }

    public class XlsxExportOptions
    {
        public string SheetName { get; set; } = "";
        public bool ShowGridLines { get; set; }
    }

    public class XlsExportOptions
    {
        public bool ShowGridLines { get; set; }
    }

    public class PdfExportOptions
    {
    }

    public class ImageExportOptions
    {
        public ImageExportMode ExportMode { get; set; }
        public System.Drawing.Imaging.ImageFormat? Format { get; set; }
        public Color PageBorderColor { get; set; }
        public int Resolution { get; set; }
        public string PageRange { get; set; } = "";
    }

    public enum ImageExportMode { SingleFilePageByPage }
    public enum TextAlignment { TopRight, MiddleLeft, MiddleCenter }
    public enum ImageSizeMode { Squeeze }
    public enum PageInfo { NumberOfTotal }
    public enum VerticalContentSplitting { Smart }
    public enum HorizontalContentSplitting { Smart }

    public enum BorderSide { All = 15 }

    public class PaddingInfo
    {
        public int All { get; set; }
    }
}

namespace DevExpress.XtraPrinting.Drawing
{
    using DevExpress.Drawing;

    public class ImageSource
    {
        public ImageSource(DXImage image)
        {
        }

        /// <summary>
        /// The path is ignored and no file is read, whereas DevExpress loads the image from the
        /// file.
        /// </summary>
        public static ImageSource FromFile(string path) => new(new DXImage());
    }
}

namespace DevExpress.Drawing
{
    /// <summary>
    /// The stand-in draws no images, so an image keeps nothing.
    /// </summary>
    public class DXImage
    {
        public static DXImage FromStream(Stream stream) => new();
    }

    public class DXFont
    {
        /// <summary>
        /// The family, size and style are ignored and the font keeps nothing, unlike DevExpress's
        /// DXFont, which exposes them as properties.
        /// </summary>
        public DXFont(string familyName, float emSize, DXFontStyle style)
        {
        }
    }

    [Flags]
    public enum DXFontStyle { Bold = 1, Italic = 2 }

    public enum DXDashStyle { Solid }

    public class DXMargins
    {
        public DXMargins(float left, float right, float top, float bottom)
        {
        }
    }
}

namespace DevExpress.DataAccess.Json
{
    /// <summary>
    /// A JSON object whose top-level keys are the data members, each an array of rows.
    /// </summary>
    public class CustomJsonSource(string json)
    {
        public string Json { get; } = json;
    }

    public class JsonDataSource
    {
        public string Name { get; set; } = "";
        public CustomJsonSource? JsonSource { get; set; }
        internal JObject? Data { get; private set; }

        public void Fill()
        {
            Data = string.IsNullOrEmpty(JsonSource?.Json) ? new JObject() : JObject.Parse(JsonSource.Json);
        }
    }
}

namespace DevExpress.Office.Utils
{
    public static class Units
    {
        public static float InchesToPointsF(float inches) => inches * 72f;
    }
}
