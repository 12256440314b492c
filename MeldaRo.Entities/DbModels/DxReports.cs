namespace MeldaRo.Entities.DbModels
{
    /// <summary>
    /// A stored report layout. id is a GUID string, given on creation.
    /// </summary>
    public class DxReports
    {
        public string id { get; set; } = Guid.NewGuid().ToString();
        public string name { get; set; }
        public byte[] layout { get; set; }
        public string display_name { get; set; }
        public string workbook_id { get; set; }
        public string site_id { get; set; }
        public long template_id { get; set; }
        public DateTime created_at { get; set; }
        public DateTime modified_at { get; set; }
        public bool deleted { get; set; }
        public string created_by { get; set; }
        public string modified_by { get; set; }
        public string? cultures { get; set; }
    }

    /// <summary>
    /// The template row a report is saved under, tied to its Tableau server config.
    /// </summary>
    public class Templates
    {
        public long id { get; set; }
        public string name { get; set; }
        public long tab_config_id { get; set; }
        public DateTime created_at { get; set; }
        public string created_by { get; set; }
        public DateTime modified_at { get; set; }
        public string modified_by { get; set; }
    }
}
