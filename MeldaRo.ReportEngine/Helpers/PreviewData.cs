using DevExpress.Drawing;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using System.Data;
using MeldaRo.Entities;
using MeldaRo.Entities.Tableau;
using MeldaRo.TableauEngine.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MeldaRo.ReportEngine.Helpers
{
    /// <summary>
    /// The data and images of a stored report's workbooks, read through the report's parameters
    /// workbookId (comma separated), siteId, access (the user's token) and transpose, from the
    /// active Tableau server.
    /// </summary>
    public class PreviewData
    {
        private readonly ITableauFactoryService _tableauService;

        public PreviewData(ITableauFactoryService tableauService)
        {
            _tableauService = tableauService;
        }

        /// <summary>
        /// Every view of the report's workbooks as a "Workbook_View" data set, each value typed as
        /// the designer types it (number, then boolean, else text). With transpose "1", a view
        /// holding Measure_Name columns is turned one column per measure, as the designer does.
        /// </summary>
        public async Task<Dictionary<string, JArray>> LoadReportDataAsyncV3(ParameterCollection parameters, string filters)
        {
            var data = new Dictionary<string, JArray>();
            string siteId = Value(parameters, "siteId"), access = Value(parameters, "access");
            foreach (var workbook in await Workbooks(parameters))
            {
                foreach (var view in await _tableauService.GetViewsInParallelInWithBatchesV2(workbook.Views.View, siteId, access, false))
                {
                    string json = Value(parameters, "transpose") == "1" && view.Data.Contains("Measure_Name")
                        ? Transpose(ReportHelpers.CSVJsonContent(view.Data, ","))
                        : ReportHelpers.CSVJsonContent(view.Data, ",");
                    var rows = JArray.Parse(json);
                    foreach (var cell in rows.Children<JObject>().SelectMany(row => row.Properties()))
                    {
                        string text = cell.Value.ToString().Replace(",", string.Empty);
                        cell.Value = double.TryParse(text, out double number) ? number : bool.TryParse(text, out bool flag) ? flag : cell.Value;
                    }
                    data[$"{workbook.Name}_{view.viewName}"] = rows;
                }
            }
            return data;
        }

        /// <summary>
        /// Puts into each picture box bound to [Images.Workbook_View] (or [Workbook_View]) the image
        /// of that view, imageColumns mapping "Workbook_View" to the view id.
        /// </summary>
        public async Task LoadPictureBoxAsync(XtraReport report, ParameterCollection parameters, Dictionary<string, string> imageColumns, string filters)
        {
            var contentUrls = (await Workbooks(parameters)).SelectMany(w => w.Views.View).ToDictionary(v => v.Id, v => v.ContentUrl);
            var boxes = report.AllControls<XRPictureBox>().Where(b => b.ExpressionBindings.Count > 0)
                .Select(b => (Box: b, ViewId: imageColumns.GetValueOrDefault(b.ExpressionBindings[0].Expression.Trim('[', ']').Replace("Images.", ""))))
                .Where(x => x.ViewId != null && contentUrls.ContainsKey(x.ViewId)).ToList();
            if (boxes.Count == 0)
            {
                return;
            }
            var images = _tableauService.GetImagesWithIds(new Dictionary<string, string>
            {
                [ReportConstants.VIEWURL] = string.Join(",", boxes.Select(x => contentUrls[x.ViewId!]).Distinct()),
                [ReportConstants.SITEID] = Value(parameters, "siteId"),
                [ReportConstants.USERTOKEN] = Value(parameters, "access"),
            });
            foreach (var (box, viewId) in boxes)
            {
                box.ImageSource = new ImageSource(DXImage.FromStream(new MemoryStream(Convert.FromBase64String(images[viewId!]))));
                box.ImageUrl = "";
            }
        }

        private async Task<List<Workbook>> Workbooks(ParameterCollection parameters)
        {
            var workbooks = new List<Workbook>();
            foreach (string workbookId in Value(parameters, "workbookId").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var response = await _tableauService.WorkbookViews(workbookId, Value(parameters, "siteId"), Value(parameters, "access"));
                workbooks.Add(response?.Workbook ?? throw new CustomExeption(404, "Workbook Not Found"));
            }
            return workbooks;
        }

        private static string Value(ParameterCollection parameters, string name)
        {
            return parameters.FirstOrDefault(p => p.Name == name)?.Value?.ToString() ?? "";
        }

        /// <summary>
        /// Pivots on the Measure_Name column: the other columns of the first measure keep their
        /// names, each measure's Measure_Value column becomes its own.
        /// </summary>
        private static string Transpose(string json)
        {
            var table = JsonConvert.DeserializeObject<DataTable>(json)!;
            string pivot = table.Columns.Cast<DataColumn>().First(c => c.ColumnName.Contains("Measure_Name")).ColumnName;
            string[] values = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c != pivot).ToArray();
            var pivoted = ReportHelpers.PivotTable(table, pivot, values);
            var measures = table.Rows.Cast<DataRow>().Select(r => r[pivot].ToString()).Distinct().ToList();
            for (int h = 0; h < measures.Count; h++)
            {
                foreach (string column in values)
                {
                    string name = $"{column}_{measures[h]}";
                    if (column.Contains("Measure_Value"))
                    {
                        pivoted.Columns[name]!.ColumnName = name.Replace("_Measure_Values", string.Empty);
                    }
                    else if (h == 0)
                    {
                        pivoted.Columns[name]!.ColumnName = column;
                    }
                    else
                    {
                        pivoted.Columns.Remove(name);
                    }
                }
            }
            return ReportHelpers.DataTableToJsonObj(pivoted);
        }
    }
}
