/*
 * Serves and stores report layouts for the DevExpress web report designer and viewer, using a
 * report repository (_reportService) and a workbook service (_tableauService). GetDataAsync
 * handles two kinds of request. One is a bare report GUID, which uses an access token held in the
 * HTTP session. The other is an absolute http or https URL whose query string carries workbook,
 * site, token and config values. Both routes load a stored layout or build a blank one, fetch each
 * workbook's views, reshape the view data into JSON arrays and attach them, with an Images row of
 * view ids, as one JSON data source. SetData and SetNewData persist the edited layout and its
 * cultures after removing the access parameter, reading back the hidden parameters that loading
 * added.
 */
using DevExpress.DataAccess.Json;
using DevExpress.XtraReports;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Web.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using TelreNix.DAC.Interface;
using MeldaRo.Entities;
using MeldaRo.Entities.DbModels;
using MeldaRo.Entities.Tableau;
using MeldaRo.ReportEngine.Helpers;
using MeldaRo.TableauEngine.Interface;

namespace MeldaRo.ReportEngine.Extensions
{
    /// <summary>
    /// Hooks into the DevExpress storage pipeline by overriding ReportStorageWebExtension. The
    /// designer calls GetDataAsync to open a layout, SetData to save over one, SetNewData for Save
    /// As and GetUrls to list stored reports.
    /// </summary>
    public class CustomReportStorageWebExtension : ReportStorageWebExtension
    {
        /// <summary>
        /// Repository for stored layouts (DxReports) and templates; every load and save path goes
        /// through it.
        /// </summary>
        IReportService? _reportService;
        /// <summary>
        /// Fetches workbook views and their data; only the async loaders call it.
        /// </summary>
        ITableauFactoryService? _tableauService;
        /// <summary>
        /// Resolves a tableau_config record from a tabConfigId; the multi-workbook loaders hand
        /// that record on to _tableauService unchanged.
        /// </summary>
        ITabConfigDAC? _tabConfigDAC;
        /// <summary>
        /// Gives access to the current request's session, which holds the token for GUID requests.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        private const int PageWidth = 800;
        private const int PageHeight = 700;
        private const float Margin = 20f;

        /// <summary>
        /// Dependencies are only stored here; nothing is called until a storage method runs.
        /// </summary>
        public CustomReportStorageWebExtension(IReportService reportService, ITableauFactoryService tableauService,ITabConfigDAC tabConfigDAC, IHttpContextAccessor httpContextAccessor)
        {
            _reportService = reportService;
            _tableauService = tableauService;
            _tabConfigDAC = tabConfigDAC;
            _httpContextAccessor = httpContextAccessor;
        }
        /// <summary>
        /// Accepts every string, so all checking happens later in GetDataAsync and
        /// ValidateUrlParams, where a bad URL ends as a FaultException.
        /// </summary>
        public override bool IsValidUrl(string url)
        {
            return true;
        }
        /// <summary>
        /// Always true, so the designer may save over any URL; SetData decides between insert and
        /// update from the report's reportId parameter, not from the url argument.
        /// </summary>
        public override bool CanSetData(string url)
        {
            return true;
        }
        /// <summary>
        /// Two request shapes are accepted. A GUID is taken as a stored report id and needs the
        /// token in session key tabAuthKey; an absolute http or https URL is validated and loaded
        /// from its query string. Example: a GUID with no tabAuthKey in session falls through,
        /// fails the http/https test because it is not an absolute URI, and ends in the 400
        /// CustomExeption.
        /// </summary>
        public override async Task<byte[]> GetDataAsync(string url)
        {
            // Any failure, including the 400 and 404 CustomExeption cases raised below and in the
            // loaders, reaches the client as one generic FaultException; the specific message only
            // goes to the console.
            try
            {
                // Guid.TryParse accepts the usual GUID formats, so a stored id with or without
                // braces or hyphens takes this branch.
                if (Guid.TryParse(url, out Guid guid))
                {
                    Console.WriteLine("Getting Sub Report Details...");

                    // The == true comparison also covers a null HttpContext, which skips this
                    // branch just like a missing key.
                    if (_httpContextAccessor.HttpContext?.Session.TryGetValue("tabAuthKey", out byte[] tabAuthKey) == true)
                    {

                        // The session value is raw bytes, so it is decoded as UTF-8 text before
                        // being passed on as the token.
                        string access = Encoding.UTF8.GetString(tabAuthKey);
                        Console.WriteLine("Auth Key Retrieved");
                        return await MultipleWorkbookSubReportAsync(url, access);
                    }
                }

                // Regular URL handling path
                if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) &&
                    (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    // Throws on the first missing query value, before any repository or workbook
                    // call is made.
                    ValidateUrlParams(url);
                    // The loader reads reportId and the other values itself from the same URL;
                    // isSubreport is passed as false.
                    return await MultipleWorkbookReportAsync(url, false);
                }

                // Reached by any string that is neither a GUID with a session token nor an
                // absolute http or https URL.
                throw new CustomExeption(400, "Invalid Url");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in GetDataAsync: {ex.Message}");
                // The message here is fixed, so clients never see which check failed.
                throw new DevExpress.XtraReports.Web.ClientControls.FaultException("An error occurred while fetching the report data.");
            }
        }
        /// <summary>
        /// Saves the designer's current layout. Values come from the hidden parameters the loaders
        /// put on the report, not from url. A reportId that matches a stored record updates that
        /// record; otherwise a new record named New Report is inserted. A missing tabConfigId is
        /// saved as 0.
        /// </summary>
        public override void SetData(XtraReport report, string url)
        {
            try
            {

                ParameterCollection originalParams = report.Parameters;
                // Parameters are matched by exact, case-sensitive name; a parameter that is not
                // present leaves its value null below.
                Parameter workbookIdParam = originalParams.FirstOrDefault(x => x.Name == "workbookId");
                Parameter siteIdParam = originalParams.FirstOrDefault(x => x.Name == "siteId");
                Parameter existingReportId = originalParams.FirstOrDefault(x => x.Name == "reportId");
                Parameter userIdParam = originalParams.FirstOrDefault(x => x.Name == "username");
                Parameter tabConfigIdparam = originalParams.FirstOrDefault(x => x.Name == "tabConfigId");
                Parameter contentUrlParam = originalParams.FirstOrDefault(x => x.Name == "contentUrl");
                var workbookId = workbookIdParam != null ? workbookIdParam.Value.ToString() : null;
                var siteId = siteIdParam != null ? siteIdParam.Value.ToString() : null;
                var reportId = existingReportId != null ? existingReportId.Value.ToString() : null;

                // Convert.ToInt32 parses the stored string value, so a non-numeric tabConfigId
                // throws and leaves through the catch as a FaultException.
                int tabConfigid = tabConfigIdparam != null ? Convert.ToInt32(tabConfigIdparam.Value) : 0;
                var username = userIdParam != null ? userIdParam.Value.ToString() : null;
                var contentUrl = contentUrlParam != null ? contentUrlParam.Value.ToString() : null;

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The caller's access token is not stored; loading the report adds the
                    // current caller's.
                    report.Parameters.Remove(originalParams.FirstOrDefault(x => x.Name == "access"));
                    // The layout is serialized after the access parameter is removed, so the saved
                    // bytes do not contain the token; the in-memory report loses it too.
                    report.SaveLayoutToXml(memoryStream);

                    DxReports? dbReport = null;

                    // An empty reportId skips the lookup and goes straight to insert.
                    if (!string.IsNullOrEmpty(reportId))
                    {
                        dbReport = _reportService.GetReportItem(reportId);

                    }

                    if (dbReport == null)
                    {
                        // Insert path: the record carries the workbook, site, config and content
                        // URL values read above, with created and modified stamps in local time.
                        _reportService.SaveReport(new ReportModel()
                        {
                            name = "New Report",

                            layout = memoryStream.ToArray(),
                            display_name = "New Report",
                            workbook_id = workbookId,
                            site_id = siteId,
                            created_at = DateTime.Now,
                            deleted = false,
                            created_by = username,
                            tab_config_id = tabConfigid,
                            content_url = contentUrl,
                            cultures = JsonConvert.SerializeObject(getReportLocalizations(report)),
                            modified_at = DateTime.Now
                        });


                    }
                    else
                    {
                        // Update path: this object sets only the id, layout, modified stamp,
                        // modifying user and cultures; its workbook, site and name fields stay at
                        // their defaults.
                        _reportService.UpdateReport(new DxReports()
                        {
                            id = dbReport.id,
                            layout = memoryStream.ToArray(),
                            modified_at = DateTime.Now,
                            modified_by = username,
                            cultures = JsonConvert.SerializeObject(getReportLocalizations(report)),
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Rewraps any failure, including repository errors, as a FaultException carrying
                // the original message.
                throw new DevExpress.XtraReports.Web.ClientControls.FaultException(ex.Message);
            }
        }
        /// <summary>
        /// Save As. defaultUrl is the name the user typed; it must be non-empty and unused by both
        /// stored reports and templates. After the insert, the record is read back by that name and
        /// its id is returned as the new report's URL.
        /// </summary>
        public override string SetNewData(XtraReport report, string defaultUrl)
        {
            try
            {
                DxReports? dbReport = null;
                Templates? dbTemplate = null;

                if (!string.IsNullOrEmpty(defaultUrl))
                {
                    // Lookup is by name, not id; any match means the name is taken.
                    dbReport = _reportService.GetReportItemByName(defaultUrl);


                }
                else
                {
                    throw new DevExpress.XtraReports.Web.ClientControls.FaultException("Report Name is missing");
                }

                // Templates are only checked when no report matched, so dbTemplate stays null
                // whenever dbReport is set.
                dbTemplate = dbReport != null ? null : !string.IsNullOrEmpty(defaultUrl) ? _reportService.GetReportTemplateByName(defaultUrl) : throw new DevExpress.XtraReports.Web.ClientControls.FaultException("Report Name is missing");

                if (dbReport != null || dbTemplate != null)
                {
                    // This FaultException is caught below and rethrown with the same message.
                    throw new DevExpress.XtraReports.Web.ClientControls.FaultException("Report Name already exists");
                }
                ParameterCollection originalParams = report.Parameters;

                Parameter workbookIdParam = originalParams.FirstOrDefault(x => x.Name == "workbookId");
                Parameter siteIdParam = originalParams.FirstOrDefault(x => x.Name == "siteId");
                Parameter existingReportId = originalParams.FirstOrDefault(x => x.Name == "reportId");
                Parameter userIdParam = originalParams.FirstOrDefault(x => x.Name == "username");
                Parameter tabConfigIdparam = originalParams.FirstOrDefault(x => x.Name == "tabConfigId");
                Parameter contentUrlParam = originalParams.FirstOrDefault(x => x.Name == "contentUrl");
                var workbookId = workbookIdParam != null ? workbookIdParam.Value.ToString() : null;
                var siteId = siteIdParam != null ? siteIdParam.Value.ToString() : null;
                var reportId = existingReportId != null ? existingReportId.Value.ToString() : null;

                int tabConfigid = tabConfigIdparam != null ? Convert.ToInt32(tabConfigIdparam.Value) : 0;
                var username = userIdParam != null ? userIdParam.Value.ToString() : null;
                var contentUrl = contentUrlParam != null ? contentUrlParam.Value.ToString() : null;

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // As in SetData, the token parameter is removed before the layout is
                    // serialized.
                    report.Parameters.Remove(originalParams.FirstOrDefault(x => x.Name == "access"));
                    report.SaveLayoutToXml(memoryStream);
                    // Unlike the insert in SetData, the name is the user's choice and the display
                    // name comes from the report itself.
                    _reportService.SaveReport(new ReportModel()
                    {
                        name = defaultUrl,
                        layout = memoryStream.ToArray(),
                        display_name = report.DisplayName,
                        workbook_id = workbookId,
                        site_id = siteId,
                        created_at = DateTime.Now,
                        deleted = false,
                        created_by = username,
                        tab_config_id = tabConfigid,
                        modified_by = username,
                        content_url = contentUrl,
                        cultures = JsonConvert.SerializeObject(getReportLocalizations(report)),
                        modified_at = DateTime.Now
                    });

                    // The insert gives no id back, so the new record is fetched by the name just
                    // checked to be unused by any stored report.
                    dbReport = _reportService.GetReportItemByName(defaultUrl);
                    return dbReport.id;
                }


            }
            catch (Exception ex)
            {
                throw new DevExpress.XtraReports.Web.ClientControls.FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Adds a hidden string parameter to the report. Hidden parameters stay in the saved
        /// layout, which is how SetData and later loads find workbookId, reportId and the rest. No
        /// check is made for an existing parameter of the same name.
        /// </summary>
        public void AddXtraParams(XtraReport report, string Name, string Value)
        {
            report.Parameters.Add(new Parameter
            {
                Name = Name,
                Value = Value,
                Type = typeof(string),
                Visible = false

            });
        }
        /// <summary>
        /// Serializes the whole object to one JSON document, so each dictionary key (a
        /// workbook_view key, Images, FilterDataSet) becomes a top-level member the report can bind
        /// to.
        /// </summary>
        public void AddJsonDataSource(XtraReport report, object data)
        {
            JsonDataSource jsonDataSource = new JsonDataSource();

            jsonDataSource.JsonSource = new CustomJsonSource(JsonConvert.SerializeObject(data));


            // Gives the data source the name DataSource inside the layout.
            jsonDataSource.Name = "DataSource";
            // Fill loads the JSON now, so the schema is in place when the layout is saved and sent
            // to the designer.
            jsonDataSource.Fill();

            // Replaces whatever data source the layout already carried, so a reloaded stored
            // report binds to the freshly fetched view data.
            DataSourceManager.ReplaceDataSource(report, report.DataSource, jsonDataSource, isPrimary: false);
        }

        /// <summary>
        /// Builds row objects by merging all views of one workbook. The first two rows of each view
        /// are tagged with rowid 1 and 2. The rows of all views are then concatenated, grouped by
        /// rowid, and each group is flattened into one ExpandoObject. Returns an empty list when
        /// any id or token is empty or wb is null.
        /// </summary>
        private async Task<List<dynamic>> LoadReportMetaDataAsync(WorkbookTsResponse wb, string workbookId, string siteId, string accessToken)
        {

            try
            {

                var customdataSources = new List<dynamic>();
                // Any empty input skips all work and returns the empty list rather than throwing.
                if (!string.IsNullOrEmpty(workbookId) && !string.IsNullOrEmpty(siteId) && !string.IsNullOrEmpty(accessToken) && wb != null)
                {

                    // Returns one text entry per view; empty entries are skipped below.
                    var viewsData = await _tableauService.GetViewsInParallelInWithBatches(wb.Workbook.Views.View, siteId, accessToken,true);

                    JArray mergedArray = new JArray();

                    foreach (var viewdata in viewsData)
                    {
                        if (!string.IsNullOrEmpty(viewdata))
                        {
                            string cleanedData = string.Empty;
                            // A Measure_Name column marks long-format data with one row per
                            // measure; it is pivoted into one column per measure name before use.
                            if (viewdata.Contains("Measure_Name"))
                            {
                                // The converted text is parsed into a DataTable, so it has to be a
                                // JSON array of flat objects.
                                DataTable dataColumns = (DataTable)JsonConvert.DeserializeObject(ReportHelpers.CSVJsonContent(viewdata, ","), typeof(DataTable));
                                // The array has room for every column except the measure-name
                                // column, so the data must hold exactly one column whose name
                                // contains Measure_Name. With none, the last write runs past the
                                // array and throws.
                                string[] measureValues = new string[dataColumns.Columns.Count - 1];
                                string column_Name = string.Empty;
                                int j = 0;
                                foreach (var col in dataColumns.Columns)
                                {
                                    if (!col.ToString().Contains("Measure_Name"))
                                    {
                                        measureValues[j] = col.ToString();
                                        j++;
                                    }
                                    else if (col.ToString().Contains("Measure_Name"))
                                    {
                                        column_Name = col.ToString();
                                    }
                                }


                                // The renames below index the pivoted table by <column>_<measure
                                // name> for every entry in measureValues and every distinct
                                // measure name. A missing name makes the indexer return null and
                                // the rename throw, and makes Columns.Remove throw.
                                var dataTable = ReportHelpers.PivotTable(dataColumns, column_Name, measureValues);
                                // Distinct measure names in first-seen order; the first name is
                                // handled differently from the rest.
                                DataTable dtColumnNames = dataColumns.DefaultView.ToTable(true, column_Name);

                                // Example: columns Region, Measure_Names and Measure_Values, with
                                // the names Sales then Profit. For h = 0, Region_Sales is renamed
                                // back to Region and Measure_Values_Sales is kept; the Replace
                                // needs a leading underscore, so that name is unchanged. For h =
                                // 1, Region_Profit is removed and Measure_Values_Profit is kept.
                                // The result has the columns Region, Measure_Values_Sales and
                                // Measure_Values_Profit.
                                for (int h = 0; h < dtColumnNames.Rows.Count; h++)
                                {
                                    // Later measure names: their copies of the non-measure columns
                                    // repeat the first set, so they are dropped.
                                    if (h > 0)
                                    {
                                        var measureName = (dtColumnNames.Rows[h][column_Name]).ToString();

                                        foreach (var measureCol in measureValues)
                                        {
                                            if (!measureCol.Contains("Measure_Value"))
                                            {
                                                dataTable.Columns.Remove(measureCol + "_" + measureName);
                                            }
                                            else
                                            {
                                                // A prefixed value column such as
                                                // Sum_Measure_Values_Profit becomes Sum_Profit.
                                                dataTable.Columns[measureCol + "_" + measureName].ColumnName = (measureCol + "_" + measureName).Replace("_Measure_Values", string.Empty);
                                                dataTable.AcceptChanges();
                                            }

                                        }

                                    }
                                    else
                                    {
                                        // First measure name: its copies of the non-measure
                                        // columns are renamed back to the plain names, so each
                                        // dimension column survives exactly once.
                                        var measureName = (dtColumnNames.Rows[h][column_Name]).ToString();

                                        foreach (var measureCol in measureValues)
                                        {
                                            if (measureCol.Contains("Measure_Value"))
                                            {
                                                dataTable.Columns[measureCol + "_" + measureName].ColumnName = (measureCol + "_" + measureName).Replace("_Measure_Values", string.Empty);
                                                dataTable.AcceptChanges();
                                            }
                                            else
                                            {
                                                dataTable.Columns[measureCol + "_" + measureName].ColumnName = measureCol;
                                                dataTable.AcceptChanges();
                                            }

                                        }

                                    }
                                }
                                cleanedData = ReportHelpers.DataTableToJsonObj(dataTable);


                            }
                            else
                            {
                                // Data without a measure column is used as converted, with no
                                // reshaping.
                                cleanedData = ReportHelpers.CSVJsonContent(viewdata, ",");
                            }
                            JArray parsedData = JArray.Parse(cleanedData);
                            int count = parsedData.Count;
                            // Only the first two rows of each view get a rowid. For example, a
                            // view with 5 rows tags rows 0 and 1 with 1 and 2 and leaves three
                            // rows untagged.
                            if (parsedData.Count >= 2)
                            {
                                count = 2;
                            }
                            for (int i = 0; i < count; i++)
                            {
                                parsedData[i]["rowid"] = i + 1;
                            }
                            // JArray.Merge with default settings concatenates, so mergedArray
                            // holds every row of every view, tagged or not.
                            mergedArray.Merge(parsedData);
                        }

                    }

                    // Rows are grouped by their rowid token; all untagged rows share a null key
                    // and form one further group.
                    var mergedData = mergedArray.GroupBy(x => x["rowid"]).ToList();
                    foreach (var merger in mergedData)
                    {
                        dynamic rowData = new ExpandoObject();
                        foreach (var row in merger)
                        {
                            // TryAdd keeps the first value seen for a column name within a group,
                            // so a later view with the same column name does not overwrite it.
                            foreach (var col in row)
                            {
                                var colValue = (JProperty)col;
                                // Commas are removed before parsing, so 1,234 is stored as the
                                // integer 1234; values that do not parse stay as text.
                                if (int.TryParse(colValue.Value.ToString().Replace(",", string.Empty), out int parsedValue))
                                {
                                    (rowData as IDictionary<string, object>).TryAdd(colValue.Name, parsedValue);
                                }
                                else
                                {
                                    (rowData as IDictionary<string, object>).TryAdd(colValue.Name, colValue.Value.ToString());
                                }

                            }
                        }
                        // One ExpandoObject per rowid group, in the order the groups first appear.
                        customdataSources.Add(rowData);
                    }


                }
                return customdataSources;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Keeps each view separate instead of merging. The result maps &lt;workbook
        /// name&gt;_&lt;view name&gt; to at most the first two rows of that view, with numeric and
        /// boolean text converted to typed JSON values. Measure pivoting happens only when
        /// transpose is 1. SingleWorkbookReportAsync uses this overload.
        /// </summary>
        private async Task<Dictionary<string, JArray>> LoadReportMetaDataAsyncV2(WorkbookTsResponse wb, string workbookId, string siteId, string accessToken, string transpose)
        {

            try
            {

                var customdataSources = new Dictionary<string, JArray>();
                if (!string.IsNullOrEmpty(workbookId) && !string.IsNullOrEmpty(siteId) && !string.IsNullOrEmpty(accessToken) && wb != null)
                {

                    // This fetch returns each view's name with its data, and the name supplies the
                    // dictionary key.
                    var viewsData = await _tableauService.GetViewsInParallelInWithBatchesV2(wb.Workbook.Views.View, siteId, accessToken, true);

                    foreach (var viewdata in viewsData)
                    {

                        if (!string.IsNullOrEmpty(viewdata.Data))
                        {
                            string cleanedData = string.Empty;
                            // The same pivot as in LoadReportMetaDataAsync, now also gated on
                            // transpose being the string 1; any other value, including the default
                            // 0, keeps the long-format rows.
                            if (viewdata.Data.Contains("Measure_Name") && transpose == "1")
                            {
                                DataTable dataColumns = (DataTable)JsonConvert.DeserializeObject(ReportHelpers.CSVJsonContent(viewdata.Data, ","), typeof(DataTable));
                                string[] measureValues = new string[dataColumns.Columns.Count - 1];
                                string column_Name = string.Empty;
                                int j = 0;
                                foreach (var col in dataColumns.Columns)
                                {
                                    if (!col.ToString().Contains("Measure_Name"))
                                    {
                                        measureValues[j] = col.ToString();
                                        j++;
                                    }
                                    else if (col.ToString().Contains("Measure_Name"))
                                    {
                                        column_Name = col.ToString();
                                    }
                                }


                                // The same column-naming rule applies: the renames below expect
                                // <column>_<measure name> for each pair.
                                var dataTable = ReportHelpers.PivotTable(dataColumns, column_Name, measureValues);
                                DataTable dtColumnNames = dataColumns.DefaultView.ToTable(true, column_Name);

                                for (int h = 0; h < dtColumnNames.Rows.Count; h++)
                                {
                                    if (h > 0)
                                    {
                                        var measureName = (dtColumnNames.Rows[h][column_Name]).ToString();

                                        foreach (var measureCol in measureValues)
                                        {
                                            if (!measureCol.Contains("Measure_Value"))
                                            {
                                                dataTable.Columns.Remove(measureCol + "_" + measureName);
                                            }
                                            else
                                            {
                                                dataTable.Columns[measureCol + "_" + measureName].ColumnName = (measureCol + "_" + measureName).Replace("_Measure_Values", string.Empty);
                                                dataTable.AcceptChanges();
                                            }

                                        }

                                    }
                                    else
                                    {
                                        var measureName = (dtColumnNames.Rows[h][column_Name]).ToString();

                                        foreach (var measureCol in measureValues)
                                        {
                                            if (measureCol.Contains("Measure_Value"))
                                            {
                                                dataTable.Columns[measureCol + "_" + measureName].ColumnName = (measureCol + "_" + measureName).Replace("_Measure_Values", string.Empty);
                                                dataTable.AcceptChanges();
                                            }
                                            else
                                            {
                                                dataTable.Columns[measureCol + "_" + measureName].ColumnName = measureCol;
                                                dataTable.AcceptChanges();
                                            }

                                        }

                                    }
                                }
                                cleanedData = ReportHelpers.DataTableToJsonObj(dataTable);


                            }
                            else
                            {
                                cleanedData = ReportHelpers.CSVJsonContent(viewdata.Data, ",");
                            }
                            JArray parsedData = JArray.Parse(cleanedData);
                            JArray newJarray = new JArray();
                            int count = parsedData.Count;
                            // At most two rows per view reach the report. For example, 50 rows
                            // give a two-element array and one row gives one.
                            if (parsedData.Count >= 2)
                            {
                                count = 2;
                            }
                            for (int i = 0; i < count; i++)
                            {
                                foreach (var col in parsedData[i])
                                {
                                    var colValue = (JProperty)col;
                                    // Tests run in order. Text that parses as a double after comma
                                    // removal, such as 1,234.5, becomes 1234.5. Then true or false
                                    // become booleans, and anything else is written back
                                    // unchanged. Parsing uses the current culture.
                                    if (double.TryParse(colValue.Value.ToString().Replace(",", string.Empty), out double parsedDecimalValue))
                                    {
                                        parsedData[i][colValue.Name] = parsedDecimalValue;
                                    }
                                    else
                                    {
                                        if (int.TryParse(colValue.Value.ToString().Replace(",", string.Empty), out int parsedIntValue))
                                        {
                                            parsedData[i][colValue.Name] = parsedIntValue;
                                        }
                                        else
                                        {
                                            if (bool.TryParse(colValue.Value.ToString().Replace(",", string.Empty), out bool parsedBoolValue))
                                            {
                                                parsedData[i][colValue.Name] = parsedBoolValue;
                                            }
                                            else
                                            {
                                                parsedData[i][colValue.Name] = colValue.Value;
                                            }
                                        }
                                    }
                                }
                                newJarray.Add(parsedData[i]);
                            }

                            // Dictionary.Add throws if two views of the workbook produce the same
                            // key.
                            customdataSources.Add(wb.Workbook.Name + "_" + viewdata.viewName, newJarray);

                        }

                    }


                }
                return customdataSources;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Same as the overload above, but it passes the tableau_config record to the view fetch
        /// and treats an empty conversion result as an empty array. MultipleWorkbookReportAsync
        /// uses this overload.
        /// </summary>
        private async Task<Dictionary<string, JArray>> LoadReportMetaDataAsyncV2(tableau_config config, WorkbookTsResponse wb, string workbookId, string siteId, string accessToken, string transpose)
        {

            try
            {

                var customdataSources = new Dictionary<string, JArray>();
                if (!string.IsNullOrEmpty(workbookId) && !string.IsNullOrEmpty(siteId) && !string.IsNullOrEmpty(accessToken) && wb != null)
                {
                    var viewsData = await _tableauService.GetViewsInParallelInWithBatchesV2(config, wb.Workbook.Views.View, siteId, accessToken, true);

                    foreach (var viewdata in viewsData)
                    {

                        if (!string.IsNullOrEmpty(viewdata.Data))
                        {
                            string cleanedData = string.Empty;
                            // Pivoting is again limited to measure data with transpose set to 1;
                            // the steps match LoadReportMetaDataAsync.
                            if (viewdata.Data.Contains("Measure_Name") && transpose == "1")
                            {
                                DataTable dataColumns = (DataTable)JsonConvert.DeserializeObject(ReportHelpers.CSVJsonContent(viewdata.Data, ","), typeof(DataTable));
                                string[] measureValues = new string[dataColumns.Columns.Count - 1];
                                string column_Name = string.Empty;
                                int j = 0;
                                foreach (var col in dataColumns.Columns)
                                {
                                    if (!col.ToString().Contains("Measure_Name"))
                                    {
                                        measureValues[j] = col.ToString();
                                        j++;
                                    }
                                    else if (col.ToString().Contains("Measure_Name"))
                                    {
                                        column_Name = col.ToString();
                                    }
                                }


                                var dataTable = ReportHelpers.PivotTable(dataColumns, column_Name, measureValues);
                                DataTable dtColumnNames = dataColumns.DefaultView.ToTable(true, column_Name);

                                for (int h = 0; h < dtColumnNames.Rows.Count; h++)
                                {
                                    if (h > 0)
                                    {
                                        var measureName = (dtColumnNames.Rows[h][column_Name]).ToString();

                                        foreach (var measureCol in measureValues)
                                        {
                                            if (!measureCol.Contains("Measure_Value"))
                                            {
                                                dataTable.Columns.Remove(measureCol + "_" + measureName);
                                            }
                                            else
                                            {
                                                dataTable.Columns[measureCol + "_" + measureName].ColumnName = (measureCol + "_" + measureName).Replace("_Measure_Values", string.Empty);
                                                dataTable.AcceptChanges();
                                            }

                                        }

                                    }
                                    else
                                    {
                                        var measureName = (dtColumnNames.Rows[h][column_Name]).ToString();

                                        foreach (var measureCol in measureValues)
                                        {
                                            if (measureCol.Contains("Measure_Value"))
                                            {
                                                dataTable.Columns[measureCol + "_" + measureName].ColumnName = (measureCol + "_" + measureName).Replace("_Measure_Values", string.Empty);
                                                dataTable.AcceptChanges();
                                            }
                                            else
                                            {
                                                dataTable.Columns[measureCol + "_" + measureName].ColumnName = measureCol;
                                                dataTable.AcceptChanges();
                                            }

                                        }

                                    }
                                }
                                cleanedData = ReportHelpers.DataTableToJsonObj(dataTable);


                            }
                            else
                            {
                                cleanedData = ReportHelpers.CSVJsonContent(viewdata.Data, ",");
                            }
                            // An empty conversion result becomes an empty array, so the view still
                            // gets its key, just with no rows.
                            JArray parsedData = string.IsNullOrEmpty(cleanedData) ? JArray.Parse("[]") : JArray.Parse(cleanedData);
                            JArray newJarray = new JArray();
                            int count = parsedData.Count;
                            // Same two-row cap as the overload above.
                            if (parsedData.Count >= 2)
                            {
                                count = 2;
                            }
                            for (int i = 0; i < count; i++)
                            {
                                foreach (var col in parsedData[i])
                                {
                                    var colValue = (JProperty)col;
                                    // Same conversion order: double first, then boolean, else the
                                    // original value.
                                    if (double.TryParse(colValue.Value.ToString().Replace(",", string.Empty), out double parsedDecimalValue))
                                    {
                                        parsedData[i][colValue.Name] = parsedDecimalValue;
                                    }
                                    else
                                    {
                                        if (int.TryParse(colValue.Value.ToString().Replace(",", string.Empty), out int parsedIntValue))
                                        {
                                            parsedData[i][colValue.Name] = parsedIntValue;
                                        }
                                        else
                                        {
                                            if (bool.TryParse(colValue.Value.ToString().Replace(",", string.Empty), out bool parsedBoolValue))
                                            {
                                                parsedData[i][colValue.Name] = parsedBoolValue;
                                            }
                                            else
                                            {
                                                parsedData[i][colValue.Name] = colValue.Value;
                                            }
                                        }
                                    }
                                }
                                newJarray.Add(parsedData[i]);
                            }

                            // Keys are built the same way, so each workbook's views land under
                            // their own prefix in the caller's combined dictionary.
                            customdataSources.Add(wb.Workbook.Name + "_" + viewdata.viewName, newJarray);

                        }

                    }


                }
                return customdataSources;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sub-report variant of the config overload. It uses the same pivot and type conversion,
        /// but keeps every row of every view instead of the first two.
        /// MultipleWorkbookSubReportAsync uses it.
        /// </summary>
        private async Task<Dictionary<string, JArray>> LoadReportSubRepMetaDataAsyncV2(tableau_config config, WorkbookTsResponse wb, string workbookId, string siteId, string accessToken, string transpose)
        {

            try
            {

                var customdataSources = new Dictionary<string, JArray>();
                if (!string.IsNullOrEmpty(workbookId) && !string.IsNullOrEmpty(siteId) && !string.IsNullOrEmpty(accessToken) && wb != null)
                {
                    var viewsData = await _tableauService.GetViewsInParallelInWithBatchesV2(config, wb.Workbook.Views.View, siteId, accessToken, true);

                    foreach (var viewdata in viewsData)
                    {

                        if (!string.IsNullOrEmpty(viewdata.Data))
                        {
                            string cleanedData = string.Empty;
                            if (viewdata.Data.Contains("Measure_Name") && transpose == "1")
                            {
                                DataTable dataColumns = (DataTable)JsonConvert.DeserializeObject(ReportHelpers.CSVJsonContent(viewdata.Data, ","), typeof(DataTable));
                                string[] measureValues = new string[dataColumns.Columns.Count - 1];
                                string column_Name = string.Empty;
                                int j = 0;
                                foreach (var col in dataColumns.Columns)
                                {
                                    if (!col.ToString().Contains("Measure_Name"))
                                    {
                                        measureValues[j] = col.ToString();
                                        j++;
                                    }
                                    else if (col.ToString().Contains("Measure_Name"))
                                    {
                                        column_Name = col.ToString();
                                    }
                                }


                                var dataTable = ReportHelpers.PivotTable(dataColumns, column_Name, measureValues);
                                DataTable dtColumnNames = dataColumns.DefaultView.ToTable(true, column_Name);

                                for (int h = 0; h < dtColumnNames.Rows.Count; h++)
                                {
                                    if (h > 0)
                                    {
                                        var measureName = (dtColumnNames.Rows[h][column_Name]).ToString();

                                        foreach (var measureCol in measureValues)
                                        {
                                            if (!measureCol.Contains("Measure_Value"))
                                            {
                                                dataTable.Columns.Remove(measureCol + "_" + measureName);
                                            }
                                            else
                                            {
                                                dataTable.Columns[measureCol + "_" + measureName].ColumnName = (measureCol + "_" + measureName).Replace("_Measure_Values", string.Empty);
                                                dataTable.AcceptChanges();
                                            }

                                        }

                                    }
                                    else
                                    {
                                        var measureName = (dtColumnNames.Rows[h][column_Name]).ToString();

                                        foreach (var measureCol in measureValues)
                                        {
                                            if (measureCol.Contains("Measure_Value"))
                                            {
                                                dataTable.Columns[measureCol + "_" + measureName].ColumnName = (measureCol + "_" + measureName).Replace("_Measure_Values", string.Empty);
                                                dataTable.AcceptChanges();
                                            }
                                            else
                                            {
                                                dataTable.Columns[measureCol + "_" + measureName].ColumnName = measureCol;
                                                dataTable.AcceptChanges();
                                            }

                                        }

                                    }
                                }
                                cleanedData = ReportHelpers.DataTableToJsonObj(dataTable);


                            }
                            else
                            {
                                cleanedData = ReportHelpers.CSVJsonContent(viewdata.Data, ",");
                            }
                            // Non-array or empty text makes JArray.Parse throw, and the exception
                            // leaves through the catch below to the caller.
                            JArray parsedData = JArray.Parse(cleanedData);
                            JArray newJarray = new JArray();
                            {
                                // There is no row cap here; for example, a view with 50 rows
                                // yields a 50-element array.
                                int count = parsedData.Count;
                                int i = 0;
                                for (; i < count; i++)
                                {
                                    foreach (var col in parsedData[i])
                                    {
                                        var colValue = (JProperty)col;
                                        if (double.TryParse(colValue.Value.ToString().Replace(",", string.Empty), out double parsedDecimalValue))
                                        {
                                            parsedData[i][colValue.Name] = parsedDecimalValue;
                                        }
                                        else
                                        {
                                            if (int.TryParse(colValue.Value.ToString().Replace(",", string.Empty), out int parsedIntValue))
                                            {
                                                parsedData[i][colValue.Name] = parsedIntValue;
                                            }
                                            else
                                            {
                                                if (bool.TryParse(colValue.Value.ToString().Replace(",", string.Empty), out bool parsedBoolValue))
                                                {
                                                    parsedData[i][colValue.Name] = parsedBoolValue;
                                                }
                                                else
                                                {
                                                    parsedData[i][colValue.Name] = colValue.Value;
                                                }
                                            }
                                        }
                                    }
                                    newJarray.Add(parsedData[i]);
                                }
                            }

                            // Dictionary.Add throws if two views of the workbook produce the same
                            // key.
                            customdataSources.Add(wb.Workbook.Name + "_" + viewdata.viewName, newJarray);

                        }

                    }


                }
                return customdataSources;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Loads one workbook named directly in the query string, without a tabConfigId, and
        /// returns layout bytes. With no reportId, a blank report is built around the data. With a
        /// stored report, the data is attached, the result is saved through SetData and the stored
        /// layout is read back.
        /// </summary>
        private async Task<byte[]> SingleWorkbookReportAsync(string url)
        {

            Uri settingsURL = new Uri(url);
            NameValueCollection query = HttpUtility.ParseQueryString(settingsURL.Query);

            Dictionary<string, string> imageColumns = new Dictionary<string, string>();
            Dictionary<string, JArray> Globalfields = new Dictionary<string, JArray>();
            DxReports reportData = null;
            string workbookId = query.Get("workbookId");
            string siteId = query.Get("siteId");
            string accessToken = query.Get("access");
            string reportId = query.Get("reportId");
            string transpose = query.Get("transpose");
            // transpose defaults to the string 0, which turns pivoting off in the loaders.
            if (string.IsNullOrEmpty(transpose))
            {
                transpose = "0";
            }
            if (!string.IsNullOrEmpty(reportId))
            {
                // The stored report is looked up before the required values are checked, so
                // workbookId, siteId and access are still needed alongside reportId.
                reportData = _reportService.GetReportItem(reportId);
            }

            if (string.IsNullOrEmpty(workbookId))
            {
                throw new CustomExeption(400, "workbookId is missing");
            }
            if (string.IsNullOrEmpty(siteId))
            {
                throw new CustomExeption(400, "siteId is missing");
            }
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new CustomExeption(400, "accessToken is missing");
            }
            // A null result is reported as a 404 below.
            var wb = await _tableauService.WorkbookViews(workbookId, siteId, accessToken);
            if (wb != null)
            {
                Globalfields = await LoadReportMetaDataAsyncV2(wb, workbookId, siteId, accessToken, transpose);
                foreach (var val in wb.Workbook.Views.View)
                {
                    // Maps each view name to its view id for the Images row; a repeated view name
                    // makes Dictionary.Add throw.
                    imageColumns.Add(val.Name, val.Id);
                }

            }
            else
            {
                throw new CustomExeption(404, "Workbook Not Found");
            }
            if (reportData == null)
            {

                XtraReport report = new XtraReport { Name = wb.Workbook.Name, DisplayName = string.Empty };
                report.Parameters.Clear();
                AddXtraParams(report, "workbookId", workbookId);
                AddXtraParams(report, "siteId", siteId);
                // The built report carries the token as a hidden parameter; SetData and SetNewData
                // remove it again before storing.
                AddXtraParams(report, "access", accessToken);
                AddXtraParams(report, "workbookName", wb.Workbook.Name);
                AddXtraParams(report, "transpose", string.IsNullOrEmpty(transpose) ? "0" : transpose);
                JArray images = new JArray();
                JObject rowdata = new JObject();

                foreach (var imgs in imageColumns)
                {
                    rowdata[imgs.Key] = imgs.Value;
                }
                images.Add(rowdata);

                // Images is a one-element array whose object has a property for each view name,
                // valued with the view's id; here its key is <workbook name>_Images.
                Globalfields.Add(wb.Workbook.Name + "_" + "Images", images);

                AddJsonDataSource(report, Globalfields);
                using (var memoryStr = new MemoryStream())
                {
                    report.SaveLayoutToXml(memoryStr);
                    return memoryStr.ToArray();

                }
            }
            else
            {
                using (var memoryStr = new MemoryStream())
                {
                    memoryStr.Write(reportData.layout, 0, reportData.layout.Length);
                    using (var tempReport = XtraReport.FromXmlStream(memoryStr, true))
                    {
                        // All parameters are cleared and rebuilt, so any other parameter the
                        // stored layout had is dropped.
                        tempReport.Parameters.Clear();
                        AddXtraParams(tempReport, "workbookId", workbookId);
                        AddXtraParams(tempReport, "workbookName", wb.Workbook.Name);
                        AddXtraParams(tempReport, "siteId", siteId);
                        AddXtraParams(tempReport, "access", accessToken);
                        AddXtraParams(tempReport, "reportId", reportId);
                        AddXtraParams(tempReport, "transpose", string.IsNullOrEmpty(transpose) ? "0" : transpose);
                        JArray images = new JArray();
                        JObject rowdata = new JObject();

                        foreach (var imgs in imageColumns)
                        {
                            rowdata[imgs.Key] = imgs.Value;
                        }
                        images.Add(rowdata);

                        // In this branch the images go under the plain key Images instead of the
                        // workbook-prefixed one.
                        Globalfields.Add("Images", images);

                        AddJsonDataSource(tempReport, Globalfields);
                        tempReport.SaveLayoutToXml(memoryStr);
                        // SetData finds reportId among the parameters just added and updates the
                        // stored record; because it removes access first, the token is not
                        // persisted.
                        SetData(tempReport, url);

                        // Returns the layout just stored, or null if the record can no longer be
                        // found.
                        return _reportService.GetReportItem(reportId)?.layout;

                    }
                }
            }
        }

        /// <summary>
        /// Loads a stored report by id for the GUID route, using the session token instead of a
        /// query string. Workbook ids come from the stored record as a comma-separated list. Each
        /// workbook's views are fetched with the template's tab config and added in full, with a
        /// combined Images row, to one data source.
        /// </summary>
        private async Task<byte[]> MultipleWorkbookSubReportAsync(string reportId, string access)
        {
            List<string> workbooks = new List<string>();
            Dictionary<string, JArray> Globalfields = new Dictionary<string, JArray>();
            Dictionary<string, string> GlobalImages = new Dictionary<string, string>();
            DxReports reportData = null;


            string workbookId = string.Empty;
            string siteId = string.Empty;
            string accessToken = string.Empty;
            string transpose = string.Empty;
            string tabConfigId = string.Empty;
            string username = string.Empty;
            string contentUrl = string.Empty;
            XtraReport report = null;
            if (!string.IsNullOrEmpty(reportId))
            {
                reportData = _reportService.GetReportItem(reportId);

                if (reportData == null)
                {
                    throw new CustomExeption(404, "Report Data not found for " + reportId);
                }
                Console.WriteLine("Getting Sub Report Details 2...");

                // The tab config id comes from the template linked to the report, not from the
                // report record itself.
                var tabandTemplateConfig = _reportService.GetTabConfigIdByTemplateId(reportData.template_id);
                using (var memoryStr = new MemoryStream())
                {
                    memoryStr.Write(reportData.layout, 0, reportData.layout.Length);
                    report = XtraReport.FromXmlStream(memoryStr, true);
                    workbookId = reportData.workbook_id;
                    siteId = reportData.site_id;
                    accessToken = access;
                    tabConfigId = tabandTemplateConfig.tab_config_id.ToString();
                    Console.WriteLine("Getting Sub Report Parameters...");

                    // transpose is taken from the layout's own hidden parameter, as saved by an
                    // earlier load; it defaults to 0 below if absent.
                    for (int i = 0; i < report.Parameters.Count; i++)
                    {
                        if (report.Parameters[i].Name == "transpose")
                        {
                            transpose = report.Parameters[i].Value.ToString();
                            break;
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(transpose))
            {
                transpose = "0";
            }
            // Example: a workbook_id of a,b yields two workbooks fetched in that order; an empty
            // value yields one empty id.
            workbooks = workbookId.Split(",").ToList();
            Console.WriteLine("Getting Tableau Details for Sub Report ");
            // Convert.ToInt64 throws on an empty or non-numeric id, and GetDataAsync turns that
            // into a FaultException.
            var tableauconfigInfo = _tabConfigDAC.getTableauConfig(Convert.ToInt64(tabConfigId));

            foreach (var wbook in workbooks)
            {
                Console.WriteLine("Iterating through workbooks ");

                // Every call uses the same site and token; any workbook that comes back null
                // aborts the whole load with a 404.
                var wb = await _tableauService.WorkbookViews(tableauconfigInfo, wbook, siteId, accessToken);
                if (wb != null)
                {
                    // The whole comma-separated workbookId is passed, not the single wbook; the
                    // loader only uses it in its non-empty check.
                    var regResult = await LoadReportSubRepMetaDataAsyncV2(tableauconfigInfo, wb, workbookId, siteId, accessToken, transpose);
                    foreach (var val in wb.Workbook.Views.View)
                    {
                        // Image keys carry the workbook name as prefix, so equally named views in
                        // different workbooks do not collide; an exact repeat still throws.
                        GlobalImages.Add(wb.Workbook.Name + "_" + val.Name, val.Id);
                    }

                    foreach (var result in regResult)
                    {
                        // Dictionary.Add throws on a key already present, for example when the
                        // same workbook id is listed twice.
                        Globalfields.Add(result.Key, result.Value);
                    }

                    continue;
                }
                else
                {
                    throw new CustomExeption(404, "Workbook Not Found");
                }
            }


            // Reached only when reportId was empty; a blank report is then built from the
            // collected parameters.
            if (reportData == null)
            {

                report = new XtraReport { };

                report.Parameters.Clear();
                AddXtraParams(report, "workbookId", string.Join(',', workbooks));
                AddXtraParams(report, "siteId", siteId);
                AddXtraParams(report, "access", accessToken);
                AddXtraParams(report, "transpose", string.IsNullOrEmpty(transpose) ? "0" : transpose);
                AddXtraParams(report, "tabConfigId", tabConfigId);
                AddXtraParams(report, "username", username);
                AddXtraParams(report, "contentUrl", contentUrl);

                JArray images = new JArray();
                JObject rowdata = new JObject();

                foreach (var imgs in GlobalImages)
                {
                    rowdata[imgs.Key] = imgs.Value;
                }
                images.Add(rowdata);
                Globalfields.Add("Images", images);

                AddJsonDataSource(report, Globalfields);
                using (var memoryStr = new MemoryStream())
                {
                    report.SaveLayoutToXml(memoryStr);
                    return memoryStr.ToArray();
                }
            }
            else
            {
                if (report != null)
                {
                    Console.WriteLine("Report is not Null ");
                    // Only the first access parameter is removed before the current token is
                    // added, so the returned layout carries this caller's token instead of any
                    // stored one.
                    for (int i = 0; i < report.Parameters.Count; i++)
                    {
                        if (report.Parameters[i].Name == "access")
                        {
                            report.Parameters.RemoveAt(i);
                            break;
                        }
                    }
                    AddXtraParams(report, "access", accessToken);
                    JArray images = new JArray();
                    JObject rowdata = new JObject();

                    foreach (var imgs in GlobalImages)
                    {
                        rowdata[imgs.Key] = imgs.Value;

                    }
                    images.Add(rowdata);
                    // Images goes under the plain key, with workbook-prefixed view names inside.
                    Globalfields.Add("Images", images);

                    // Replaces the stored data source with one built from the data just fetched,
                    // so the returned layout embeds the current view data.
                    AddJsonDataSource(report, Globalfields);

                    using (var memoryStr = new MemoryStream())
                    {
                        report.SaveLayoutToXml(memoryStr);
                        return memoryStr.ToArray();
                    }

                }
                else
                {
                    throw new CustomExeption(400, "request Failed");
                }


            }
        }
        /// <summary>
        /// Main load path for http and https URLs. When reportId is in the query, values come from
        /// the stored report and only access is read from the query; otherwise all values come from
        /// the query string. Every workbook is fetched with the tab config and each view is capped
        /// at two rows. The result is attached as one JSON data source, together with
        /// FilterDataSet, ParameterDataSet and Images members.
        /// </summary>
        private async Task<byte[]> MultipleWorkbookReportAsync(string url, bool isSubreport)
        {
            List<string> workbooks = new List<string>();
            Uri settingsURL = new Uri(url);
            NameValueCollection query = HttpUtility.ParseQueryString(settingsURL.Query);
            Dictionary<string, JArray> Globalfields = new Dictionary<string, JArray>();
            Dictionary<string, string> GlobalImages = new Dictionary<string, string>();
            // FilterDataSet and ParameterDataSet each hold one row of empty strings, so the data
            // source always exposes these members and their two fields.
            Dictionary<string, string> data = new Dictionary<string, string>() { { "filterString", "" }, { "filterValue", "" } }; //Filter Dataset
            var jarray1 = new JArray { JObject.FromObject(data) };
            Globalfields.Add("FilterDataSet", jarray1);
            Dictionary<string, string> paramdata = new Dictionary<string, string>() { { "parameterString", "" }, { "parameterValue", "" } };
            var jarray2 = new JArray { JObject.FromObject(paramdata) };
            Globalfields.Add("ParameterDataSet", jarray2);

            DxReports reportData = null;

            string reportId = query.Get("reportId");
            string workbookId = string.Empty;
            string siteId = string.Empty;
            string accessToken = string.Empty;
            string transpose = string.Empty;
            string tabConfigId = string.Empty;
            string username = string.Empty;
            string contentUrl = string.Empty;
            XtraReport report = null;
            if (!string.IsNullOrEmpty(reportId))
            {
                reportData = _reportService.GetReportItem(reportId);

                if (reportData == null)
                {
                    throw new CustomExeption(404, "Report Data not found for " + reportId);
                }
                // As in the sub-report path, the tab config id comes from the template linked to
                // the stored report.
                var tabandTemplateConfig = _reportService.GetTabConfigIdByTemplateId(reportData.template_id);
                using (var memoryStr = new MemoryStream())
                {
                    memoryStr.Write(reportData.layout, 0, reportData.layout.Length);
                    report = XtraReport.FromXmlStream(memoryStr, true);
                    workbookId = reportData.workbook_id;
                    siteId = reportData.site_id;
                    // The token always comes from the current URL, never from the stored report.
                    accessToken = query.Get("access");
                    tabConfigId = tabandTemplateConfig.tab_config_id.ToString();
                    for (int i = 0; i < report.Parameters.Count; i++)
                    {
                        if (report.Parameters[i].Name == "transpose")
                        {
                            transpose = report.Parameters[i].Value.ToString();
                            break;
                        }
                    }
                }
            }
            else
            {
                // New-report path: every value comes from the query string, which
                // ValidateUrlParams has already checked for presence.
                workbookId = query.Get("workbookId");
                siteId = query.Get("siteId");
                accessToken = query.Get("access");
                transpose = query.Get("transpose");
                tabConfigId = query.Get("tabConfigId");
                username = query.Get("username");
                contentUrl = query.Get("contentUrl");
            }

            if (string.IsNullOrEmpty(transpose))
            {
                transpose = "0";
            }
            // The same comma split as the sub-report path; for example, a,b fetches workbook a and
            // then workbook b.
            workbooks = workbookId.Split(",").ToList();

            // An empty or non-numeric tabConfigId throws here and reaches the client as the
            // generic FaultException.
            var tableauconfigInfo = _tabConfigDAC.getTableauConfig(Convert.ToInt64(tabConfigId));

            foreach (var wbook in workbooks)
            {
                // A null workbook aborts the load with a 404, and any views already collected are
                // discarded.
                var wb = await _tableauService.WorkbookViews(tableauconfigInfo, wbook, siteId, accessToken);
                if (wb != null)
                {
                    // Uses the two-row overload, so main reports get at most two rows per view.
                    var regResult = await LoadReportMetaDataAsyncV2(tableauconfigInfo, wb, workbookId, siteId, accessToken, transpose);
                    foreach (var val in wb.Workbook.Views.View)
                    {
                        GlobalImages.Add(wb.Workbook.Name + "_" + val.Name, val.Id);
                    }

                    foreach (var result in regResult)
                    {
                        // Adding throws when a key repeats, for example when the same workbook id
                        // is listed twice.
                        Globalfields.Add(result.Key, result.Value);
                    }

                    continue;
                }
                else
                {
                    throw new CustomExeption(404, "Workbook Not Found");
                }
            }



            // New report: the hidden parameters written here, apart from access, are what SetData
            // or SetNewData store, so a later save keeps the workbook, site, config, user and
            // content URL.
            if (reportData == null)
            {
                report = new XtraReport { };
                report.Parameters.Clear();
                // Writes back the same comma-separated list that was split above.
                AddXtraParams(report, "workbookId", string.Join(',', workbooks));
                AddXtraParams(report, "siteId", siteId);
                AddXtraParams(report, "access", accessToken);
                AddXtraParams(report, "transpose", string.IsNullOrEmpty(transpose) ? "0" : transpose);
                AddXtraParams(report, "tabConfigId", tabConfigId);
                AddXtraParams(report, "username", username);
                AddXtraParams(report, "contentUrl", contentUrl);

                JArray images = new JArray();
                JObject rowdata = new JObject();

                foreach (var imgs in GlobalImages)
                {
                    rowdata[imgs.Key] = imgs.Value;

                }
                images.Add(rowdata);
                Globalfields.Add("Images", images);
                AddJsonDataSource(report, Globalfields);
                using (var memoryStr = new MemoryStream())
                {
                    report.SaveLayoutToXml(memoryStr);
                    return memoryStr.ToArray();
                }
            }
            else
            {
                if (report != null)
                {
                    // Drops the first access parameter so that the one added next is the only
                    // token on the returned layout.
                    for (int i = 0; i < report.Parameters.Count; i++)
                    {
                        if (report.Parameters[i].Name == "access")
                        {
                            report.Parameters.RemoveAt(i);
                            break;
                        }
                    }
                    AddXtraParams(report, "access", accessToken);
                    // reportId is added so that a later SetData on this layout updates this record
                    // instead of inserting a New Report.
                    AddXtraParams(report, "reportId", reportId);

                    JArray images = new JArray();
                    JObject rowdata = new JObject();

                    foreach (var imgs in GlobalImages)
                    {
                        rowdata[imgs.Key] = imgs.Value;

                    }
                    images.Add(rowdata);
                    // Images, FilterDataSet and ParameterDataSet sit beside the per-view keys at
                    // the top level of the JSON.
                    Globalfields.Add("Images", images);
                    AddJsonDataSource(report, Globalfields);

                    using (var memoryStr = new MemoryStream())
                    {
                        report.SaveLayoutToXml(memoryStr);
                        return memoryStr.ToArray();
                    }

                }
                else
                {
                    throw new CustomExeption(400, "request Failed");
                }
            }


        }

        /// <summary>
        /// Checks only that values are present, not their format. With reportId in the query, only
        /// access is required. Without it, workbookId, siteId, access, tabConfigId, username and
        /// contentUrl are all required, checked in that order so the first missing one names the
        /// error.
        /// </summary>
        private void ValidateUrlParams(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                    throw new CustomExeption(400, "Url is missing");

                // GetDataAsync only calls this after Uri.TryCreate has accepted the URL as
                // absolute, so this constructor does not throw on that path.
                Uri settingsURL = new Uri(url);
                NameValueCollection query = HttpUtility.ParseQueryString(settingsURL.Query);

                string workbookId = query.Get("workbookId");
                string siteId = query.Get("siteId");
                string accessToken = query.Get("access");
                string reportId = query.Get("reportId");
                string transpose = query.Get("transpose");
                string tabConfigId = query.Get("tabConfigId");
                string username = query.Get("username");
                string contentUrl = query.Get("contentUrl");

                if (string.IsNullOrEmpty(reportId))
                {
                    if (string.IsNullOrEmpty(workbookId))
                    {
                        throw new CustomExeption(400, "workbookId is missing");
                    }
                    if (string.IsNullOrEmpty(siteId))
                    {
                        throw new CustomExeption(400, "siteId is missing");
                    }
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        throw new CustomExeption(400, "acess is missing");
                    }
                    if (string.IsNullOrEmpty(tabConfigId))
                    {
                        throw new CustomExeption(400, "tabConfigId is missing");
                    }
                    if (string.IsNullOrEmpty(username))
                    {
                        throw new CustomExeption(400, "username is missing");
                    }
                    if (string.IsNullOrEmpty(contentUrl))
                    {
                        throw new CustomExeption(400, "contentUrl is missing");
                    }

                }
                else
                {
                    // transpose is optional in both cases; the loaders default it to 0.
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        throw new CustomExeption(400, "acess is missing");
                    }

                }

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Lists the cultures the report has localization items for, one entry per culture,
        /// skipping empty names and default in any letter case. Example: items for de-DE, de-DE and
        /// Default yield one entry with culture de-DE and a display name such as German (Germany).
        /// An unknown culture name makes GetCultureInfo throw, which the calling save turns into a
        /// FaultException.
        /// </summary>
        private List<ReportCultures> getReportLocalizations(XtraReport report)
        {
            List<ReportCultures> reportCultures = new List<ReportCultures>();
            // Grouping and then flattening reduce to the distinct Culture values, in order of
            // first appearance.
            var cultures = report.LocalizationItems.GroupBy(li => li.Culture).ToList().SelectMany(group => group.Select(item => item.Culture)).Distinct().ToList();
            foreach (var culture in cultures)
            {
                if (!string.IsNullOrEmpty(culture) && culture.ToLower() != "default")
                {
                    // DisplayName follows the runtime's UI language.
                    var cultureInfo = CultureInfo.GetCultureInfo(culture);
                    reportCultures.Add(new ReportCultures()
                    {
                        name = cultureInfo.DisplayName,
                        culture = culture
                    });
                }

            }
            return reportCultures;
        }
        /// <summary>
        /// Feeds the designer's report list. Keys are report ids, which the designer passes back as
        /// the url when a report is opened, and values are report names. Two reports with the same
        /// id would make ToDictionary throw.
        /// </summary>
        public override Dictionary<string, string> GetUrls()
        {
            try
            {
                return _reportService.GetAllReports().ToDictionary(
                   report => report.id, report => report.name);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error fetching report URLs: {ex.Message}");
                // Unlike GetDataAsync, this passes the original message through to the client.
                throw new DevExpress.XtraReports.Web.ClientControls.FaultException(ex.Message);
            }
        }

    }
}
