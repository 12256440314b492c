namespace MeldaRo.Entities
{
    /// <summary>
    /// A new report as the designer hands it to SaveReport, with the site it belongs to.
    /// </summary>
    public class ReportModel
    {
        public string name { get; set; }
        public byte[] layout { get; set; }
        public string display_name { get; set; }
        public string workbook_id { get; set; }
        public string site_id { get; set; }
        public string content_url { get; set; }
        public long tab_config_id { get; set; }
        public long template_id { get; set; }
        public string cultures { get; set; }
        public bool deleted { get; set; }
        public DateTime created_at { get; set; }
        public string created_by { get; set; }
        public DateTime modified_at { get; set; }
        public string modified_by { get; set; }
    }

    /// <summary>
    /// One stored mail, as GetMailByID returns it.
    /// </summary>
    public class MailBody
    {
        public MailBody(string createUser, string toAddress, string? subject, string? body)
        {
            this.createUser = createUser;
            this.toAddress = toAddress;
            this.subject = subject;
            this.body = body;
        }

        public string createUser { get; }
        public string toAddress { get; }
        public string? subject { get; }
        public string? body { get; }
    }
}
