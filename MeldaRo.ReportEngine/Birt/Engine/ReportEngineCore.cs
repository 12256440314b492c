/*
 * Builds reports from a stored layout, fills them with JSON data pulled per workbook view, exports
 * them to a file, and for scheduled runs can zip, encrypt and upload the result over SFTP.
 * GenerateMainReport loads the layout record, has FinalJsonData map each view's JSON to a named
 * dataset and register its image binding key, adds filter and parameter datasets, and swaps in a
 * new JsonDataSource before export. ExportReport then handles the file by storage environment and
 * records the outcome in the same data dictionary the caller passed in. GetFolderPath sets the
 * outputPath field that GetTempFolderPath later reads, so it must run first. A static timestamp
 * shared by all instances keeps zip names unique.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Drawing2D;
using System.Linq;
using DevExpress.XtraReports.UI;
using DevExpress.DataAccess.Json;
using DevExpress.XtraReports;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Drawing;
using MeldaRo.ReportEngine.Birt.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MeldaRo.Entities;
using MeldaRo.Entities.DbModels;
using MeldaRo.TableauEngine.Interface;
using TelreNix.DAC.Interface;
using System.IO;
using System.Runtime.InteropServices;
using MeldaRo.Entities.Tableau;
using System.Security.Cryptography;
using Ionic.Zip;
using System.Threading;
using MeldaRo.ReportEngine.Birt.Service;
namespace MeldaRo.ReportEngine.Birt.Engine
{
    /// <summary>
    /// Report engine behind IReportEngineCore. The caller's data dictionary is both input and
    /// output: keys such as CREATIONSTATUS, DELIVERYSTATUS, filePath and reportSize are written
    /// back into it.
    /// </summary>
    public class ReportEngineCore : IReportEngineCore
    {
        /// <summary>
        /// Set from the storage config each time GetFolderPath runs, and read by GetTempFolderPath.
        /// Until then it is empty, and the temp folder resolves to a relative "Internal" directory.
        /// </summary>
        string outputPath = String.Empty;
        private IStorageEnvironmentType _storageEnvironmentType;
        private ITableauFactoryService _tableauFactoryService;
        private TelreNix.DAC.Interface.IReportService _dBReportService;
        /// <summary>
        /// Files to remove after each export. DeleteUsedFiles deletes them, except names starting
        /// with "jackson", and then clears the list.
        /// </summary>
        private List<string> currentEngineFiles = new List<string>();
        private IStorageService _storageService;
        private ICryptoOperations _cryptoOperations;
        /// <summary>
        /// Last value handed out by UniqueCurrentTimeMS. It is static, so every instance and thread
        /// shares one increasing sequence.
        /// </summary>
        private static long lastTimeStamp = 0;
        /// <summary>
        /// Only stores the injected services; the report, storage config and workbook lookups all
        /// happen per call.
        /// </summary>
        public ReportEngineCore(IStorageEnvironmentType storageEnvironmentType, TelreNix.DAC.Interface.IReportService dBReportService, ITableauFactoryService tableauFactoryService, IStorageService storageService, ICryptoOperations cryptoOperations)
        {
            _storageEnvironmentType = storageEnvironmentType;
            _dBReportService = dBReportService;
            _tableauFactoryService = tableauFactoryService;
            _storageService = storageService;
            _cryptoOperations = cryptoOperations;
            
        }

        /// <summary>
        /// Multi-entry variant. Each tuple entry is rendered from the same layout with its own JSON
        /// (Item2) and images (Item3), and its pages are appended to one combined report that is
        /// exported once. Item1 is not read here.
        /// </summary>
        public void GenerateMainReport(string reportName, OutputType output,
            Dictionary<string, string> data,
            List<(int, Dictionary<string, string>, Dictionary<string, string>)> tuple,
            string commentsData)
        {
            // An empty list does nothing: no file is written and no status keys are set in data.
            if (tuple.Count > 0)
            {
                //Provided by the user i.e if the request type is schedule or not
                Boolean onDemand = false;
                try
                {
                    // The empty main report gets a document generated first, so ModifyDocument has
                    // a page collection to append each entry's pages to.
                    XtraReport mainReport = new XtraReport();
                    mainReport.CreateDocument();
                    // The layout record is fetched once and reused for every entry. A missing
                    // record becomes BadRequest, which the CustomExeption catch rethrows with the
                    // same status.
                    DxReports item = _dBReportService.GetReportItemByName(reportName);
                    if (item == null)
                    {
                        throw new CustomExeption((int)System.Net.HttpStatusCode.BadRequest, "Report Information not found");
                    }

                    foreach (var reportData in tuple)
                    {
                        Dictionary<string, string> jsonData = reportData.Item2;
                        Dictionary<string, string> imageData = reportData.Item3;
                        Dictionary<string, string> ImageColumns = new Dictionary<string, string>();
                        // A fresh report is loaded from the same layout bytes for each entry, so
                        // data source and image changes from one entry do not carry into the next.
                        XtraReport report = new XtraReport();

                        using (var memStream = new MemoryStream(item.layout))
                        {
                            report.LoadLayout(memStream);
                        }

                        Boolean bindingsExists = false;
                        // Picture boxes are left out of this test. A layout whose only bindings
                        // are on picture boxes counts as unbound, and that entry adds no pages.
                        report.AllControls<XRControl>().Where(x => x.GetType() != typeof(XRPictureBox))
                            .ToList().ForEach(x =>
                            {
                                if (x.ExpressionBindings.Count > 0 || x.GetType() == typeof(XRChart))
                                {
                                    bindingsExists = true;
                                }
                            });

                        if (bindingsExists)
                        {
                            // Besides returning the datasets, FinalJsonData fills ImageColumns,
                            // which the picture-box step below depends on.
                            Dictionary<string, JArray> finalJsonData = FinalJsonData(item, data, jsonData, ImageColumns);

                            // Both keys must be present in data, or the indexer throws
                            // KeyNotFoundException and the call ends as a 500 CustomExeption. A
                            // JSON value of "null" deserializes to null, which the checks below
                            // treat as no entries.
                            List<FilterList>? filterList = JsonConvert.DeserializeObject<List<FilterList>>(data[ReportConstants.FILTERDATA]);
                            List<ParameterDataList>? parameterList = JsonConvert.DeserializeObject<List<ParameterDataList>>(data[ReportConstants.PARAMETERDATA]);

                            JArray filterDataSet = new JArray();
                            JArray parameterDataSet = new JArray();
                            if (filterList != null && filterList.Count > 0)
                            {
                                foreach (var filter in filterList)
                                {
                                    // Example: a filter with Name "Region", isAllSelected true and
                                    // Value "East" becomes
                                    // {"filterString":"Region","filterValue":"ALL"}. With
                                    // isAllSelected false it becomes "East".
                                    Dictionary<string, string> filtervalue = new Dictionary<string, string>
                                    {
                                        { "filterString", filter.Name },
                                        { "filterValue", filter.isAllSelected == true ? "ALL" : filter.Value }
                                    };
                                    filterDataSet.Add(JObject.FromObject(filtervalue));
                                }
                            }

                                if (parameterList != null && parameterList.Count > 0)
                                {
                                    foreach (var parameter in parameterList)
                                    {
                                        Dictionary<string, string> parametervalue = new Dictionary<string, string>
                                        {
                                            { "parameterString", parameter.Name },
                                            { "parameterValue", parameter.Value }
                                        };
                                        parameterDataSet.Add(JObject.FromObject(parametervalue));
                                    }
                                }

                            // These keys have no underscore, so they cannot collide with the view
                            // keys from FinalJsonData, which are always "<workbook>_<view>".
                            finalJsonData.Add("FilterDataSet", filterDataSet);
                            finalJsonData.Add("ParameterDataSet", parameterDataSet);

                            // The whole dictionary is serialized as one JSON object whose
                            // top-level members are arrays; the layout's data members refer to
                            // those member names. Fill loads it before the source is swapped in
                            // for the layout's stored one.
                            var newDataSource = new JsonDataSource();
                            newDataSource.JsonSource = new CustomJsonSource(JsonConvert.SerializeObject(finalJsonData));
                            newDataSource.Fill();
                            DataSourceManager.ReplaceDataSource(report, report.DataSource, newDataSource);

                            if (report.AllControls<XRPictureBox>().ToList().Count > 0)
                            {
                                foreach (XRPictureBox pictureBox in report.AllControls<XRPictureBox>())
                                {
                                    // Only the first expression binding is checked. Its text must
                                    // exactly match the "[Images.<workbook>_<view>]" key built in
                                    // FinalJsonData. For example, "[Images.Sales_Region]" maps to
                                    // view id "v1", which is then looked up in imageData.
                                    if (pictureBox.ExpressionBindings.Count > 0 && ImageColumns.ContainsKey(pictureBox.ExpressionBindings[0].Expression))
                                    {
                                        string imageLoc = ImageColumns[pictureBox.ExpressionBindings[0].Expression];
                                        if (imageData.ContainsKey(imageLoc))
                                        {
                                            // Invalid Base64 throws FormatException, which
                                            // surfaces as a 500 CustomExeption.
                                            byte[] bytes = Convert.FromBase64String(imageData[imageLoc]);
                                            DevExpress.Drawing.DXImage image = ByteArrayToImage(bytes);
                                            pictureBox.ImageSource = new ImageSource(image);
                                            // The URL is cleared so the picture box renders the
                                            // decoded image set just above.
                                            pictureBox.ImageUrl = "";
                                        }
                                    }
                                }
                            }

                            // Rendering has to finish before the pages exist. They are appended to
                            // the main report in tuple order.
                            report.CreateDocument();
                            mainReport.ModifyDocument(x =>
                            {
                                x.AddPages(report.Pages);
                            });
                        }

                        // Read on each iteration from the same data dictionary, so every pass
                        // yields the same flag. A missing key or unparsable text leaves it false.
                        if (data.TryGetValue("isOnDemand", out var onDemandflag))
                        {
                            Boolean.TryParse(onDemandflag, out onDemand);
                        }
                    }

                        // Export options must be set before the Export* calls to take effect.
                        ExportOptions(mainReport);
                        string tempFilePath = String.Empty;

                        // Each case builds the path as GetFolderPath plus an extension, writes the
                        // file and then hands it to ExportReport. Example: output path "/reports",
                        // FOLDERPATH "team", SAVEDREPORTNAME "sales" and pdf give
                        // "/reports/team/sales.pdf". Word output uses the docx extension.
                        switch (output)
                        {
                            case OutputType.pdf:
                                tempFilePath = $"{GetFolderPath(data)}.{OutputType.pdf.ToString().ToLower()}";
                                Console.WriteLine("tempFilePath: " + tempFilePath);
                                mainReport.ExportToPdf(tempFilePath);
                                ExportReport(mainReport, data, onDemand, commentsData, tempFilePath, OutputType.pdf.ToString().ToLower());
                                break;
                            case OutputType.xls:
                                tempFilePath = $"{GetFolderPath(data)}.{OutputType.xls.ToString().ToLower()}";
                                mainReport.ExportToXls(tempFilePath);
                                ExportReport(mainReport, data, onDemand, commentsData, tempFilePath, OutputType.xls.ToString().ToLower());
                                break;
                            case OutputType.xlsx:
                                tempFilePath = $"{GetFolderPath(data)}.{OutputType.xlsx.ToString().ToLower()}";
                                mainReport.ExportToXlsx(tempFilePath);
                                Console.WriteLine("Code Reached Inside Xlsx Method Custom 1");
                                ExportReport(mainReport, data, onDemand, commentsData, tempFilePath, OutputType.xlsx.ToString().ToLower());
                                break;
                            case OutputType.csv:
                                tempFilePath = $"{GetFolderPath(data)}.{OutputType.csv.ToString().ToLower()}";
                                mainReport.ExportToCsv(tempFilePath);
                                ExportReport(mainReport, data, onDemand, commentsData, tempFilePath, OutputType.csv.ToString().ToLower());
                                break;
                            case OutputType.html:
                                tempFilePath = $"{GetFolderPath(data)}.{OutputType.html.ToString().ToLower()}";
                                mainReport.ExportToHtml(tempFilePath);
                                ExportReport(mainReport, data, onDemand, commentsData, tempFilePath, OutputType.html.ToString().ToLower());
                                break;
                            case OutputType.word:
                                tempFilePath = $"{GetFolderPath(data)}.docx";
                                mainReport.ExportToDocx(tempFilePath);
                                ExportReport(mainReport, data, onDemand, commentsData, tempFilePath, "docx");
                                break;
                            case OutputType.ppt:
                                break;
                            default:
                                Console.WriteLine("Output type not recognized: " + output.ToString());
                                throw new ArgumentNullException("Output type not recognized: " + output.ToString());
                        }
                }
                catch (CustomExeption exe)
                {
                    // Rethrown with only its status code and message, so a BadRequest or NotFound
                    // raised inside keeps its code instead of turning into a 500.
                    throw new CustomExeption(exe.StatusCode, exe.Message);
                }
                catch (Exception e)
                {
                    // Any other failure, such as a missing data key, bad JSON or an export I/O
                    // error, becomes a 500 that carries the stack trace.
                    throw new CustomExeption((int)System.Net.HttpStatusCode.InternalServerError, e.Message, e.StackTrace, true);
                }

                // Reached only when no exception was thrown.
                Console.WriteLine($"On Demand: {onDemand}");
            }
        }

        /// <summary>
        /// Single-report variant of the pipeline above. It also applies localization when a culture
        /// is given. Everything from the data source swap through export sits inside the bindings
        /// check, so a layout with no qualifying bindings produces no file and sets no status keys.
        /// </summary>
        public void GenerateMainReport(string reportName, OutputType output,
            Dictionary<string, string> data,
            Dictionary<string, string> jsonData,
            Dictionary<string, string> imageData,
            string commentsData)
        {

            //Provided by the user i.e if the request type is schedule or not
            Boolean onDemand = false;
            try
            {
                // Filled by FinalJsonData with binding expression to view id, then read by the
                // picture-box loop.
                Dictionary<string, string> ImageColumns = new Dictionary<string, string>();
                DxReports item = _dBReportService.GetReportItemByName(reportName);
                if (item == null)
                {
                    throw new CustomExeption((int)System.Net.HttpStatusCode.BadRequest, "Report Information not found");
                }



                XtraReport report = new XtraReport();

                using (var memStream = new MemoryStream(item.layout))
                {
                    report.LoadLayout(memStream);
                }

                Boolean bindingsExists = false;
                report.AllControls<XRControl>().Where(x => x.GetType() != typeof(XRPictureBox))
                    .ToList().ForEach(x =>
                    {
                        if (x.ExpressionBindings.Count > 0 || x.GetType() == typeof(XRChart))
                        {
                            bindingsExists = true;
                        }

                    });

                // From here on, the steps match the multi-entry variant, applied to a single
                // report.
                if (bindingsExists)
                {
                    Dictionary<string, JArray> finalJsonData = FinalJsonData(item, data, jsonData, ImageColumns);

                    List<FilterList>? filterList = JsonConvert.DeserializeObject<List<FilterList>>(data[ReportConstants.FILTERDATA]);
                    List<ParameterDataList>? parameterList = JsonConvert.DeserializeObject<List<ParameterDataList>>(data[ReportConstants.PARAMETERDATA]);

                    JArray filterDataSet = new JArray();
                    JArray parameterDataSet = new JArray();
                    if (filterList != null && filterList.Count > 0)
                    {
                        foreach (var filter in filterList)
                        {
                            Dictionary<string, string> filtervalue = new Dictionary<string, string>
                            {
                                { "filterString", filter.Name },
                                { "filterValue", filter.isAllSelected == true ? "ALL" : filter.Value }
                            };
                            filterDataSet.Add(JObject.FromObject(filtervalue));
                        }
                    }

                        if (parameterList != null && parameterList.Count > 0)
                        {
                            foreach (var parameter in parameterList)
                            {
                                Dictionary<string, string> parametervalue = new Dictionary<string, string>
                                    {
                                        { "parameterString", parameter.Name },
                                        { "parameterValue", parameter.Value }
                                    };
                                parameterDataSet.Add(JObject.FromObject(parametervalue));
                            }
                        }

                    finalJsonData.Add("FilterDataSet", filterDataSet);
                    finalJsonData.Add("ParameterDataSet", parameterDataSet);

                    var newDataSource = new JsonDataSource();
                    newDataSource.JsonSource = new CustomJsonSource(JsonConvert.SerializeObject(finalJsonData));
                    newDataSource.Fill();
                    DataSourceManager.ReplaceDataSource(report, report.DataSource, newDataSource);

                    if (report.AllControls<XRPictureBox>().ToList().Count > 0)
                    {
                        foreach (XRPictureBox pictureBox in report.AllControls<XRPictureBox>())
                        {
                            if (pictureBox.ExpressionBindings.Count > 0 && ImageColumns.ContainsKey(pictureBox.ExpressionBindings[0].Expression))
                            {
                                string imageLoc = ImageColumns[pictureBox.ExpressionBindings[0].Expression];
                                if (imageData.ContainsKey(imageLoc))
                                {
                                    byte[] bytes = Convert.FromBase64String(imageData[imageLoc]);
                                    DevExpress.Drawing.DXImage image = ByteArrayToImage(bytes);
                                    pictureBox.ImageSource = new ImageSource(image);
                                    pictureBox.ImageUrl = "";
                                }
                            }
                        }
                    }

                    // Localization is applied only when the key exists and holds text, and always
                    // before export, so exported strings use that culture.
                    if (data.ContainsKey(ReportConstants.CULTURE) && !string.IsNullOrEmpty(data[ReportConstants.CULTURE]))
                    {
                        report.ApplyLocalization(data[ReportConstants.CULTURE]);
                    }

                    // A missing key or unparsable text keeps onDemand false, which ExportReport
                    // treats as a scheduled run that may zip and upload.
                    if (data.TryGetValue("isOnDemand", out var onDemandflag))
                    {
                        Boolean.TryParse(onDemandflag, out onDemand);
                    }

                    ExportOptions(report);
                    string tempFilePath = String.Empty;

                    // This report is exported directly; it is never rendered into a main report as
                    // in the multi-entry variant.
                    switch (output)
                    {
                        case OutputType.pdf:
                            tempFilePath = $"{GetFolderPath(data)}.{OutputType.pdf.ToString().ToLower()}";
                            report.ExportToPdf(tempFilePath);
                            ExportReport(report, data, onDemand, commentsData, tempFilePath, OutputType.pdf.ToString().ToLower());
                            break;
                        case OutputType.xls:
                            tempFilePath = $"{GetFolderPath(data)}.{OutputType.xls.ToString().ToLower()}";
                            report.ExportToXls(tempFilePath);
                            ExportReport(report, data, onDemand, commentsData, tempFilePath, OutputType.xls.ToString().ToLower());
                            break;
                        case OutputType.xlsx:
                            tempFilePath = $"{GetFolderPath(data)}.{OutputType.xlsx.ToString().ToLower()}";
                            report.ExportToXlsx(tempFilePath);
                            ExportReport(report, data, onDemand, commentsData, tempFilePath, OutputType.xlsx.ToString().ToLower());
                            break;
                        case OutputType.csv:
                            tempFilePath = $"{GetFolderPath(data)}.{OutputType.csv.ToString().ToLower()}";
                            report.ExportToCsv(tempFilePath);
                            ExportReport(report, data, onDemand, commentsData, tempFilePath, OutputType.csv.ToString().ToLower());
                            break;
                        case OutputType.html:
                            tempFilePath = $"{GetFolderPath(data)}.{OutputType.html.ToString().ToLower()}";
                            report.ExportToHtml(tempFilePath);
                            ExportReport(report, data, onDemand, commentsData, tempFilePath, OutputType.html.ToString().ToLower());
                            break;
                        case OutputType.word:
                            tempFilePath = $"{GetFolderPath(data)}.docx";
                            report.ExportToDocx(tempFilePath);
                            ExportReport(report, data, onDemand, commentsData, tempFilePath, "docx");
                            break;
                        case OutputType.ppt:
                            break;
                        default:
                            Console.WriteLine("Output type not recognized: " + output.ToString());
                            throw new ArgumentNullException("Output type not recognized: " + output.ToString());
                    }
                }
            }
            catch (CustomExeption exe)
            {
                throw new CustomExeption(exe.StatusCode, exe.Message);
            }
            catch (Exception e)
            {
                throw new CustomExeption((int)System.Net.HttpStatusCode.InternalServerError, e.Message, e.StackTrace, true);
            }

            Console.WriteLine($"On Demand: {onDemand}");
        }


        /// <summary>
        /// DXImage reads the image format from the bytes themselves, so any format it supports can
        /// be passed in.
        /// </summary>
        public DevExpress.Drawing.DXImage ByteArrayToImage(byte[] byteArrayIn)
        {

            return DevExpress.Drawing.DXImage.FromStream(new MemoryStream(byteArrayIn));

        }


        /// <summary>
        /// Shows grid lines in both Excel formats; the other output formats ignore these settings.
        /// </summary>
        private void ExportOptions(XtraReport report)
        {
            report.ExportOptions.Xlsx.ShowGridLines = true;
            report.ExportOptions.Xls.ShowGridLines = true;
        }

        /// <summary>
        /// Returns the output path without an extension. It re-reads the storage config on each
        /// call and stores its output path in the outputPath field as a side effect, which
        /// GetTempFolderPath relies on.
        /// </summary>
        private string GetFolderPath(Dictionary<string, string> data)
        {
            StorageConfig store = _dBReportService.GetStorageConfig();
            outputPath = store.ReportsOutputPath;
            // A separator is appended only when neither separator ends the path, e.g. "/data/out"
            // becomes "/data/out/" while "/data/out/" stays as it is.
            string OutputPath = outputPath.EndsWith(Path.DirectorySeparatorChar.ToString()) || outputPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()) ? outputPath : outputPath + Path.DirectorySeparatorChar;
            string folderPath = Path.Combine(OutputPath, data[ReportConstants.FOLDERPATH]);
            var directory = new DirectoryInfo(folderPath);
            // Missing folders, including nested ones, are created so the Export* call that follows
            // can write its file.
            if (!directory.Exists)
            {
                directory.Create();
            }
            Console.WriteLine("Saved Report Name : {0}", data[ReportConstants.SAVEDREPORTNAME]);
            return Path.Combine(folderPath, data[ReportConstants.SAVEDREPORTNAME]);
        }



        /// <summary>
        /// Builds a path in an "Internal" subfolder of the last configured output path and creates
        /// the folder if needed. It depends on GetFolderPath having already run on this instance.
        /// </summary>
        private string GetTempFolderPath(string fileName)
        {
            string dirPath = Path.Combine(outputPath, "Internal");
            if(!Directory.Exists(dirPath)) { 
                Directory.CreateDirectory(dirPath);
            }
            return Path.Combine(dirPath, fileName);
        }

        /// <summary>
        /// Runs from ExportReport's finally block. An IOException on one file is logged and the
        /// loop moves on. The list is cleared afterwards, so failed deletions are not retried.
        /// </summary>
        private void DeleteUsedFiles()
        {
            if (currentEngineFiles.Count > 0)
            {
                foreach (string file in currentEngineFiles)
                {
                    try
                    {
                        FileInfo fileInfo = new FileInfo(file);

                        if (!fileInfo.Name.StartsWith("jackson"))
                        {
                            // delete the file
                            if (fileInfo.Exists)
                            {
                                fileInfo.Delete();
                            }

                        }
                    }
                    catch (IOException ex)
                    {
                        Console.WriteLine("Error deleting file: " + ex.Message);
                    }
                }
                currentEngineFiles.Clear();
                Console.WriteLine("All templates and jar files deleted successfully");
            }
        }

        /// <summary>
        /// The size is rounded up to whole kilobytes: 1,500 bytes is 1.46 KB, which gives "2KB"; 0
        /// bytes gives "0KB". If reading the length fails, for example because the file is missing,
        /// the error is logged and "0KB" is returned.
        /// </summary>
        private String GetReportSize(String filePath)
        {
            String size = "0KB";
            try
            {
                FileInfo f = new FileInfo(filePath);
                size = Math.Ceiling(f.Length / 1024.0).ToString() + "KB";
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
            return size;
        }




        /// <summary>
        /// workbook_id is a comma-separated list. For each workbook, the view list is fetched using
        /// server, API version, site and user token from jobData. Each view with JSON in jsonData
        /// becomes a dataset. Example: workbook "Sales", view "Region" with id "v1" gives
        /// returnData["Sales_Region"] and ImageColumns["[Images.Sales_Region]"] = "v1". Repeating a
        /// workbook id makes Dictionary.Add throw on the duplicate key.
        /// </summary>
        private Dictionary<string, JArray> FinalJsonData(DxReports item, Dictionary<string, string> jobData, Dictionary<string, string> jsonData, Dictionary<string, string> ImageColumns)
        {
            Dictionary<string, JArray> returnData = new Dictionary<string, JArray>();
            foreach (string workbookId in item.workbook_id.Split(","))
            {
                var tabConfig = new tableau_config();
                tabConfig.server = jobData[ReportConstants.SERVER];
                tabConfig.api_version = jobData[ReportConstants.APIVERSION];
                // GetAwaiter().GetResult() blocks until the lookup completes and rethrows its
                // exception directly rather than wrapped in an AggregateException.
                var workbookDetail = _tableauFactoryService.WorkbookViews(tabConfig, workbookId, item.site_id, jobData[ReportConstants.USERTOKEN]).GetAwaiter().GetResult();
                if (workbookDetail?.Workbook != null)
                {
                    foreach (View view in workbookDetail.Workbook.Views.View)
                    {
                        if (workbookDetail.Workbook != null)
                        {
                            // The JSON stored for a view must be an array; JArray.Parse throws on
                            // any other shape.
                            if (jsonData.ContainsKey(view.Id))
                            {
                                returnData.Add(workbookDetail.Workbook.Name + "_" + view.Name, JArray.Parse(jsonData[view.Id]));
                            }
                            // The image key is registered for every view, whether or not it has
                            // JSON, so picture boxes can still get images for views that supply no
                            // rows.
                            ImageColumns.Add($"[Images.{workbookDetail.Workbook.Name}_{view.Name}]", view.Id);
                        }
                    }
                }
                else
                {
                    // One unknown workbook aborts the whole report with NotFound.
                    throw new CustomExeption((int)System.Net.HttpStatusCode.NotFound, "Workbook Not Found");
                }
            }

            return returnData;

        }


        /// <summary>
        /// Returns a millisecond value strictly greater than any value returned before, across all
        /// threads. If the clock has not moved past the last value, last plus one is used. For
        /// example, with last 1000 and clock 1000, the result is 1001, and an immediate second call
        /// gives 1002. CompareExchange publishes the value, and the loop retries if another thread
        /// changed it in between.
        /// </summary>
        private static long UniqueCurrentTimeMS()
        {
            long original, next;

            do
            {
                original = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                next = Interlocked.Read(ref lastTimeStamp);
                if (next >= original)
                {
                    original = next + 1;
                }
            }
            while (Interlocked.CompareExchange(ref lastTimeStamp, original, next) != next);
            return original;
        }

        private string CompressFile(string tempFilePath, Dictionary<string, string> data, bool isEncryptionEnabled)
        {
            //Code To Create Zipfile before the report was being sent
            //delivery will have to upload the file to sftp. so the file has to be uploaded with the Zip Extension
            string zipFilePath = Path.Combine(Path.GetDirectoryName(tempFilePath), Path.GetFileNameWithoutExtension(tempFilePath) + "_" + UniqueCurrentTimeMS().ToString() + ".zip");
            Console.WriteLine("Zip file path: " + zipFilePath);
            Console.WriteLine("Zip file path in compressFile: " + zipFilePath);
            string NewZipName = Path.GetFileNameWithoutExtension(zipFilePath);
            Console.WriteLine("NewZipName: " + NewZipName);
            // From here on, SAVEDREPORTNAME holds the zip name, so later log and status text built
            // from it refer to the zip.
            data[ReportConstants.SAVEDREPORTNAME] = NewZipName;

            // A combined mail zips the files listed in FILE_LIST once more after the last export,
            // and deletes them then.
            bool combinedMail = !"true".Equals(data[ReportConstants.SEPARATEMAIL].ToLower()) && int.Parse(data[ReportConstants.EXPORTLENGTH]) > 1;
            return CompressFile(new List<string> { tempFilePath }, zipFilePath, isEncryptionEnabled && !combinedMail, isEncryptionEnabled, data["encryptionPassword"]);
        }

        /// <summary>
        /// Zips the given files into one archive, optionally with a password, and returns the zip
        /// path. Inputs are deleted only after the archive has been saved. An IOException becomes a
        /// 500 CustomExeption, while other exceptions propagate unchanged.
        /// </summary>
        public String CompressFile(List<string> filePaths, string zipFilePath, bool deleteInputFiles, bool encryptFile, string encryptionPassword)
        {

            Console.WriteLine($"Compressing files: {string.Join(", ", filePaths)} to {zipFilePath} with password: {encryptFile}");
            try
            {
                using (ZipFile zip = new ZipFile())
                {

                    // The password is set before any file is added; DotNetZip applies the Password
                    // property to entries added after it is set, so every entry is protected.
                    if (encryptFile)
                    {
                        String decryptedPassword = this._cryptoOperations.generateDecryptedKey(encryptionPassword);
                        zip.Password = decryptedPassword;

                    }
                    foreach (string filePath in filePaths)
                    {
                        // The empty directory name puts each file at the archive root, without its
                        // folder path.
                        zip.AddFile(filePath, "");
                    }
                    zip.Save(zipFilePath);
                }
                if (deleteInputFiles)
                {
                    filePaths.ForEach(File.Delete);
                }
                Console.WriteLine("Encrypted file successfully: " + zipFilePath);
                return zipFilePath;
            }
            catch (System.IO.IOException ex)
            {
                throw new CustomExeption((int)System.Net.HttpStatusCode.InternalServerError, ex.Message, ex.StackTrace, true);
            }
        }




        /// <summary>
        /// Decodes Base64 text and loads the image from a stream that is disposed when the method
        /// returns.
        /// </summary>
        private DevExpress.Drawing.DXImage ConvertBase64ToImage(string base64String)
        {

            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(base64String)))
            {
                return DevExpress.Drawing.DXImage.FromStream(stream);
            }
        }


        /// <summary>
        /// Custom Reports
        /// </summary>
        private void ExportReport(XtraReport report, Dictionary<string, string> data, Boolean onDemand, string commentsData, string tempFilePath, string format)
        {
            // Handles the file after export according to the configured environment type. "local"
            // keeps the file in place and tracks it in FILE_LIST; "cloud" moves it into the
            // Internal folder and records the page count. For any other value, neither branch runs
            // and only filePath and reportSize are written. Failures are recorded in data instead
            // of being thrown.
            try
            {

                StorageConfig item = _dBReportService.GetStorageConfig();
                var reportEnv = item.EnvironmentType;

                if (reportEnv == "local")
                {
                    // When IS_MULTI_REPORT is absent or not "true", the EXPORTTYPE key must exist,
                    // or the indexer throws and the catch below marks creation as failed.
                    if ((data.ContainsKey(ReportConstants.IS_MULTI_REPORT) && data[ReportConstants.IS_MULTI_REPORT] != null && data[ReportConstants.IS_MULTI_REPORT].Equals("true")) || data[ReportConstants.EXPORTTYPE] != null)
                    {
                        string file_list = (data.ContainsKey(ReportConstants.FILE_LIST) && data[ReportConstants.FILE_LIST] != null) ? data[ReportConstants.FILE_LIST] : "";
                        // Paths are appended with a trailing comma, e.g. "" → "/out/a.pdf," →
                        // "/out/a.pdf,/out/b.xlsx,".
                        file_list = file_list + tempFilePath + ",";
                        Console.WriteLine("XLS File List :{0}", file_list);
                        data[ReportConstants.FILE_LIST] = file_list;
                    }

                    if(!onDemand)
                    {
                        Boolean encryptFile = false;
                        try
                        {
                            // A missing key throws KeyNotFoundException, and text that is not
                            // "true" or "false" makes Boolean.Parse throw. Either way the catch
                            // leaves encryption off.
                            var isEncryptionEnabled = data["isEncryptionEnabled"];
                            if (isEncryptionEnabled != null)
                            {
                                encryptFile = Boolean.Parse(isEncryptionEnabled);
                            }
                        }
                        catch (Exception e) {
                            Console.WriteLine("Error parsing encryption flag");
                        }

                        if (encryptFile)
                        {
                            // From here on, the path refers to the zip, so the upload, filePath
                            // and reportSize all use the archive rather than the exported file.
                            tempFilePath = CompressFile(tempFilePath, data, encryptFile);
                           
                        }
                        //delivery logic goes here
                        //if onDemand is false: schedule will upload the report
                        UploadFileToSftp(data, tempFilePath);

                    }
                    Console.WriteLine("Report has been successfully generated : {0}", data[ReportConstants.SAVEDREPORTNAME] + "." + format);
                    data[ReportConstants.CREATIONSTATUS] = "true";

                }
                else if (reportEnv == "cloud")
                {
                    // The file is renamed to SAVEDREPORTNAME plus the format extension inside the
                    // Internal folder. A file already there with that name is overwritten.
                    string internalFilePath = GetTempFolderPath(data[ReportConstants.SAVEDREPORTNAME] + "." + format);
                    File.Move(tempFilePath, internalFilePath, true);
                    tempFilePath = internalFilePath;
                    // The page count is only recorded in the cloud branch.
                    data[ReportConstants.PAGECOUNT] = report.Pages.Count.ToString();
                    if (!onDemand)
                    {
                        Boolean encryptFile = false;
                        try
                        {
                            var isEncryptionEnabled = data["isEncryptionEnabled"];
                            if (isEncryptionEnabled != null)
                            {
                                encryptFile = Boolean.Parse(isEncryptionEnabled);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Error parsing encryption flag");
                        }

                        if (encryptFile)
                        {
                            tempFilePath = CompressFile(tempFilePath, data, encryptFile);

                        }
                        UploadFileToSftp(data, tempFilePath);
                    }
                    Console.WriteLine("Report has been successfully generated : {0}", data[ReportConstants.SAVEDREPORTNAME] + "." + format);
                    data[ReportConstants.CREATIONSTATUS] = "true";
                }

                // Written after any move or zip step, so these reflect the final file the caller
                // should use.
                data["filePath"] = tempFilePath;
                data["reportSize"] = GetReportSize(tempFilePath);

            }
            catch (Exception e)
            {
                // The exception is swallowed. The caller learns of the failure only through the
                // status and error message keys in data.
                string exceptionString = e.Message;
                Console.WriteLine("Exception in generatePPTReport(): " + exceptionString);
                data[ReportConstants.CREATIONSTATUS] = "false";
                data[ReportConstants.DELIVERYSTATUS] = "false";
                data[ReportConstants.REPORTERRORMESSAGE] = exceptionString;
            }
            finally
            {

                // Runs whether the export succeeded or failed.
                DeleteUsedFiles();
            }
        }

        /// <summary>
        /// An empty path does nothing. Otherwise the "sftpEnabled" key must exist in jobData, or
        /// the indexer throws KeyNotFoundException. Unparsable text is logged and treated as false.
        /// Upload errors set the delivery status keys to "false" instead of propagating.
        /// </summary>
        public void UploadFileToSftp(Dictionary<string, string> jobData, string filePath)
        {
            if (!String.IsNullOrEmpty(filePath))
            {
                var bigfilesize = 15;
                bool isSftpEnabledBigSizeReport = false;
                bool sftpEnabled = false;
                string sftpEnabledString = jobData["sftpEnabled"];
                if (!String.IsNullOrEmpty(sftpEnabledString))
                {
                    try
                    {
                        sftpEnabled = Boolean.Parse(sftpEnabledString);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.StackTrace);
                    }
                }
                FileInfo file = new FileInfo(filePath);
                // The size is in whole megabytes by integer division: 16,000,000 bytes is 15,625
                // KB, which is 15 MB, and that is not over 15. fileSizeExceeded is "true" only
                // when all three conditions hold.
                if (((file.Length / 1024) / 1024) > bigfilesize && isSftpEnabledBigSizeReport && jobData.ContainsKey(ReportConstants.MAIL_ID))
                {
                    sftpEnabled = true;
                    jobData["fileSizeExceeded"] = "true";
                }
                else
                {
                    jobData["fileSizeExceeded"] = "false";
                }
                if (sftpEnabled)
                {
                    try
                    {
                        // The storage service receives the same jobData dictionary along with the
                        // file path.
                        _storageService.InvokeSftpRequest(filePath, jobData);
                    }
                    catch (Exception e)
                    {
                        // Both delivery flags are marked failed, so the caller sees a failed
                        // delivery even though report creation succeeded.
                        jobData[ReportConstants.DELIVERYSTATUS] = "false";
                        jobData[ReportConstants.SFTPDELIVERYSTATUS] = "false";
                        Console.WriteLine(e.StackTrace);
                        Console.WriteLine("Error while uploading file to SFTP");
                    }
                }
            }

        }

    }
}
