/*
 * Builds a PowerPoint file by writing PresentationML by hand into Open XML SDK parts, one
 * full-slide picture per page image. AddPage only buffers the image bytes. SaveAs then creates the
 * presentation part, one slide master and one layout that link to each other, and a minimal theme.
 * It adds one slide per buffered page in the order added, and last writes the presentation XML
 * that lists those slides. All pages must be added before SaveAs. PowerPointGenerator does not use
 * this class; it forwards the report to CustomPPTExport.
 */
extern alias OpenXml;
using System.Drawing;
using System.Text;
using DevExpress.XtraReports.UI;
using OpenXml::DocumentFormat.OpenXml;
using OpenXml::DocumentFormat.OpenXml.Packaging;

namespace MeldaRo.ReportEngine.Helpers
{
    /// <summary>
    /// A PowerPoint presentation (Open XML) with one slide per page image, each picture filling
    /// its slide.
    /// </summary>
    public class CustomPresentation
    {
        /// <summary>
        /// Declares the a, r and p prefixes on each root element, so the fragments below can use
        /// drawingml, relationship and presentationml names.
        /// </summary>
        private const string Namespaces = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"";
        /// <summary>
        /// The group-shape header that every spTree needs before its shapes; the root takes id 1,
        /// so each slide's picture uses id 2.
        /// </summary>
        private const string EmptyTree = "<p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>";
        /// <summary>
        /// Open XML lengths are in English Metric Units; one point is 12700 EMU, so 720 points give
        /// 9144000.
        /// </summary>
        private const int EmuPerPoint = 12700;
        private readonly Size _size;
        /// <summary>
        /// Image bytes in the order added; this order becomes the slide order.
        /// </summary>
        private readonly List<byte[]> _pages = new();

        /// <summary>
        /// Slides of 720 x 540 points (10 x 7.5 inches).
        /// </summary>
        public CustomPresentation() : this(new Size(720, 540))
        {
        }

        /// <summary>
        /// Slides of the given size in points.
        /// </summary>
        public CustomPresentation(Size size)
        {
            _size = size;
        }

        /// <summary>
        /// Reads the PNG now, so the file may be deleted once this returns.
        /// </summary>
        public void AddPage(string imagePath)
        {
            _pages.Add(File.ReadAllBytes(imagePath));
        }

        public void SaveAs(string path)
        {
            // Slide size in EMU, cast to long before multiplying; the default 720 x 540 gives
            // 9144000 x 6858000.
            long cx = (long)_size.Width * EmuPerPoint, cy = (long)_size.Height * EmuPerPoint;
            // Disposing the document at the end of the method writes the parts to path.
            using var document = PresentationDocument.Create(path, PresentationDocumentType.Presentation);
            var presentation = document.AddPresentationPart();
            // Relationship ids are scoped to each part, so the master, the layout and each slide
            // can all use rId1 without clashing.
            var master = presentation.AddNewPart<SlideMasterPart>("rId1");
            var layout = master.AddNewPart<SlideLayoutPart>("rId1");
            // Links the layout back to its master, which a slide layout needs in order to name its
            // master.
            layout.AddPart(master, "rId1");
            Feed(master.AddNewPart<ThemePart>("rId2"), Theme());
            Feed(layout, $"<p:sldLayout {Namespaces}><p:cSld><p:spTree>{EmptyTree}</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>");
            // The sldLayoutId r:id must match the rId1 given to the layout part above; master and
            // layout ids come from the range starting at 2147483648 and must differ.
            Feed(master, $"<p:sldMaster {Namespaces}><p:cSld><p:spTree>{EmptyTree}</p:spTree></p:cSld>"
                + "<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>"
                + "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rId1\"/></p:sldLayoutIdLst></p:sldMaster>");

            // Gathers one sldId per slide for the presentation's sldIdLst, which is written after
            // the loop because each part's XML is fed only once.
            var slideIds = new StringBuilder();
            for (int i = 0; i < _pages.Count; i++)
            {
                // Slides start at rId10 so they never collide with the master's rId1 in the
                // presentation part; the third page gets rId12.
                var slide = presentation.AddNewPart<SlidePart>($"rId{i + 10}");
                slide.AddPart(layout, "rId1");
                // The image is rId2 of its slide, and the blip's r:embed below names that same id.
                slide.AddImagePart(ImagePartType.Png, "rId2").FeedData(new MemoryStream(_pages[i]));
                // The picture sits at offset 0,0 and is stretched to the full slide, so an image
                // with a different aspect ratio is distorted to fit.
                Feed(slide, $"<p:sld {Namespaces}><p:cSld><p:spTree>{EmptyTree}<p:pic><p:nvPicPr><p:cNvPr id=\"2\" name=\"Page {i + 1}\"/><p:cNvPicPr/><p:nvPr/></p:nvPicPr>"
                    + "<p:blipFill><a:blip r:embed=\"rId2\"/><a:stretch><a:fillRect/></a:stretch></p:blipFill>"
                    + $"<p:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{cx}\" cy=\"{cy}\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr></p:pic>"
                    + "</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>");
                // Slide ids start at 256, the lowest value allowed, and pair with the relationship
                // ids; the first page becomes id 256 with rId10.
                slideIds.Append($"<p:sldId id=\"{256 + i}\" r:id=\"rId{i + 10}\"/>");
            }
            // Written last so that the slide list is complete; notesSz is fixed at 7.5 x 10
            // inches, portrait.
            Feed(presentation, $"<p:presentation {Namespaces}><p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rId1\"/></p:sldMasterIdLst>"
                + $"<p:sldIdLst>{slideIds}</p:sldIdLst><p:sldSz cx=\"{cx}\" cy=\"{cy}\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>");
        }

        private static void Feed(OpenXmlPart part, string xml)
        {
            // Prefixes the XML declaration and writes the whole part as UTF-8 in one call.
            part.FeedData(new MemoryStream(Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml)));
        }

        /// <summary>
        /// The smallest complete theme: black and white colours, Arial, plain fills and lines.
        /// </summary>
        private static string Theme()
        {
            static string Color(string name, string rgb) => $"<a:{name}><a:srgbClr val=\"{rgb}\"/></a:{name}>";
            // A theme's fill, line, effect and background style lists each need at least three
            // entries.
            static string Times(string xml) => string.Concat(Enumerable.Repeat(xml, 3));
            // phClr is the placeholder colour, replaced by the scheme colour of whatever uses the
            // style.
            string fill = "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>";
            string font = "<a:latin typeface=\"Arial\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/>";
            return "<a:theme xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" name=\"Plain\"><a:themeElements><a:clrScheme name=\"Plain\">"
                + Color("dk1", "000000") + Color("lt1", "FFFFFF") + Color("dk2", "000000") + Color("lt2", "FFFFFF")
                + string.Concat(Enumerable.Range(1, 6).Select(i => Color("accent" + i, "808080"))) + Color("hlink", "0000FF") + Color("folHlink", "800080")
                + $"</a:clrScheme><a:fontScheme name=\"Plain\"><a:majorFont>{font}</a:majorFont><a:minorFont>{font}</a:minorFont></a:fontScheme>"
                + $"<a:fmtScheme name=\"Plain\"><a:fillStyleLst>{Times(fill)}</a:fillStyleLst><a:lnStyleLst>{Times("<a:ln>" + fill + "</a:ln>")}</a:lnStyleLst>"
                + $"<a:effectStyleLst>{Times("<a:effectStyle><a:effectLst/></a:effectStyle>")}</a:effectStyleLst><a:bgFillStyleLst>{Times(fill)}</a:bgFillStyleLst></a:fmtScheme>"
                + "</a:themeElements></a:theme>";
        }
    }

    /// <summary>
    /// Writes a report's pages as a presentation, through CustomPPTExport.
    /// </summary>
    public class PowerPointGenerator
    {
        public void GeneratePowerPoint(XtraReport report, string reportName)
        {
            // Passes the report and name straight on; CustomPresentation is not used here.
            new CustomPPTExport().ExportToPowerPoint(report, reportName);
        }
    }
}
