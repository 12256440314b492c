// Stand-in for DevExpress Reporting's report model (DevExpress.XtraReports.*): not DevExpress.
// A report is a tree of bands and controls with parameters, a JSON data source and localization
// items; Layout.cs saves and loads it as XML, Document.cs lays it out into pages and exports them.
using System.Collections.ObjectModel;
using System.Drawing;
using DevExpress.Drawing;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraReports.Localization;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI.CrossTab;

namespace DevExpress.XtraReports.UI
{
    public class XRControl
    {
        public string Name { get; set; } = "";
        public string Text { get; set; } = "";
        public Color ForeColor { get; set; }
        public float WidthF { get; set; }
        public int Width { get => (int)WidthF; set => WidthF = value; }
        public PointF LocationF { get; set; }
        public SizeF SizeF { get; set; }
        public DXFont? Font { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public XRControlCollection Controls { get; } = new();
        public ExpressionBindingCollection ExpressionBindings { get; } = new();

        /// <summary>
        /// The controls (and bands) below this one, depth first.
        /// </summary>
        protected internal virtual IEnumerable<XRControl> Children => Controls;

        public IEnumerable<T> AllControls<T>() where T : XRControl =>
            Children.SelectMany(c => c.AllControls<XRControl>().Prepend(c)).OfType<T>().ToList();
    }

    public class XRControlCollection : Collection<XRControl>
    {
    }

    public class ExpressionBinding
    {
        public ExpressionBinding(string propertyName, string expression)
        {
            PropertyName = propertyName;
            Expression = expression;
        }

        public string PropertyName { get; }
        public string Expression { get; }
    }

    public class ExpressionBindingCollection : Collection<ExpressionBinding>
    {
    }

    public class XRLabel : XRControl
    {
        public bool AutoWidth { get; set; }
    }

    public class XRLine : XRControl
    {
        public float LineWidth { get; set; }
        public DXDashStyle LineStyle { get; set; }
        public LineDirection LineDirection { get; set; }
    }

    public enum LineDirection { Horizontal, Vertical }

    public class XRPageInfo : XRControl
    {
        public PageInfo PageInfo { get; set; }
        public string TextFormatString { get; set; } = "{0}";
    }

    public class XRPictureBox : XRControl
    {
        public ImageSource? ImageSource { get; set; }
        public string ImageUrl { get; set; } = "";
        public ImageSizeMode Sizing { get; set; }
        public bool UseImageResolution { get; set; }
    }

    public class XRChart : XRControl
    {
    }

    /// <summary>
    /// Laid out as a table: a header row with its fields, then one row per row of its data member.
    /// </summary>
    public class XRCrossTab : XRControl
    {
        public CrossTabPrintOptions PrintOptions { get; } = new();
        public CrossTabStyles CrossTabStyles { get; } = new();
        public object? DataSource { get; set; }
        public string DataMember { get; set; } = "";
        public Collection<CrossTabColumnField> ColumnFields { get; } = new();
        public Collection<CrossTabDataField> DataFields { get; } = new();
        public Collection<CrossTabRowField> RowFields { get; } = new();

        internal IEnumerable<string> FieldNames =>
            RowFields.Select(x => x.FieldName).Concat(ColumnFields.Select(x => x.FieldName)).Concat(DataFields.Select(x => x.FieldName));

        /// <summary>
        /// The table takes its columns from the fields, so there is nothing more to generate.
        /// </summary>
        public void GenerateLayout()
        {
        }
    }

    public class XRControlStyle
    {
        public string Name { get; set; } = "";
        public PaddingInfo Padding { get; set; }
        public BorderSide Borders { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public Color BackColor { get; set; }
    }

    public enum BandKind { TopMargin, BottomMargin, ReportHeader, Detail, DetailReport }

    public abstract class Band : XRControl
    {
        internal abstract BandKind Kind { get; }
    }

    public class TopMarginBand : Band
    {
        internal override BandKind Kind => BandKind.TopMargin;
    }

    public class BottomMarginBand : Band
    {
        internal override BandKind Kind => BandKind.BottomMargin;
    }

    public class ReportHeaderBand : Band
    {
        internal override BandKind Kind => BandKind.ReportHeader;
    }

    public class DetailBand : Band
    {
        internal override BandKind Kind => BandKind.Detail;
    }

    /// <summary>
    /// Repeats its detail bands once per row of DataMember, read from its DataSource, or from the
    /// report's when it has none.
    /// </summary>
    public class DetailReportBand : Band
    {
        internal override BandKind Kind => BandKind.DetailReport;
        public object? DataSource { get; set; }
        public string DataMember { get; set; } = "";
    }

    public class BandCollection : Collection<Band>
    {
        public Band? this[BandKind kind] => this.FirstOrDefault(x => x.Kind == kind);

        public Band? GetBandByType(Type type) => this.FirstOrDefault(x => x.GetType() == type);

        /// <summary>
        /// A band already in the collection is not added twice.
        /// </summary>
        protected override void InsertItem(int index, Band item)
        {
            if (!Contains(item))
            {
                base.InsertItem(index, item);
            }
        }
    }

    public class XtraReport : XRControl, IDisposable
    {
        internal bool DocumentCreated;

        public XtraReport()
        {
            PrintingSystem = new PrintingSystemBase(this);
        }

        public string DisplayName { get; set; } = "";
        public object? DataSource { get; set; }
        public string DataMember { get; set; } = "";
        public DXMargins? Margins { get; set; }
        public VerticalContentSplitting VerticalContentSplitting { get; set; }
        public HorizontalContentSplitting HorizontalContentSplitting { get; set; }
        public BandCollection Bands { get; } = new();
        public ParameterCollection Parameters { get; } = new();
        public LocalizationItemCollection LocalizationItems { get; } = new();
        public PageList Pages { get; } = new();
        public ExportOptions ExportOptions { get; } = new();
        public PrintingSystemBase PrintingSystem { get; }

        protected internal override IEnumerable<XRControl> Children => Bands;

        public static XtraReport FromXmlStream(Stream stream, bool loadState)
        {
            var report = new XtraReport();
            stream.Position = 0;
            report.LoadLayout(stream);
            return report;
        }

        public void SaveLayoutToXml(Stream stream) => Layout.Save(this, stream);

        public void LoadLayout(Stream stream) => Layout.Load(this, stream);

        /// <summary>
        /// Lays the report out into Pages (Document.cs).
        /// </summary>
        public void CreateDocument()
        {
            Pages.Clear();
            Pages.AddRange(DocumentBuilder.Build(this));
            DocumentCreated = true;
        }

        public void ModifyDocument(Action<IDocumentModifier> callback)
        {
            DocumentCreated = true;
            callback(new DocumentModifier(Pages));
        }

        /// <summary>
        /// Sets the Text of each named control (or of the report) to its item for the culture.
        /// </summary>
        public void ApplyLocalization(string culture)
        {
            var controls = AllControls<XRControl>().Prepend(this).ToList();
            // Only items for the Text property are applied here, whereas DevExpress also applies
            // localized values of other localizable properties, such as sizes and locations.
            foreach (var item in LocalizationItems.Where(x => string.Equals(x.Culture, culture, StringComparison.OrdinalIgnoreCase) && x.PropertyName == "Text"))
            {
                foreach (var control in controls.Where(x => x.Name == item.Component))
                {
                    control.Text = item.Value;
                }
            }
        }

        internal void EnsureDocument()
        {
            if (!DocumentCreated)
            {
                CreateDocument();
            }
        }

        public void ExportToPdf(string path) => Export(path, ExportToPdf);
        public void ExportToPdf(Stream stream) => ExportToPdf(stream, null);
        /// <summary>
        /// The options are ignored here, whereas DevExpress applies the given PdfExportOptions to
        /// the output.
        /// </summary>
        public void ExportToPdf(Stream stream, PdfExportOptions? options) { EnsureDocument(); Exporters.Pdf(Pages, stream); }
        public void ExportToXls(string path) => Export(path, ExportToXls);
        public void ExportToXls(Stream stream) { EnsureDocument(); Exporters.Xls(Pages, stream); }
        public void ExportToXlsx(string path) => Export(path, stream => ExportToXlsx(stream, null));
        public void ExportToXlsx(Stream stream, XlsxExportOptions? options) { EnsureDocument(); Exporters.Xlsx(Pages, stream, options ?? ExportOptions.Xlsx); }
        public void ExportToCsv(string path) => Export(path, ExportToCsv);
        public void ExportToCsv(Stream stream) { EnsureDocument(); Exporters.Csv(Pages, stream); }
        public void ExportToHtml(string path) => Export(path, ExportToHtml);
        public void ExportToHtml(Stream stream) { EnsureDocument(); Exporters.Html(Pages, stream, DisplayName); }
        public void ExportToDocx(string path) => Export(path, ExportToDocx);
        public void ExportToDocx(Stream stream) { EnsureDocument(); Exporters.Docx(Pages, stream); }

        /// <summary>
        /// Writes the page that options.PageRange names (1-based; the first page when empty) as PNG.
        /// </summary>
        public void ExportToImage(string path, ImageExportOptions options) => Export(path, stream =>
        {
            EnsureDocument();
            // Only one page is written, always as PNG, and Format, Resolution, ExportMode and
            // PageBorderColor are ignored, whereas DevExpress honours them. A PageRange of 3
            // selects Pages[2]. A number past the last page writes an empty page, and a range that
            // is not a single number, such as 1-3, writes the first page.
            int page = int.TryParse(options.PageRange, out int number) ? number - 1 : 0;
            Exporters.Png(Pages.Count > page ? Pages[page] : new Page(), stream);
        });

        private static void Export(string path, Action<Stream> write)
        {
            using var stream = File.Create(path);
            write(stream);
        }

        /// <summary>
        /// This releases nothing, whereas disposing a DevExpress report also frees its printing
        /// system and generated document.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace DevExpress.XtraReports
{
    using DevExpress.XtraPrinting;
    using DevExpress.XtraReports.UI;

    public interface IDocumentModifier
    {
        void AddPages(IEnumerable<Page> pages);
    }

    internal class DocumentModifier(PageList pages) : IDocumentModifier
    {
        public void AddPages(IEnumerable<Page> added) => pages.AddRange(added.ToList());
    }

    public static class DataSourceManager
    {
        /// <summary>
        /// Puts newDataSource wherever the report or one of its bands and cross tabs used
        /// oldDataSource.
        /// </summary>
        public static void ReplaceDataSource(XtraReport report, object? oldDataSource, object? newDataSource, bool isPrimary = false)
        {
            if (report.DataSource == oldDataSource)
            {
                report.DataSource = newDataSource;
            }
            foreach (var band in report.AllControls<DetailReportBand>().Where(x => x.DataSource == oldDataSource))
            {
                band.DataSource = newDataSource;
            }
            foreach (var crossTab in report.AllControls<XRCrossTab>().Where(x => x.DataSource == oldDataSource))
            {
                crossTab.DataSource = newDataSource;
            }
        }
    }
}

namespace DevExpress.XtraReports.Localization
{
    public class LocalizationItem(string component, string culture, string propertyName, string value)
    {
        public string Component { get; } = component;
        public string Culture { get; } = culture;
        public string PropertyName { get; } = propertyName;
        public string Value { get; } = value;
    }

    public class LocalizationItemCollection : Collection<LocalizationItem>
    {
    }
}

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter
    {
        public string Name { get; set; } = "";
        public object? Value { get; set; }
        public Type Type { get; set; } = typeof(string);
        public bool Visible { get; set; } = true;
    }

    public class ParameterCollection : Collection<Parameter>
    {
    }
}

namespace DevExpress.XtraReports.UI.CrossTab
{
    public class CrossTabColumnField { public string FieldName { get; set; } = ""; }
    public class CrossTabDataField { public string FieldName { get; set; } = ""; }
    public class CrossTabRowField { public string FieldName { get; set; } = ""; }

    public class CrossTabPrintOptions
    {
        public bool RepeatColumnHeaders { get; set; }
        public bool RepeatRowHeaders { get; set; }
    }

    public class CrossTabStyles
    {
        public DevExpress.XtraReports.UI.XRControlStyle? GeneralStyle { get; set; }
        public DevExpress.XtraReports.UI.XRControlStyle? DataAreaStyle { get; set; }
        public DevExpress.XtraReports.UI.XRControlStyle? TotalAreaStyle { get; set; }
        public DevExpress.XtraReports.UI.XRControlStyle? HeaderAreaStyle { get; set; }
    }
}
