/*
 * Report request model plus JSON-like text builders for its filter payloads. MultiReport and
 * PaginatedReport each wrap a FiltersDto, and their ToString calls FiltersDto.ToString, which
 * joins the ToString of each FilterList. SftpUploadRequest bundles the three strings of an SFTP
 * upload.
 */
using System.Collections.Generic;
using System.Web;

namespace MeldaRo.Entities
{
    /// <summary>
    /// Flags here are bool?, so null means the value was not given. ClientOffset is text rather
    /// than a number, and WorkbookUrl is an array.
    /// </summary>
    public class ReportRequest
    {
        public string SiteName { get; set; }
        public string BaseUrl { get; set; }
        public string UserName { get; set; }
        public string ApiVersion { get; set; }
        public string[] WorkbookUrl { get; set; }
        public bool? MultiReport { get; set; }
        public MultiReport MultiReportData { get; set; }

        public bool? IsPaginatedReport { get; set; }

        public PaginatedReport PaginatedReportData { get; set; }

        public string FilterString { get; set; }
        public string ContentUrl { get; set; }
        public string TimeStamp { get; set; }
        public string JsonData { get; set; }
        public string FilterData { get; set; }
        public string ParameterData { get; set; }
        public string SelectedColumns { get; set; }
        public string AdminUserName { get; set; }
        public string AdminPassword { get; set; }
        public string ConfigFilePath { get; set; }
        public string Sheets { get; set; }
        public string ClientOffset { get; set; }
        public string DataSourceSheet { get; set; }
        public string ReportName { get; set; }
        public string OutputFormat { get; set; }
        public bool? TransposeData { get; set; }
        public string DynamicCsvOutputDelimiter { get; set; }
        public string TabConfigId { get; set; }
        public string DataSourceDashboard { get; set; }
        public string CustomReportName { get; set; }
        public string DateFormat { get; set; }
        public bool? GenerateTxtEnabled { get; set; }
        public bool? EncapsulateDataEnabled { get; set; }
        public bool? EnableTimeStamp { get; set; }
        public string access { get; set; }
        public string culture { get; set; }
    }

    public class MultiReport
    {
        public FiltersDto Filters { get; set; }

        /// <summary>
        /// Puts the FiltersDto text between quotes as the filters value, so with Filters null the
        /// result is {"filters":""}.
        /// </summary>
        public override string ToString()
        {
            string res = "{\"filters\":\"" + this.Filters?.ToString() + "\"}";
            return res;
        }
    }

    public class FiltersDto
    {
        public List<FilterList> List { get; set; }

        /// <summary>
        /// A null List gives {"list": null} and an empty one gives {"list": []}. Two entries a and
        /// b give {"list": [a, b]}, with each entry written by its own ToString and joined by a
        /// comma and a space.
        /// </summary>
        public override string ToString()
        {
            return "{\"list\": " + (List != null ? "[" + string.Join(", ", List) + "]" : "null") + "}";
        }
    }

    public class FilterList
    {
        public string EncodedValue { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string FilterType { get; set; }
        public bool? useEncodedValue { get; set; }
        public bool? isAllSelected { get; set; }
        /// <summary>
        /// A bool? prints as True, False or an empty string for null. isAllSelected is not written
        /// out. Text values are escaped for a JSON string.
        /// </summary>
        public override string ToString()
        {
            // Fields are written in a fixed order: encodedValue, name, value, useEncodedValue,
            // filterType. For example, a Name of He said "hi" is written as He said \"hi\".
            string res = "{\"encodedValue\":\"" + HttpUtility.JavaScriptStringEncode(this.EncodedValue) + "\", " + "\"name\":\"" + HttpUtility.JavaScriptStringEncode(this.Name) + "\", " + "\"value\":\"" + HttpUtility.JavaScriptStringEncode(this.Value) + "\", " + "\"useEncodedValue\":\"" + this.useEncodedValue + "\", " + "\"filterType\":\"" + HttpUtility.JavaScriptStringEncode(this.FilterType) + "\"}";
            return res;
        }
    }

    public class ParameterDataList
    {
        public string EncodedValue { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public bool? useEncodedValue { get; set; }
        /// <summary>
        /// Writes four fields and no filterType, and puts the text values in as they are, with no
        /// encoding step.
        /// </summary>
        public override string ToString()
        {
            string res = "{\"encodedValue\":\"" + this.EncodedValue + "\", " + "\"name\":\"" + this.Name + "\", " + "\"value\":\"" + this.Value + "\", " + "\"useEncodedValue\":\"" + this.useEncodedValue + "\"}";
            return res;
        }

    }

    public class PaginatedReport
    {
        public FiltersDto Filters { get; set; }

        /// <summary>
        /// Gives the same text shape as MultiReport.ToString, so the result is {"filters":""} when
        /// Filters is null.
        /// </summary>
        public override string ToString()
        {
            string res = "{\"filters\":\"" + this.Filters?.ToString() + "\"}";
            return res;
        }
    }

    public class SftpUploadRequest
    {
        public string SiteName { get; set; }
        public string FilePath { get; set; }

        public string SftpIds { get; set; }

        /// <summary>
        /// Allows construction with no arguments, for example with object initializers.
        /// </summary>
        public SftpUploadRequest()
        {
        }

        /// <summary>
        /// All three parameters are strings, so passing them in the wrong order still compiles. The
        /// order is site name, then file path, then ids.
        /// </summary>
        public SftpUploadRequest(string siteName, string filePath, string sftpIds)
        {
            SiteName = siteName;
            FilePath = filePath;
            SftpIds = sftpIds;
        }
    }
}
