using System.Data;
using MeldaRo.TableauEngine;
using Newtonsoft.Json;

namespace MeldaRo.ReportEngine.Helpers
{
    /// <summary>
    /// Turns Tableau's CSV view data into the JSON and tables the designer works with.
    /// </summary>
    public static class ReportHelpers
    {
        public static string CSVJsonContent(string csv, string delimiter)
        {
            return CsvConverter.ToJson(csv, delimiter);
        }

        /// <summary>
        /// One column per value column and distinct value of pivotColumn, named
        /// "{valueColumn}_{pivotValue}"; the n-th row holds the n-th source row of each pivot value.
        /// Example: rows (West, Sales, 5), (West, Profit, 2) pivoted on the second column give one
        /// row with Region_Sales, Region_Profit, Value_Sales and Value_Profit.
        /// </summary>
        public static DataTable PivotTable(DataTable source, string pivotColumn, string[] valueColumns)
        {
            var groups = source.Rows.Cast<DataRow>().GroupBy(r => r[pivotColumn].ToString()).ToList();
            var result = new DataTable();
            foreach (var group in groups)
            {
                foreach (string column in valueColumns)
                {
                    result.Columns.Add($"{column}_{group.Key}", source.Columns[column]!.DataType);
                }
            }
            for (int i = 0; i < groups.Max(g => g.Count()); i++)
            {
                var row = result.NewRow();
                foreach (var group in groups.Where(g => g.Count() > i))
                {
                    foreach (string column in valueColumns)
                    {
                        row[$"{column}_{group.Key}"] = group.ElementAt(i)[column];
                    }
                }
                result.Rows.Add(row);
            }
            return result;
        }

        public static string DataTableToJsonObj(DataTable table)
        {
            return JsonConvert.SerializeObject(table);
        }
    }
}
