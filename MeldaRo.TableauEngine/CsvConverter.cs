using Microsoft.VisualBasic.FileIO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MeldaRo.TableauEngine
{
    /// <summary>
    /// Turns CSV text (a header row, then data rows) into a JSON array with one object per row,
    /// keyed by the header names, every value a string.
    /// </summary>
    public static class CsvConverter
    {
        public static string ToJson(string csv, string delimiter = ",")
        {
            var rows = new JArray();
            using var parser = new TextFieldParser(new StringReader(csv)) { HasFieldsEnclosedInQuotes = true };
            parser.SetDelimiters(delimiter);
            string[]? header = parser.EndOfData ? null : parser.ReadFields();
            while (header != null && !parser.EndOfData)
            {
                string[] fields = parser.ReadFields() ?? [];
                var row = new JObject();
                for (int i = 0; i < header.Length; i++)
                {
                    row[header[i]] = i < fields.Length ? fields[i] : "";
                }
                rows.Add(row);
            }
            return JsonConvert.SerializeObject(rows);
        }
    }
}
