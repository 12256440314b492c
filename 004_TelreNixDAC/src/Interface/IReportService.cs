using MeldaRo.Entities;
using MeldaRo.Entities.DbModels;
using Microsoft.Extensions.Configuration;

namespace TelreNix.DAC.Interface
{
    /// <summary>
    /// Reports, templates, scheduled jobs and their configs, as ReportService reads and writes them.
    /// </summary>
    public interface IReportService
    {
        public IConfiguration Configuration { get; }
        public DxReports GetReportItem(string reportId);
        public Task<DxReports> GetReportItemAsync(string reportId);
        public DxReports GetReportItemByName(string reportName);
        public Task<DxReports> GetReportItemByNameAsync(string reportName);
        public Templates GetReportTemplateByName(string reportName);
        public Task<Templates> GetReportTemplateByNameAsync(string reportName);
        public void SaveReport(ReportModel report);
        public void UpdateReport(DxReports report);
        public void DeleteReport(string reportId);
        public long saveGeneratedReportName(GeneratedReport report);
        public long updateFolder(long folderId, DateTime updatedDate);
        public int UpdateJobRuns(long configId);
        public int UpdateConfigStatus(long config_id, int status);
        public Configure GetConfigInfo(long config_id);
        public Job GetJob(string jobId);
        public Dictionary<string, string> GetJobData(string jobID);
        public List<Job> GetActiveReportBurstById(long jobId);
        public bool IsReportBurstJob(string jobID);
        public List<report_burst_configure_table> GetReportBurstConfig(int configID);
        public ReportBurstConfigureWrapper GetReportBurstJobData(string jobID);
        public StorageConfig GetStorageConfig();
        public string GetServiceUrl();
        public MailBody GetMailByID(long mailId);
        public Templates GetTabConfigIdByTemplateId(long template_id);
        public List<DxReports> GetAllReports();
        public Task<List<DxReports>> GetAllReportsAsync();
    }
}
