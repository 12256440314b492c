using System.Text;
using MeldaRo.Entities;
using MeldaRo.Entities.DbModels;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using TelreNix.DAC.Interface;

namespace MeldaRo.ReportEngine.Birt.Service
{
    /// <summary>
    /// Names and places a run's files under the storage config's output root, stamps folders,
    /// and hands reports to the main server's SFTP and mail endpoints.
    /// </summary>
    public class StorageService : IStorageService
    {
        public const string DateTimeFormat = "MM-dd-yyyy_HH_mm_ss";
        private static readonly HttpClient Http = new HttpClient();
        private readonly TelreNix.DAC.Interface.IReportService _dbReportService;
        private readonly IFolderDAC _folderDAC;
        private readonly AppConfigConstants _appConfig;

        public StorageService(TelreNix.DAC.Interface.IReportService dbReportService, IFolderDAC folderDAC, IOptions<AppConfigConstants> appConfig)
        {
            _dbReportService = dbReportService;
            _folderDAC = folderDAC;
            _appConfig = appConfig.Value;
        }

        /// <summary>
        /// Writes FolderPath (relative to the output root, ending in "/": the job's folder, or the
        /// on-demand user's), SavedReportName (the custom or report name, "_" and the time when
        /// the custom timestamp is on, "_" and the filter value for multi-report runs),
        /// ZipReportName and ReportGeneratedDateTime.
        /// </summary>
        public void setReportFileName(Dictionary<string, string> jobData, bool onDemandFlag)
        {
            DateTime now = DateTime.Now;
            string folder = onDemandFlag ? jobData.GetValueOrDefault(ReportConstants.ASUSER) ?? ""
                : getParentPath(jobData.GetValueOrDefault(ReportConstants.ASUSER) ?? "", jobData[ReportConstants.FOLDERID])?.FolderPath ?? "";
            folder = folder.Trim('/', '\\');
            jobData[ReportConstants.FOLDERPATH] = folder == "" ? "" : folder + "/";

            string customName = jobData.GetValueOrDefault("customReportName") ?? "";
            string name = customName != "" ? customName : jobData[ReportConstants.REPORTNAME];
            if (bool.TryParse(jobData.GetValueOrDefault("customTimestampEnabled"), out bool stamped) && stamped)
            {
                string format = jobData.GetValueOrDefault("dateFormat") ?? "";
                name += "_" + now.ToString(format != "" ? format : DateTimeFormat);
            }
            jobData[ReportConstants.ZIPREPORTNAME] = name;
            if (bool.TryParse(jobData.GetValueOrDefault(ReportConstants.IS_MULTI_REPORT), out bool multi) && multi)
            {
                name += "_" + jobData[ReportConstants.FILTERVALUE];
            }
            jobData[ReportConstants.SAVEDREPORTNAME] = name;
            jobData[ReportConstants.REPORTGENERATEDATETIME] = now.ToString(DateTimeFormat);
        }

        /// <summary>
        /// The engine's output type for an export code of ReportConstants.EXPORTFORMAT, or else for
        /// a file extension (an on-demand request).
        /// </summary>
        public OutputType getFileOutputType(string exportType)
        {
            return ReportConstants.EXPORTFORMAT.GetValueOrDefault(exportType) switch
            {
                "PDF" or "Dynamic PDF" => OutputType.pdf,
                "XLSX" => OutputType.xlsx,
                "XLS" => OutputType.xls,
                "DOCX" => OutputType.word,
                "PPT" => OutputType.ppt,
                "HTML" => OutputType.html,
                "CSV" or "Dynamic CSV" => OutputType.csv,
                _ => getFileOutputTypeFromExtension(exportType)
            };
        }

        public OutputType getFileOutputTypeFromExtension(string exportTypeExtension)
        {
            return exportTypeExtension.ToLower() switch
            {
                "pdf" => OutputType.pdf,
                "xls" => OutputType.xls,
                "xlsx" => OutputType.xlsx,
                "csv" or "csvd" => OutputType.csv,
                "docx" => OutputType.word,
                "html" => OutputType.html,
                "ppt" => OutputType.ppt,
                _ => throw new CustomExeption(400, "Unsupported export format: " + exportTypeExtension)
            };
        }

        public long updateFolder(long folderId)
        {
            return _dbReportService.updateFolder(folderId, DateTime.Now);
        }

        /// <summary>
        /// The user's folder with id parentID and its parent folder; null when the user has no
        /// such folder.
        /// </summary>
        public FolderItem getParentPath(string tabUserName, string parentID)
        {
            var folders = _folderDAC.getFoldersbyTabUserName(tabUserName);
            var folder = folders.FirstOrDefault(f => f.Id.ToString() == parentID);
            if (folder == null)
            {
                return null;
            }
            var parent = folders.FirstOrDefault(f => f.Id == folder.ParentFolderId);
            return new FolderItem(folder.Id.ToString(), folder.FolderPath, folder.FolderName, parent?.Id.ToString(), parent?.FolderName)
            {
                CreatedTime = folder.CreatedDate,
                UpdatedTime = folder.UpdatedDate
            };
        }

        /// <summary>
        /// Asks the main server to upload the file to the job's SFTP targets (SftpIds), and records
        /// its answer for each target.
        /// </summary>
        public void InvokeSftpRequest(string filePath, Dictionary<string, string> jobData)
        {
            string sftpIds = jobData.GetValueOrDefault("SftpIds") ?? "";
            var response = Post<SFTPResponse>(_appConfig.sftpUploadEndpoint,
                new SftpUploadRequest(jobData.GetValueOrDefault(ReportConstants.SITE_NAME) ?? "", filePath, sftpIds));
            jobData[ReportConstants.SFTPDELIVERYSTATUS] = response.isSuccess.ToString();
            jobData[ReportConstants.SFTPDELIVERYINFO] = JsonConvert.SerializeObject(sftpIds.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(id => new { id = id.Trim(), success = response.isSuccess }));
            jobData[ReportConstants.DELIVERYSTATUS] = response.isSuccess.ToString();
        }

        /// <summary>
        /// Asks the main server to mail the generated report with this id to its config's mail
        /// list, and records its answer.
        /// </summary>
        public void SendEmailById(long generatedId, int mailId, Dictionary<string, string> jobData)
        {
            var response = Post<SMTPResponse>(_appConfig.pixelPerfectMailEndpoint, new SMTPBody { gen_id = generatedId.ToString() });
            jobData[ReportConstants.MAILDELIVERYSTATUS] = response.isSuccess.ToString();
            jobData[ReportConstants.DELIVERYSTATUS] = response.isSuccess.ToString();
        }

        /// <summary>
        /// Posts the body as JSON to the endpoint (relative to pixelPerfectHostName when it is
        /// not absolute) and reads the answer.
        /// </summary>
        private T Post<T>(string endpoint, object body)
        {
            var url = new Uri(new Uri(_appConfig.pixelPerfectHostName ?? endpoint), endpoint);
            using var response = Http.PostAsync(url, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
            string text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            return JsonConvert.DeserializeObject<T>(text);
        }
    }
}
