/*
 * Serves report output over HTTP in three ways. Export loads a stored DevExpress layout, collects
 * the Tableau views of each linked workbook, sets the caller's token as a hidden "access" report
 * parameter, and fills picture boxes and bound controls through PreviewData. It then localizes the
 * report if asked and returns the rendered file as a JSON object holding a name and base64
 * content. Download fills a string dictionary from the request and passes it to the BIRT service,
 * which must add output keys to that same dictionary. It returns the resulting file, zipped when
 * there are several, and deletes the generated files afterwards. start-engine runs a stored job by
 * id.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using MeldaRo.Entities;
using MeldaRo.TableauEngine.Interface;
using TelreNix.DAC.Interface;
using MeldaRo.Entities.Tableau;
using MeldaRo.ReportEngine.Helpers;
using MeldaRo.ReportEngine.Birt.Service;
using DevExpress.XtraReports.UI;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using System.IO.Compression;
using MeldaRo.Entities.DbModels;
using Newtonsoft.Json;
using MeldaRo.Entities.Interface;

namespace MeldaRo.WebApi.Controllers;

[Route("[controller]")]
[ApiController]
public class ExportController : ControllerBase
{
    private ITableauFactoryService _tableauService;
    /// <summary>
    /// Two different IReportService types are held: this one supplies report records and storage
    /// configuration, while _birtReportService produces the output files.
    /// </summary>
    private TelreNix.DAC.Interface.IReportService _reportService;
    private IExportService _exportService;
    private readonly IWebHostEnvironment _webHostEnvironment;
    private readonly IConfiguration _config;
    private readonly MeldaRo.ReportEngine.Birt.Service.IReportService _birtReportService;
    private readonly IStorageService _storageService;
    private readonly ICustomLogger _logger;

    public ExportController(
        ITableauFactoryService tableauService,
        TelreNix.DAC.Interface.IReportService reportService,
        IWebHostEnvironment webHostEnvironment,
        IExportService exportService,
        IConfiguration config,
        MeldaRo.ReportEngine.Birt.Service.IReportService birtReportService,
        IStorageService storageService,
        ICustomLogger logger)
    {
        _tableauService = tableauService;
        _reportService = reportService;
        _webHostEnvironment = webHostEnvironment;
        _exportService = exportService;
        _config = config;
        _birtReportService = birtReportService;
        _storageService = storageService;
        _logger = logger;
    }

    /// <summary>
    /// Form-posted export of one stored report; reportId, access and format are required, and
    /// culture is optional.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Export(
        [FromForm]string reportId,
        [FromForm]string access,
        [FromForm]string format,
        [FromForm]string culture)
    {
        try
        {
            // The format check lowercases its input first, so "PDF" and "pdf" are both accepted,
            // while an unlisted value such as "txt" gets 400.
            string[] formats = new string[6] {
                "pdf",
                "xls",
                "xlsx",
                "csv",
                "docx",
                "ppt"
            };

            if (string.IsNullOrEmpty(reportId))
                throw new CustomExeption(400, "reportId is missing");
            if (string.IsNullOrEmpty(access))
                throw new CustomExeption(400, "token is missing");
            if (string.IsNullOrEmpty(format))
                throw new CustomExeption(400, "format is missing");

            if (!formats.Contains(format.ToLower())) 
                throw new CustomExeption(400, "supported formats pdf,xls,xlsx,csv,docx");

            var reportItem = _reportService.GetReportItem(reportId);
            if (reportItem == null)
                throw new CustomExeption(400, "No report found");

            Dictionary<string, string> imageColumns = new Dictionary<string, string>();
            var report = new XtraReport();
            // The stored layout bytes are deserialized into the report, and the stream is disposed
            // as soon as loading ends.
            byte[] reportBytes = reportItem.layout;
            using (MemoryStream stream = new MemoryStream(reportBytes))
            {
                report.LoadLayout(stream);
            }

            // workbook_id holds comma-separated ids that are not trimmed, so "a,b" makes two
            // Tableau calls, for "a" and "b".
            List<string> workbookIds = reportItem.workbook_id.Split(",").ToList();
            foreach (string workbookId in workbookIds)
            {
                // Each workbook is fetched with the report's site id and the caller's token; one
                // missing workbook aborts the whole export with 404.
                WorkbookTsResponse result = await _tableauService.WorkbookViews(workbookId, reportItem.site_id, access);
                if (result != null)
                {           
                    foreach (View view in result.Workbook.Views.View)
                    {    
                        // Keys take the form "WorkbookName_ViewName" and map to view ids.
                        // Dictionary.Add throws on a repeated key, for example when the same
                        // workbook id appears twice.
                        imageColumns.Add($"{result.Workbook.Name}_{view.Name}", view.Id);
                    }
                }
                else
                {
                    throw new CustomExeption(StatusCodes.Status404NotFound, "Workbook Not Found");
                }
            }
            // PreviewData shares the Tableau service, so its image and data loads go through the
            // same client as the workbook lookups.
            var previewData = new PreviewData(_tableauService);
            
            // Removes the first existing "access" parameter so that the one added next does not
            // sit beside a stored copy; the break stops after one removal, since RemoveAt shifts
            // the remaining indexes.
            for (int i = 0; i < report.Parameters.Count; i++)
            {            
                if (report.Parameters[i].Name == "access")
                {        
                    report.Parameters.RemoveAt(i);           
                    break;
                }
            }

            // The caller's token becomes a hidden string parameter, and the parameter collection
            // that holds it is passed to both data loaders below.
            report.Parameters.Add(new()
            {
                Name = "access",
                Value = access,
                Type = typeof(string),
                Visible = false
            });

            var parameters = report.Parameters;
            
            #region Image Report
            
            // imageColumns is always set at this point, so images load only when the report has a
            // picture box and at least one picture box has expression bindings.
            if (imageColumns != null && 
                report.AllControls<XRPictureBox>().ToList().Count > 0)
            {
                if (report.AllControls<XRPictureBox>().ToList().Where(x=>x.ExpressionBindings.Count>0).ToList().Count > 0)
                {
                await previewData.LoadPictureBoxAsync(report, parameters, imageColumns, string.Empty);

                }
            }

            #endregion

            // Set when any control other than a picture box has expression bindings, or when the
            // report contains a chart. The type test is exact, so only controls whose type is
            // exactly XRPictureBox are skipped.
            bool bindingsExists = false;

            report.AllControls<XRControl>().Where(x => x.GetType() != typeof(XRPictureBox)).ToList().ForEach(x =>
            {
                if (x.ExpressionBindings.Count > 0 || x.GetType() == typeof(XRChart))
                {
                    bindingsExists = true;
                }
            });

            if (bindingsExists)
            {
                // The loaded data maps names to JSON arrays. It is serialized into one JSON
                // document, filled into a JsonDataSource and swapped in for the report's current
                // data source. With no entries, the layout's own data source stays.
                Dictionary<string, Newtonsoft.Json.Linq.JArray> data = await previewData.LoadReportDataAsyncV3(parameters, string.Empty);
                if (data.Count > 0)
                {
                    DevExpress.DataAccess.Json.JsonDataSource dataSource = new DevExpress.DataAccess.Json.JsonDataSource();
                    dataSource.JsonSource = new DevExpress.DataAccess.Json.CustomJsonSource(JsonConvert.SerializeObject(data));
                    
                    dataSource.Fill();
                    DevExpress.XtraReports.DataSourceManager.ReplaceDataSource(report, report.DataSource, dataSource, false);
                }
            }

            #region Report Localization

            // Localization is applied only when a culture was sent; otherwise the layout's texts
            // are used as stored.
            if (!string.IsNullOrEmpty(culture))
            {
                report.ApplyLocalization(culture);
            }

            #endregion Report Localization

            // One memory stream serves every format case, and each case returns before another
            // could write to it.
            using var ms = new MemoryStream();
            string base64String = string.Empty;
            byte[] binaryDoc;
            switch (format.ToLower())
            {
                // Each case returns { name, content }, where content is the base64 of the exported
                // bytes; a report named "Sales" exported as pdf is returned as "Sales.pdf".
                case "pdf":
                    report.ExportToPdf(ms);
                    binaryDoc = ms.ToArray();
                    base64String = Convert.ToBase64String(binaryDoc);
                    var reports = new
                    {
                        name = reportItem.name + ".pdf",
                        content = base64String
                    };
                    return Ok(reports);

                case "csv":
                    report.ExportToCsv(ms);
                    binaryDoc = ms.ToArray();
                    base64String = Convert.ToBase64String(binaryDoc);
                    var csvResult = new
                    {
                        name = reportItem.name + ".csv",
                        content = base64String
                    };
                    return Ok(csvResult);

                case "xls":
                    report.ExportToXls(ms);
                    binaryDoc = ms.ToArray();
                    base64String = Convert.ToBase64String(binaryDoc);
                    var excel = new
                    {
                        name = reportItem.name + ".xls",
                        content = base64String
                        };
                    return Ok(excel);

                case "xlsx":
                    // The xlsx case does not use the shared stream; CustomExcelExport returns the
                    // bytes directly from the report.
                    var xlsxResult = new CustomExcelExport();
                    binaryDoc = xlsxResult.ExportToExcel(report);
                    Console.WriteLine("Code Reached Inside Xlsx Method Custom");
                    base64String = Convert.ToBase64String(binaryDoc);
                    var xlsx = new
                    {
                        name = reportItem.name + ".xlsx",
                        content = base64String
                    };
                    return Ok(xlsx);

                case "html":
                    report.ExportToHtml(ms);
                    binaryDoc = ms.ToArray();
                    base64String = Convert.ToBase64String(binaryDoc);
                    var html = new
                    {
                        name = reportItem.name + ".html",
                        content = base64String
                    };
                    return Ok(html);

                case "docx":
                    report.ExportToDocx(ms);
                    binaryDoc = ms.ToArray();
                    base64String = Convert.ToBase64String(binaryDoc);
                    var docx = new
                    {
                        name = reportItem.name + ".docx",
                        content = base64String
                    };
                    return Ok(docx);

                case "ppt":
                    report.ExportToPdf(ms);
                    // The PowerPoint bytes come from CustomPPTExport, which is given the report
                    // and its id as a string.
                    var pptResult = new CustomPPTExport();
                    binaryDoc = pptResult.GetPPTBytes(report, reportItem.id.ToString());
                    base64String = Convert.ToBase64String(binaryDoc);
                    var ppt = new
                    {
                        name = reportItem.name + ".ppt",
                        content = base64String
                    };
                    return Ok(ppt);

                default:
                   throw new CustomExeption(StatusCodes.Status404NotFound, "format not found");
            }
            
        }
        catch (Exception)
        {
            throw;
        }
    }


    /// <summary>
    /// JSON-posted on-demand generation of a report found by name. It returns the generated file,
    /// or a zip when the request marks a multi-report.
    /// </summary>
    [HttpPost]
    [Route("Download")]
    public IActionResult Download([FromBody] ReportRequest reportRequest)
    {
        // Declared outside the try block so that the finally block can find the generated file
        // paths even when generation fails partway.
        Dictionary<string, string> reportsParams = null;
        string folderPath = string.Empty;
        try
        {
            DxReports reportItem = _reportService.GetReportItemByName(reportRequest.ReportName);
            if (reportItem == null)
                throw new CustomExeption(400, "Report Not Found");
            
            // The storage configuration supplies ReportsOutputPath, which is the root folder for
            // the generated files read back below.
            StorageConfig storageConfigDetails = _reportService.GetStorageConfig();

            List<FileInfo> filesToAdd = null;

            Console.WriteLine($"Download On demand Report: {reportRequest}");
            Console.WriteLine("----------------------------*---------------------------");
            string jsonDataString = reportRequest.JsonData;
            Console.WriteLine("JSONData : " + jsonDataString);
            Console.WriteLine("DataSourceSheet : " + reportRequest.DataSourceSheet);

            string filterString = reportRequest.FilterString;
            Console.WriteLine("filterString : " + filterString);


            String expectedContentUrlString = reportRequest.ContentUrl;
            Console.WriteLine("expectedContentUrlString : " + expectedContentUrlString);


            string timeStamp = reportRequest.TimeStamp;
            // Length is read on TimeStamp, FilterData, ParameterData and SiteName, so a null value
            // in any of them throws NullReferenceException, which the general catch turns into a
            // 500.
            Console.WriteLine($"timeStamp : {timeStamp.Length}");

            string expectedFilterData = reportRequest.FilterData;
            Console.WriteLine($"FilterData.length : {expectedFilterData.Length}");


            String expectedParameterData = reportRequest.ParameterData;
            Console.WriteLine($"ParameterData.length : {expectedParameterData.Length}");

            string siteName = reportRequest.SiteName;
            Console.WriteLine("SiteName : " + siteName);
            Console.WriteLine($"SiteName.length : {siteName.Length}");
            Console.WriteLine("=============================");
            // The request's OutputFormat replaces this default, and it must be non-null for the
            // upper-casing in the CSVD check below.
            string selectedOutType = "PDF";

            selectedOutType = reportRequest.OutputFormat;
            Console.WriteLine("Output Format: " + selectedOutType);

            bool isDynamicCSV = selectedOutType.ToUpper() == "CSVD";

            Console.WriteLine($"Dynamic CSV: {isDynamicCSV}");
            string selectedColumns = reportRequest.SelectedColumns;
            // Counts entries separated by semicolons; "a;b;c" gives 3, while an empty string still
            // gives 1 because Split returns one empty element.
            int imageCount = expectedContentUrlString.Split(";").Length;
            Console.WriteLine($"imageCount : {imageCount}");

            Console.WriteLine($"ImageUrlString.length() : {expectedContentUrlString.Length}");

            // This dictionary is the only input to the BIRT service. Most values are copied raw
            // from the request, while CONFIGID "-1", ROWCOUNT and PAGECOUNT "0" and FILTERBYSTATUS
            // "false" are fixed. The delimiter defaults to "," and the custom name to an empty
            // string. customTimestampEnabled is filled only when a custom name is given.
            // WorkbookUrl entries are joined with ", ", so ["u1","u2"] becomes "u1, u2".
            reportsParams = new Dictionary<string, string>
            {
                { ReportConstants.SERVER, reportRequest.BaseUrl },
                { ReportConstants.APIVERSION, reportRequest.ApiVersion },
                { ReportConstants.SITE_NAME, reportRequest.SiteName },
                { ReportConstants.ASUSER, reportRequest.UserName },
                { ReportConstants.CLIENT_OFFSET, reportRequest.ClientOffset },
                { ReportConstants.FILTERDATA, reportRequest.FilterData },
                { ReportConstants.FILTER_MAP, reportRequest.FilterString },
                { ReportConstants.PARAMETERDATA, reportRequest.ParameterData },
                { ReportConstants.VIEWURL, reportRequest.Sheets },
                { ReportConstants.EXPORTTYPE, reportRequest.OutputFormat },
                { ReportConstants.SAVEDREPORTNAME, reportRequest.ReportName },
                { ReportConstants.REPORTNAME, reportRequest.ReportName },
                { ReportConstants.SELECTED_COLUMNS, selectedColumns },
                { "transposeData", (reportRequest.TransposeData).ToString() },
                { ReportConstants.CONFIGID, "-1" },
                { ReportConstants.ROWCOUNT, "0" },
                { ReportConstants.PAGECOUNT, "0" },
                { "tabConfigId", reportRequest.TabConfigId },
                { ReportConstants.WORKBOOKURL, string.Join(", ", reportRequest.WorkbookUrl) },
                { "dataSourceSheet", reportRequest.DataSourceSheet },
                {"dataSourceDashboard", reportRequest.DataSourceDashboard },
                { ReportConstants.FILTERBYSTATUS, "false" },
                {ReportConstants.CREATIONSTATUS,ReportConstants.TRUE},
                {"dynamicCsvOutputDelimiter",reportRequest.DynamicCsvOutputDelimiter ?? ","},
                {"customReportName",reportRequest.CustomReportName ?? ""},
                {"customTimestampEnabled",(reportRequest.CustomReportName != null)?reportRequest.EnableTimeStamp.ToString():""},
                { "dateFormat", reportRequest.DateFormat },
                { "generateTxtEnabled", (reportRequest.GenerateTxtEnabled).ToString()},
                { ReportConstants.USERTOKEN, reportRequest.access },
                { ReportConstants.SITEID, reportItem.site_id },
                { ReportConstants.CULTURE, reportRequest.culture }
            };
            Console.WriteLine("generateTxtEnabled :: " +reportsParams["generateTxtEnabled"]);
            // Image flags are added only when ContentUrl is non-empty; otherwise the dictionary
            // has no IMAGES or IMAGEURL key.
            if (!string.IsNullOrEmpty(expectedContentUrlString))
            {
                string baseURL = reportRequest.BaseUrl;
                Console.WriteLine("baseURL : " + baseURL);
                reportsParams.Add(ReportConstants.IMAGES, "true");
                reportsParams.Add(ReportConstants.IMAGEURL, reportRequest.ContentUrl);
            }

            // Boolean flags are stored through ToString as "True" or "False", which is why later
            // checks lowercase them before comparing with "true". Filter lists are serialized to
            // JSON, or left null when absent.
            reportsParams.Add(ReportConstants.IS_MULTI_REPORT, reportRequest.MultiReport.ToString());
            reportsParams.Add(ReportConstants.MULTI_REPORT_DATA, (reportRequest.MultiReportData != null) ? JsonConvert.SerializeObject(reportRequest.MultiReportData.Filters.List) : null);
            reportsParams.Add(ReportConstants.IS_PAGINATED_REPORT, reportRequest.IsPaginatedReport.ToString());
            reportsParams.Add(ReportConstants.PAGINATED_REPORT_DATA, (reportRequest.PaginatedReportData != null) ? JsonConvert.SerializeObject(reportRequest.PaginatedReportData.Filters.List) : null);

            // After this call the code reads FOLDERPATH, FILE_LIST, ZIPREPORTNAME and "filePath",
            // which are never set here. Generation must therefore add them to this same
            // dictionary, and a missing one throws KeyNotFoundException, which becomes a 500.
            _birtReportService.generateOnDemandReport(reportsParams);

            string exportType = reportsParams[ReportConstants.EXPORTTYPE];
            string savedReportName = reportsParams[ReportConstants.SAVEDREPORTNAME];
            Console.WriteLine("saved Report Name in controller: " + savedReportName);
            // The output root and the generated sub-folder are joined by plain concatenation, not
            // Path.Combine, so any separator must already be in one of the two values.
            folderPath = storageConfigDetails.ReportsOutputPath + reportsParams[ReportConstants.FOLDERPATH];
            Console.WriteLine($"Final params selectedOutType: {exportType}, savedReportName: {savedReportName}, \nfolderPath: {folderPath}");
            Console.WriteLine("Output Format: " + selectedOutType);

            if (reportsParams.ContainsKey(ReportConstants.IS_MULTI_REPORT) && reportsParams[ReportConstants.IS_MULTI_REPORT].ToLower() == "true")
            {
                // FILE_LIST is cut at its last comma, so "a.pdf,b.pdf," becomes "a.pdf,b.pdf". A
                // list with no comma makes LastIndexOf return -1 and Substring throw.
                string report_file_list = reportsParams[ReportConstants.FILE_LIST].Substring(0, reportsParams[ReportConstants.FILE_LIST].LastIndexOf(","));
                string[] report_file_array = report_file_list.Split(',');
                filesToAdd = new List<FileInfo>();
                foreach (string file in report_file_array)
                {
                    var fileInfo = new FileInfo(file);
                    filesToAdd.Add(fileInfo);
                }

                // The zip is written into the output folder under ZIPREPORTNAME; ZipFile.Open in
                // Create mode throws if a file already exists at that path.
                string zipFilePath = Path.Combine(folderPath, $"{reportsParams[ReportConstants.ZIPREPORTNAME]}.zip");
                Console.WriteLine("zipFilePath: " + zipFilePath);

                using (ZipArchive archive = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
                {
                    // Each entry takes only the file's bare name, so two inputs with the same name
                    // in different folders would collide inside the archive.
                    foreach (var file in filesToAdd)
                        archive.CreateEntryFromFile(file.FullName, file.Name);
                }

                Console.WriteLine("Final filepath: " + zipFilePath);
                var zipFile = new FileInfo(zipFilePath);
                string contentDisposition = $"attachment; filename={zipFile.Name}";
                Console.WriteLine("REPORT PATH ::: " + zipFilePath + ", " + contentDisposition);
                // The whole archive is read into memory before the finally block deletes it, so
                // the response never depends on the file still being on disk.
                byte[] bytes = System.IO.File.ReadAllBytes(zipFilePath ?? "");
                string base64String = Convert.ToBase64String(bytes);
                return Ok(new { name = zipFile.Name, content = base64String });
            }
            else
            {
                // A single report is read from the "filePath" key that generation added.
                var filepath = reportsParams["filePath"];
                Console.WriteLine("Final filepath: " + filepath);
                var file = new FileInfo(filepath);
                byte[] bytes = System.IO.File.ReadAllBytes(filepath ?? "");
                string base64String = Convert.ToBase64String(bytes);
                return Ok(new { name = file.Name, content = base64String });
            }
        }
        catch (CustomExeption e)
        {
            throw new CustomExeption(e.StatusCode, e.Message, e.Details, true);
        }
        catch (Exception e)
        {
            throw new CustomExeption(500, e.Message, e.StackTrace, true);
        }
        finally
        {
            // Runs on both success and failure. Every lookup is guarded with ContainsKey, since
            // generation may have stopped before adding its keys; an empty path fails File.Exists,
            // so nothing is deleted for it.
            if (reportsParams != null)
            {
                if (reportsParams.ContainsKey(ReportConstants.IS_MULTI_REPORT) && reportsParams[ReportConstants.IS_MULTI_REPORT].ToLower() == "true")
                {
                    // With FILE_LIST missing this yields "", which splits into one empty name that
                    // File.Exists rejects.
                    string report_file_list = reportsParams.ContainsKey(ReportConstants.FILE_LIST) ? reportsParams[ReportConstants.FILE_LIST].Substring(0, reportsParams[ReportConstants.FILE_LIST].LastIndexOf(",")) : "";
                    string[] report_file_array = report_file_list.Split(',');
                    string zipFilePath = reportsParams.ContainsKey(ReportConstants.ZIPREPORTNAME) ? Path.Combine(folderPath, $"{reportsParams[ReportConstants.ZIPREPORTNAME]}.zip") : "";
                    if (System.IO.File.Exists(zipFilePath))
                    {
                        System.IO.File.Delete(zipFilePath ?? "");
                    }
                    foreach (var file in report_file_array)
                    {
                        if (System.IO.File.Exists(file))
                        {
                            System.IO.File.Delete(file ?? "");
                        }
                    }
                }
                else if (reportsParams.ContainsKey("filePath"))
                {
                    var file = reportsParams["filePath"];
                    if (System.IO.File.Exists(file))
                    {
                        System.IO.File.Delete(file);
                    }
                }
            }
        }
    }

    /// <summary>
    /// GET trigger for a stored job. triggerType comes from the query string and may be null, and
    /// the response "Job Completed" is sent only after generateReport returns.
    /// </summary>
    [HttpGet]
    [Route("start-engine/{jobID}")]
    public IActionResult startReportEngine([FromRoute]string jobID, [FromQuery]string triggerType)
    {
        try
        {
            // An empty job id is refused with 400 before anything is logged or run.
            if (!string.IsNullOrEmpty(jobID))
            {
                _logger.Info("Requested for Job ID: " + jobID);
                _birtReportService.generateReport(jobID, triggerType);
                return Ok("Job Completed");
            }
            else
                throw new CustomExeption(400, "jobID not found");
        }
        catch { throw; }
    }
}
