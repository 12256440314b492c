namespace MeldaRo.Entities.DbModels
{
    /// <summary>
    /// One burst setting of a config: the users or groups (a JSON array) and their filters.
    /// </summary>
    public class report_burst_configure_table
    {
        public long id { get; set; }
        public long config_id { get; set; }
        public string? filter_data { get; set; }
        public string? parameter_data { get; set; }
        public string users { get; set; }
        public int user_type { get; set; }
    }
}
