// Stand-in for DevExpress Reporting's web host (report designer, document viewer and query
// builder controllers, the report storage, wizard and operation-logger extension points): not
// DevExpress. The routes DXXRD, DXXRDV and DXXQB answer JSON; they call the registered
// ReportStorageWebExtension, ReportWizardCustomizationService and
// WebDocumentViewerOperationLogger. An error reaches the client as {"error": message}.
using System.Collections.Concurrent;
using DevExpress.AspNetCore.Reporting.QueryBuilder.Native.Services;
using DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services;
using DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native.Services;
using DevExpress.DataAccess.Json;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Web.ClientControls;
using DevExpress.XtraReports.Web.Extensions;
using DevExpress.XtraReports.Web.ReportDesigner;
using DevExpress.XtraReports.Web.ReportDesigner.DataContracts;
using DevExpress.XtraReports.Web.ReportDesigner.Services;
using DevExpress.XtraReports.Web.WebDocumentViewer;
using DevExpress.XtraReports.Wizards;
using DevExpress.XtraReports.Wizards.CrossTab;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace DevExpress.XtraReports.Web.Extensions
{
    public class ReportStorageWebExtension
    {
        public virtual bool IsValidUrl(string url) => false;
        public virtual bool CanSetData(string url) => false;
        public virtual Task<byte[]> GetDataAsync(string url) => throw new FaultException("No report storage is registered");
        public virtual void SetData(XtraReport report, string url) => throw new FaultException("No report storage is registered");
        public virtual string SetNewData(XtraReport report, string defaultUrl) => throw new FaultException("No report storage is registered");
        public virtual Dictionary<string, string> GetUrls() => new();
    }
}

namespace DevExpress.XtraReports.Web.ClientControls
{
    public class FaultException(string message) : Exception(message)
    {
    }
}

namespace DevExpress.XtraReports.Web.ReportDesigner
{
    public interface IReportDesignerClientSideModelGenerator
    {
        Task<ReportDesignerModel> GetModelAsync(string reportUrl, Dictionary<string, object> requestContext);
    }

    public class ReportDesignerModel
    {
        public string ReportUrl { get; set; } = "";
        public string ReportLayout { get; set; } = "";
        public DataSourceSettings DataSourceSettings { get; } = new();
    }

    public class DataSourceSettings
    {
        public bool AllowAddDataSource { get; set; } = true;
        public bool AllowEditDataSource { get; set; } = true;
        public bool AllowRemoveDataSource { get; set; } = true;
    }

    /// <summary>
    /// Loads the report through the storage's GetDataAsync; the layout goes to the client as XML.
    /// </summary>
    internal class ReportDesignerClientSideModelGenerator(ReportStorageWebExtension storage) : IReportDesignerClientSideModelGenerator
    {
        public async Task<ReportDesignerModel> GetModelAsync(string reportUrl, Dictionary<string, object> requestContext) =>
            new() { ReportUrl = reportUrl, ReportLayout = System.Text.Encoding.UTF8.GetString(await storage.GetDataAsync(reportUrl)) };
    }
}

namespace DevExpress.XtraReports.Web.ReportDesigner.DataContracts
{
    public class CustomWizardData
    {
        public string ReportTemplateID { get; set; } = "";
    }

    public class ReportWizardTemplate
    {
        public string ID { get; set; } = "";
        public string Text { get; set; } = "";
        public string ImageClassName { get; set; } = "";
    }
}

namespace DevExpress.XtraReports.Web.ReportDesigner.Services
{
    public class ReportWizardTemplateCollection : System.Collections.ObjectModel.Collection<ReportWizardTemplate>
    {
    }

    /// <summary>
    /// The wizard's extension point. By default a wizard report is a blank report over the data.
    /// </summary>
    public class ReportWizardCustomizationService
    {
        /// <summary>
        /// DevExpress's default returns null, so its wizard builds the standard report. This stub's
        /// default returns the report it was handed instead: blank, but bound to the new data
        /// source and data member.
        /// </summary>
        public virtual XtraReport TryCreateCustomReport(XtraReportModel model, object dataSource, string dataMember, CustomWizardData customWizardData, XtraReport report)
        {
            DataSourceManager.ReplaceDataSource(report, report.DataSource, dataSource);
            report.DataMember = dataMember;
            return report;
        }

        public virtual Task<XtraReport> TryCreateCustomReportAsync(XtraReportModel model, object dataSource, string dataMember, CustomWizardData customWizardData, XtraReport report) =>
            Task.FromResult(TryCreateCustomReport(model, dataSource, dataMember, customWizardData, report));

        public virtual void CustomizeReportTypeList(ReportWizardTemplateCollection predefinedTypes)
        {
        }

        public virtual Task CustomizeReportTypeListAsync(ReportWizardTemplateCollection predefinedTypes)
        {
            CustomizeReportTypeList(predefinedTypes);
            return Task.CompletedTask;
        }

        public virtual void CustomizeReportOnFinish(XtraReport report)
        {
        }

        public virtual Task CustomizeReportOnFinishAsync(XtraReport report)
        {
            CustomizeReportOnFinish(report);
            return Task.CompletedTask;
        }
    }
}

namespace DevExpress.XtraReports.Wizards
{
    public class XtraReportModel
    {
        public HashSet<CrossTabFieldInfoBase> CrossTabFieldInfo { get; } = new();
    }
}

namespace DevExpress.XtraReports.Wizards.CrossTab
{
    public abstract class CrossTabFieldInfoBase
    {
        public string FieldName { get; set; } = "";
    }

    public class CrossTabColumnFieldInfo : CrossTabFieldInfoBase { }
    public class CrossTabDataFieldInfo : CrossTabFieldInfoBase { }
    public class CrossTabRowFieldInfo : CrossTabFieldInfoBase { }
}

namespace DevExpress.XtraReports.Web.WebDocumentViewer
{
    public class WebDocumentViewerOperationLogger
    {
        public virtual void ExportDocument(string documentId, string format, DevExpress.XtraPrinting.ExportOptions options, DevExpress.XtraPrinting.PrintingSystemBase printingSystem)
        {
        }
    }
}

namespace DevExpress.AspNetCore.Reporting
{
    /// <summary>
    /// Runs an action and turns an exception into {"error": message}: 400 for a FaultException,
    /// else 500.
    /// </summary>
    public abstract class ReportingControllerBase : Controller
    {
        protected async Task<IActionResult> Answer(Func<Task<object>> action)
        {
            try
            {
                var result = await action();
                return result as IActionResult ?? Json(result);
            }
            catch (Exception e)
            {
                return StatusCode(e is FaultException ? 400 : 500, new { error = e.Message });
            }
        }

        internal static XtraReport Load(byte[] layout)
        {
            var report = new XtraReport();
            report.LoadLayout(new MemoryStream(layout));
            return report;
        }

        internal static XtraReport Load(string layout) => Load(System.Text.Encoding.UTF8.GetBytes(layout));
    }

    public static class ReportingServiceCollectionExtensions
    {
        /// <summary>
        /// The designer, viewer and query builder services. The application registers its
        /// ReportStorageWebExtension, and may register a ReportWizardCustomizationService and a
        /// WebDocumentViewerOperationLogger; the defaults are used where it does not.
        /// </summary>
        public static IServiceCollection AddDevExpressControls(this IServiceCollection services)
        {
            services.AddScoped<IReportDesignerMvcControllerService, ReportDesigner.Native.Services.ReportDesignerMvcControllerService>();
            services.AddScoped<IWebDocumentViewerMvcControllerService, WebDocumentViewer.Native.Services.WebDocumentViewerMvcControllerService>();
            services.AddScoped<IQueryBuilderMvcControllerService, QueryBuilder.Native.Services.QueryBuilderMvcControllerService>();
            services.AddScoped<IReportDesignerClientSideModelGenerator, ReportDesignerClientSideModelGenerator>();
            return services;
        }
    }
}

namespace DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services
{
    public interface IReportDesignerMvcControllerService
    {
        ReportStorageWebExtension Storage { get; }
        ReportWizardCustomizationService Wizard { get; }
    }

    internal class ReportDesignerMvcControllerService(ReportStorageWebExtension storage, IServiceProvider services) : IReportDesignerMvcControllerService
    {
        public ReportStorageWebExtension Storage { get; } = storage;
        public ReportWizardCustomizationService Wizard { get; } = services.GetService<ReportWizardCustomizationService>() ?? new();
    }
}

namespace DevExpress.AspNetCore.Reporting.ReportDesigner
{
    using DevExpress.AspNetCore.Reporting.ReportDesigner.Native.Services;

    /// <summary>
    /// The designer's endpoints: save a layout (XML text), save it under a new name, list the
    /// stored reports, the wizard's report types, and a new report from the wizard.
    /// </summary>
    [Route("DXXRD")]
    public abstract class ReportDesignerController(IReportDesignerMvcControllerService controllerService) : ReportingControllerBase
    {
        protected IActionResult DesignerModel(ReportDesignerModel model) => Json(model);

        [HttpPost("SaveReport")]
        public Task<IActionResult> SaveReport([FromForm] string reportUrl, [FromForm] string reportLayout) => Answer(() =>
        {
            controllerService.Storage.SetData(Load(reportLayout), reportUrl);
            return Task.FromResult<object>(new { reportUrl });
        });

        [HttpPost("SaveNewReport")]
        public Task<IActionResult> SaveNewReport([FromForm] string reportName, [FromForm] string reportLayout) => Answer(() =>
            Task.FromResult<object>(new { reportUrl = controllerService.Storage.SetNewData(Load(reportLayout), reportName) }));

        [HttpGet("GetUrls")]
        public Task<IActionResult> GetUrls() => Answer(() => Task.FromResult<object>(controllerService.Storage.GetUrls()));

        [HttpGet("GetReportTypes")]
        public Task<IActionResult> GetReportTypes() => Answer(async () =>
        {
            // The list starts empty here, so only the templates the customization service adds
            // come back. In DevExpress the collection arrives already holding the predefined
            // report types.
            var types = new ReportWizardTemplateCollection();
            await controllerService.Wizard.CustomizeReportTypeListAsync(types);
            return types;
        });

        /// <summary>
        /// Builds a wizard report of the template over the data source of the report at
        /// reportUrl; rowFields, columnFields and dataFields (comma separated) are the cross tab's.
        /// </summary>
        [HttpPost("CreateWizardReport")]
        public Task<IActionResult> CreateWizardReport([FromForm] string reportUrl, [FromForm] string reportTemplateId, [FromForm] string? dataMember,
            [FromForm] string? rowFields, [FromForm] string? columnFields, [FromForm] string? dataFields) => Answer(async () =>
        {
            var source = Load(await controllerService.Storage.GetDataAsync(reportUrl));
            var model = new XtraReportModel();
            void AddFields<T>(string? names) where T : CrossTabFieldInfoBase, new()
            {
                foreach (string name in (names ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    model.CrossTabFieldInfo.Add(new T { FieldName = name });
                }
            }
            AddFields<CrossTabRowFieldInfo>(rowFields);
            AddFields<CrossTabColumnFieldInfo>(columnFields);
            AddFields<CrossTabDataFieldInfo>(dataFields);
            var report = new XtraReport();
            foreach (var parameter in source.Parameters)
            {
                report.Parameters.Add(parameter);
            }
            report = await controllerService.Wizard.TryCreateCustomReportAsync(model, source.DataSource!, dataMember ?? "",
                new CustomWizardData { ReportTemplateID = reportTemplateId }, report);
            await controllerService.Wizard.CustomizeReportOnFinishAsync(report);
            var layout = new MemoryStream();
            report.SaveLayoutToXml(layout);
            return new { reportType = report.GetType().Name, reportLayout = System.Text.Encoding.UTF8.GetString(layout.ToArray()) };
        });
    }
}

namespace DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native.Services
{
    public interface IWebDocumentViewerMvcControllerService
    {
        ReportStorageWebExtension Storage { get; }
        WebDocumentViewerOperationLogger Logger { get; }
    }

    internal class WebDocumentViewerMvcControllerService(ReportStorageWebExtension storage, IServiceProvider services) : IWebDocumentViewerMvcControllerService
    {
        public ReportStorageWebExtension Storage { get; } = storage;
        public WebDocumentViewerOperationLogger Logger { get; } = services.GetService<WebDocumentViewerOperationLogger>() ?? new();
    }
}

namespace DevExpress.AspNetCore.Reporting.WebDocumentViewer
{
    using DevExpress.AspNetCore.Reporting.WebDocumentViewer.Native.Services;

    /// <summary>
    /// The viewer's endpoints: open a report URL into a document, export a document. Documents
    /// are kept in memory for the life of the process.
    /// </summary>
    [Route("DXXRDV")]
    public abstract class WebDocumentViewerController(IWebDocumentViewerMvcControllerService controllerService) : ReportingControllerBase
    {
        private static readonly ConcurrentDictionary<string, XtraReport> Documents = new();

        [HttpPost("OpenReport")]
        public Task<IActionResult> OpenReport([FromForm] string reportUrl) => Answer(async () =>
        {
            var report = Load(await controllerService.Storage.GetDataAsync(reportUrl));
            report.CreateDocument();
            string documentId = Guid.NewGuid().ToString("N");
            Documents[documentId] = report;
            return new { documentId, pageCount = report.Pages.Count };
        });

        /// <summary>
        /// The document in pdf, xlsx, xls, csv, html, docx, or image (a PNG of the first page),
        /// after the operation logger has seen the request.
        /// </summary>
        [HttpPost("ExportTo")]
        public Task<IActionResult> ExportTo([FromForm] string documentId, [FromForm] string format) => Answer(() =>
        {
            var report = Documents.TryGetValue(documentId, out var found) ? found : throw new FaultException("Document not found: " + documentId);
            controllerService.Logger.ExportDocument(documentId, format, report.ExportOptions, report.PrintingSystem);
            var output = new MemoryStream();
            string contentType = format switch
            {
                "pdf" => Run(() => report.ExportToPdf(output), "application/pdf"),
                "xlsx" or "xls" => Run(() => report.ExportToXlsx(output, null), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"),
                "csv" => Run(() => report.ExportToCsv(output), "text/csv"),
                "html" => Run(() => report.ExportToHtml(output), "text/html"),
                "docx" => Run(() => report.ExportToDocx(output), "application/vnd.openxmlformats-officedocument.wordprocessingml.document"),
                "image" => Run(() => Exporters.Png(report.Pages.FirstOrDefault() ?? new(), output), "image/png"),
                _ => throw new FaultException("Unknown format: " + format)
            };
            return Task.FromResult<object>(File(output.ToArray(), contentType, "report." + (format == "image" ? "png" : format)));
        });

        private static string Run(Action export, string contentType)
        {
            export();
            return contentType;
        }
    }
}

namespace DevExpress.AspNetCore.Reporting.QueryBuilder.Native.Services
{
    public interface IQueryBuilderMvcControllerService
    {
        ReportStorageWebExtension Storage { get; }
    }

    internal class QueryBuilderMvcControllerService(ReportStorageWebExtension storage) : IQueryBuilderMvcControllerService
    {
        public ReportStorageWebExtension Storage { get; } = storage;
    }
}

namespace DevExpress.AspNetCore.Reporting.QueryBuilder
{
    using DevExpress.AspNetCore.Reporting.QueryBuilder.Native.Services;

    /// <summary>
    /// The query builder's endpoint: the data members of a report's JSON data source, each with
    /// the fields of its first row.
    /// </summary>
    [Route("DXXQB")]
    public abstract class QueryBuilderController(IQueryBuilderMvcControllerService controllerService) : ReportingControllerBase
    {
        [HttpPost("GetFields")]
        public Task<IActionResult> GetFields([FromForm] string reportUrl) => Answer(async () =>
        {
            var report = Load(await controllerService.Storage.GetDataAsync(reportUrl));
            var data = (report.DataSource as JsonDataSource)?.Data ?? new();
            return data.Properties().ToDictionary(p => p.Name,
                p => ((p.Value as Newtonsoft.Json.Linq.JArray)?.FirstOrDefault() as Newtonsoft.Json.Linq.JObject)?.Properties().Select(f => f.Name).ToList() ?? []);
        });
    }
}
