namespace MeldaRo.Entities.DbModels
{
    /// <summary>
    /// Where generated reports are written; one row is expected.
    /// </summary>
    public class StorageConfig
    {
        public long id { get; set; }
        public string ReportsOutputPath { get; set; }
        public string EnvironmentType { get; set; }
        public string? GsReportPath { get; set; }
        public bool status { get; set; }
    }

    public class SftpConfig
    {
        public long id { get; set; }
        public string folder { get; set; }
    }

    public class SmtpConfig
    {
        public long id { get; set; }
        public bool? is_primary { get; set; }
    }

    public class ServiceUrlConfig
    {
        public long id { get; set; }
        public string Url { get; set; }
        public bool Status { get; set; }
    }

    /// <summary>
    /// Filters (a JSON FiltersDto) and mail list (a JSON object with a "list" array) of one user
    /// mapping.
    /// </summary>
    public class UserMapping
    {
        public long id { get; set; }
        public string? Filters { get; set; }
        public string? MailList { get; set; }
    }
}
