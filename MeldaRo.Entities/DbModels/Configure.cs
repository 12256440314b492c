/*
 * Maps one row of the ppserver configure_table, which holds a report configuration: its data
 * source, filters and parameters, timing, delivery and export options, most of them as raw
 * strings. The mail_id, folder_id and tab_config_id columns link the row to a MailTable, a Folder
 * and a tableau_config through navigation properties. Jobs holds the Job rows, each of which
 * carries a config_id and a Configure reference. NotMapped properties exist only in memory, so
 * whoever loads a row must fill them. FirstCulture parses the cultures JSON column and returns the
 * culture code of its first entry.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json;

namespace MeldaRo.Entities.DbModels
{
    /// <summary>
    /// Every mapped property names its column explicitly, so renaming a C# property does not change
    /// the column it binds to.
    /// </summary>
    [Table("configure_table", Schema = "ppserver")]
    public class Configure
    {
        /// <summary>
        /// By Entity Framework convention an int key is generated by the store on insert, so a new
        /// row keeps 0 here until it is saved.
        /// </summary>
        [Key]
        [Column("config_id")]
        public int config_id { get; set; }

        [Column("as_user")]
        public string? as_user { get; set; }

        [Column("filter_data")]
        public string? filter_data { get; set; }

        [Column("parameter_data")]
        public string? parameter_data { get; set; }

        [Column("image_data")]
        public string image_data { get; set; }

        [Column("frequency")]
        public string? frequency { get; set; }

        [Column("view_content_url")]
        public string view_content_url { get; set; }

        [Column("report_name")]
        public string? report_name { get; set; }

        [Column("export_type")]
        public string export_type { get; set; }

        [Column("created_date")]
        public DateTime created_date { get; set; }

        [Column("updated_date")]
        public DateTime updated_date { get; set; }

        [Column("data_source_workbook")]
        public string data_source_workbook { get; set; }

        [Column("start_time")]
        public DateTime start_time { get; set; }

        [Column("end_time")]
        public DateTime end_time { get; set; }

        /// <summary>
        /// TypeName fixes the store type to bigint. Being nullable, the column can hold no interval
        /// at all. The same pattern is used for folder_id, mail_id, max_runs and tab_config_id.
        /// </summary>
        [Column("sch_interval", TypeName = "bigint")]
        public long? sch_interval { get; set; }

        [Column("permission")]
        public int permission { get; set; }

        [Column("status")]
        public int status { get; set; }

        /// <summary>
        /// Null means the configuration is in no folder, and the Folder navigation then stays null.
        /// </summary>
        [Column("folder_id", TypeName = "bigint")]
        public long? folder_id { get; set; }

        [Column("is_export")]
        public int is_export { get; set; }

        [Column("mail_id", TypeName = "bigint")]
        public long? mail_id { get; set; }

        [Column("selected_columns")]
        public string selected_columns { get; set; }

        [Column("site_name")]
        public string site_name { get; set; }

        [Column("client_offset")]
        public string? client_offset { get; set; }

        [Column("available_parameter_data")]
        public string available_parameter_data { get; set; }

        [Column("max_runs", TypeName = "bigint")]
        public long? max_runs { get; set; }

        [Column("runs", TypeName = "bigint")]
        public long runs { get; set; }

        [Column("schedule_data")]
        public string? schedule_data { get; set; }

        [Column("transpose_data")]
        public bool? transpose_data { get; set; }

        [Column("sftp_enabled")]
        public bool? sftp_enabled { get; set; }

        [Column("dynamic_csv_delimiter")]
        public string dynamic_csv_delimiter { get; set; }

        [Column("is_report_burst")]
        public bool? is_report_burst { get; set; }

        [Column("tab_config_id", TypeName = "bigint")]
        public long? tab_config_id { get; set; }

        [Column("data_source_dashboard")]
        public string? data_source_dashboard { get; set; }

        [Column("is_google_drive")]
        public bool? is_google_drive { get; set; }

        [Column("encryption_enabled")]
        public bool? encryption_enabled { get; set; }

        [Column("encryption_password")]
        public string? encryption_password { get; set; }

        [Column("next_time")]
        public DateTime? next_time { get; set; }

        [Column("modified_by")]
        public string? modified_by { get; set; }

        [Column("modified_at")]
        public DateTime? modified_at { get; set; }

        [Column("prev_config")]
        public string? prev_config { get; set; }

        [Column("is_embeded")]
        public bool? is_embeded { get; set; }

        [Column("sftp_ids")]
        public string? sftp_ids { get; set; }

        [Column("custom_report_name")]
        public string? custom_report_name { get; set; }

        [Column("date_format")]
        public string date_format { get; set; }

        [Column("is_customreport_timestamp_enabled")]
        public bool? is_customreport_timestamp_enabled { get; set; }

        [Column("is_generate_txt_enabled")]
        public bool? is_generate_txt_enabled { get; set; }

        [Column("is_encapsulate_data_enabled")]
        public bool? is_encapsulate_data_enabled { get; set; }

        [Column("filter_by_enabled")]
        public bool? filter_by_enabled { get; set; }

        [Column("filter_by")]
        public string? filter_by { get; set; }

        [Column("mapping_id")]
        public long? mapping_id { get; set; }

        [Column("is_separate_mail")]
        public bool? is_separate_mail { get; set; }

        /// <summary>
        /// Entity Framework neither reads nor writes the four NotMapped properties, so a freshly
        /// queried row has them null until the caller sets them.
        /// </summary>
        [NotMapped]
        public string username { get; set; }

        [NotMapped]
        public string server { get; set; }

        [NotMapped]
        public string api_version { get; set; }

        [NotMapped]
        public string? zip_file_path { get; set; }

        /// <summary>
        /// Mail is filled only if it is loaded explicitly, or lazily through the virtual property
        /// when proxies are in use. Otherwise it stays null even when mail_id has a value.
        /// </summary>
        [ForeignKey("mail_id")]
        public virtual MailTable Mail { get; set; } // Navigation property

        [ForeignKey("folder_id")]
        public virtual Folder Folder { get; set; }

        [ForeignKey("tab_config_id")]
        public virtual tableau_config TableauConfig { get; set; }

        [Column("cultures")]
        public string? cultures { get; set; }

        [NotMapped]
        public string? FirstCulture
        {
            get
            {
                Console.WriteLine("Inside FirstCulture");
                // A null or empty cultures value returns null before any parsing.
                if (string.IsNullOrEmpty(cultures)) return null;
                try
                {
                    Console.WriteLine("Raw Cultures JSON: " + cultures);
                    // System.Text.Json matches property names case-sensitively by default, so
                    // entries need a lowercase culture key. For example,
                    // [{"culture":"fr-FR","name":"French"}] returns fr-FR. A JSON null, an empty
                    // array or a first entry without culture also gives null, and the catch turns
                    // malformed JSON into null instead of an exception.
                    var cultureList = JsonSerializer.Deserialize<List<Culture>>(cultures);
                    return cultureList?.FirstOrDefault()?.culture;
                }
                catch { return null; }
            }
        }


        /// <summary>
        /// The collection starts as an empty list, so a new instance can take jobs without a null
        /// check.
        /// </summary>
        public ICollection<Job> Jobs { get; set; } = new List<Job>();

    }

    /// <summary>
    /// Describes one element of the cultures JSON array. FirstCulture reads only culture, and name
    /// is carried along unused by this code.
    /// </summary>
    public class Culture
    {
        public string? culture { get; set; }
        public string? name { get; set; }
    }
}
