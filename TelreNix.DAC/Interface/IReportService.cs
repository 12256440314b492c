using MeldaRo.Entities;
using MeldaRo.Entities.DbModels;

namespace TelreNix.DAC.Interface
{
    /// <summary>
    /// Reports, templates, scheduled jobs and their configs, as ReportService reads and writes them.
    /// </summary>
    public interface IReportService
    {
        /// <summary>
        /// Report ids are strings here, while configs, folders and templates use long ids.
        /// </summary>
        public DxReports GetReportItem(string reportId);
        public DxReports GetReportItemByName(string reportName);
        public Templates GetReportTemplateByName(string reportName);
        public void SaveReport(ReportModel report);
        public void UpdateReport(DxReports report);
        public void DeleteReport(string reportId);
        public long saveGeneratedReportName(GeneratedReport report);
        /// <summary>
        /// The caller passes the date to stamp, rather than the implementation reading the clock.
        /// </summary>
        public long updateFolder(long folderId, DateTime updatedDate);
        public int UpdateJobRuns(long configId);
        public int UpdateConfigStatus(long config_id, int status);
        public Configure GetConfigInfo(long config_id);
        public Dictionary<string, string> GetJobData(string jobID);
        public bool IsReportBurstJob(string jobID);
        public ReportBurstConfigureWrapper GetReportBurstJobData(string jobID);
        /// <summary>
        /// Takes no key, so it relies on there being a single storage row.
        /// </summary>
        public StorageConfig GetStorageConfig();
        public Templates GetTabConfigIdByTemplateId(long template_id);
        public List<DxReports> GetAllReports();
    }
}
