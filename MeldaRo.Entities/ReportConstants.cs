/*
 * Shared string constants: key names, separators, file extensions, status field names, and a map
 * from export format codes to labels. The fields are static but neither const nor readonly, so an
 * assignment anywhere changes the value for every later reader in the process.
 */
using System.Collections.Generic;

namespace MeldaRo.Entities
{
    public static class ReportConstants
    {
        /// <summary>
        /// Returns the fixed text "local" on every call and reads no configuration.
        /// </summary>
        public static string GetEnvType()
        {
            return "local";
        }

        /// <summary>
        /// Each value is literal text with its own casing and separators, such as "JobID",
        /// "exportLength" and "selected_Columns". The text is not derived from the field name, so
        /// renaming a field keeps the text, while editing the text changes it for every user of the
        /// field.
        /// </summary>
        public static string JOBID = "JobID";
        public static string CONFIGID = "ConfigID";
        public static string SERVER = "Server";
        public static string USERNAME = "Username";
        public static string ASUSER = "Asuser";
        public static string PASSWORD = "Password";
        public static string APIVERSION = "ApiVersion";
        public static string JSONDATA = "JSONData";
        public static string FILTERDATA = "FilterData";
        public static string PARAMETERDATA = "ParameterData";
        public static string VIEWURL = "ViewURL";
        public static string REPORTNAME = "ReportName";
        public static string EXPORTTYPE = "ExportType";
        public static string EXPORTLENGTH = "exportLength";
        public static string ALLEXPORTTYPE = "AllExportType";
        public static string PERMISSION = "Permission";
        public static string FOLDERID = "FolderID";
        public static string MAIL_EXPORT = "MAIL_EXPORT";
        public static string MAIL_ID = "Mail_ID";
        public static string SELECTED_COLUMNS = "selected_Columns";
        public static string SITE_NAME = "siteName";
        public static string CLIENT_OFFSET = "client_offset";
        public static string FILTER_MAP = "available_parameter_data";
        public static string FILELOCATION = "FileLocation";
        public static string WORKBOOKURL = "WorkbookUrl";
        public static string GOOGLEDRIVEEXPORT = "isGoogleDrive";
        public static string GOOGLEDRIVESRVACC = "google_service_account";
        public static string COMMENTSDATA = "Comments";
        public static string AUTH_TYPE = "AUTH_TYPE";
        public static string PAT_TOKEN_NAME = "PAT_TOKEN_NAME";
        public static string PAT_TOKEN_SECRET = "PAT_TOKEN_SECRET";        
        public static string FILTERBYSTATUS = "filterByEnabled";
        public static string SEPARATEMAIL = "isSeparateMail";
        public static string FILTERBY = "filterBy";
        public static string MAPPINGID = "mappingId";
        public static string IS_MULTI_REPORT = "is_multi_report";
        public static string MULTI_REPORT_DATA = "multi_report_data";
        public static string FILE_LIST = "file_list";
        public static string IS_PAGINATED_REPORT = "isPaginatedReport";
        public static string PAGINATED_REPORT_DATA = "paginatedReportData";
        public static string CULTURE = "culture";
        public static string REPORT_BURST_CONFIG = "ReportBurstConfig";
        public static string IS_REPORT_BURST_JOB = "IsReportBurstJob";
        public static string ASUSEREMAIL = "ASUserEmail";
        public static string SAVEDREPORTNAME = "SavedReportName";
        public static string ZIPREPORTNAME = "ZipReportName";
        public static string FILTERVALUE = "FilterValue";
        public static string FOLDERPATH = "FolderPath";
        public static string REPORTGENERATEDATETIME = "ReportGeneratedDateTime";
        public static string IMAGES = "Image";
        public static string IMAGEURL = "ImageURL";
        public static string IMAGESIZE = "ImageSize";
        public static string VIEWID = "ViewID";
        public static string SITEID = "SiteID";
        public static string ASSITEID = "ASSiteID";
        public static string USERID = "UserID";
        public static string URLFILTER = "urlFilter";
        public static string ASUSERID = "ASUserID";
        public static string TOKEN = "Token";
        public static string USERTOKEN = "UserToken";
        public static string USE_ENCODED_VALUE = "useEncodedValue";
        /// <summary>
        /// AND and EQUAL are the two characters of the name=value&amp;name=value form, and COMMA,
        /// TAB and PIPE below are the separator characters.
        /// </summary>
        public static string AND = "&";
        public static string EQUAL = "=";
        public static string PNG = "png";
        public static string COMMA = ",";
        public static string DOT = ".";
        public static string UNDERSCORE = "_";
        public static string TAB = "\t";
        public static string PIPE = "|";
        public static string EMPTY_STRING = "";
        public static string NEW_LINE = "\n";
        public static string FORWARD_SLASH = "/";
        /// <summary>
        /// These are lowercase "true" and "false", but bool.ToString() gives "True" and "False". A
        /// case-sensitive comparison against these values therefore does not match a formatted
        /// bool.
        /// </summary>
        public static string TRUE = "true";
        public static string FALSE = "false";
        /// <summary>
        /// Extensions have no leading dot, so "report" + DOT + CSV gives "report.csv". The tsv and
        /// psv extensions name tab-separated and pipe-separated text, which match TAB and PIPE
        /// above.
        /// </summary>
        public static string CSV = "csv";
        public static string TSV = "tsv";
        public static string PSV = "psv";
        public static string TXT = "txt";
        /// <summary>
        /// Names for schedule and run values: next run, start and end times, error text, data
        /// length, counts, and the creation and delivery statuses for each channel.
        /// </summary>
        public static string NEXTSCHEDULERUN = "next_Schedule_run";
        public static string REPORTGENSTART = "reportGen_startTime";
        public static string REPORTGENEND = "reportGen_endTime";
        public static string EXCEPTION = "exception";
        public static string DATALENGTH = "data_Length";
        public static string CREATIONSTATUS = "creation_status";
        public static string DELIVERYSTATUS = "delivery_status";
        public static string MAILDELIVERYSTATUS = "mail_delivery_status";
        public static string SFTPDELIVERYSTATUS = "sftp_delivery_status";
        public static string SFTPDELIVERYINFO = "sftp_delivery_info";
        public static string GDRIVEDELIVERYSTATUS = "gdrive_delivery_status";
        public static string PAGECOUNT = "page_count";
        public static string ROWCOUNT = "row_count";
        public static string COLUMNSEXPORTED = "columns_exported";
        /// <summary>
        /// UTC_TIMEZONE is the three-letter text "UTC", not a TimeZoneInfo object.
        /// </summary>
        public static string UTC_TIMEZONE = "UTC";
        public static string ISLASTEXPORTTYPE = "isLastExportType";
        public static string DISTRIBUTION_TYPE = "distributionType";
        public static string ZIPFILEPATH = "zipFilePath";
        public static string REPORTERRORMESSAGE = "report_error_message";
        /// <summary>
        /// Keys are strings, so an integer code must be converted first: EXPORTFORMAT["6"] gives
        /// "CSV" and EXPORTFORMAT["7"] gives "Dynamic CSV". The indexer throws KeyNotFoundException
        /// for an unlisted key such as "10", or for "zip", because the default comparer is
        /// case-sensitive. TryGetValue avoids the throw. The dictionary is static and mutable, so
        /// an entry added at run time is seen by all callers.
        /// </summary>
        public static Dictionary<string, string> EXPORTFORMAT = new Dictionary<string, string>(){
            { "1", "PDF" },
            { "2", "XLSX" },
            { "3", "DOCX" },
            { "4", "PPT" },
            { "5", "HTML" },
            { "6", "CSV" },
            { "7", "Dynamic CSV" },
            { "8", "XLS" },
            { "9", "Dynamic PDF" },
            { "ZIP", "ZIP" }
        };
    }
}
