/*
 * Maps a row of ppserver mail_table that holds one mail's recipient text, subject, body and
 * attachment text. Each row is owned by a creating user and optionally tied to a tableau_config
 * id. Configure rows refer to it through mail_id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MeldaRo.Entities.DbModels
{
    [Table("mail_table", Schema = "ppserver")]
    public class MailTable
    {
        [Key]
        [Column("mail_id")]
        public long mail_id { get; set; }

        [Column("create_user")]
        public string create_user { get; set; }

        [Column("to_address")]
        public string to_address { get; set; }

        [Column("subject")]
        public string? subject { get; set; }

        [Column("body")]
        public string? body { get; set; }

        [Column("attachments")]
        public string? attachments { get; set; }

        [Column("created_date")]
        public DateTime? created_date { get; set; }

        [Column("updated_date")]
        public DateTime? updated_date { get; set; }

        [Column("tab_config_id")]
        public long? tab_config_id { get; set; }

        /// <summary>
        /// mail_uuid is kept only in memory. It is never stored or loaded, so a queried row has it
        /// null.
        /// </summary>
        [NotMapped]
        public string? mail_uuid { get; set; }
    }
}
