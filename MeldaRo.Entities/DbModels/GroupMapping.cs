/*
 * Maps a row of ppserver group_mapping. The row names a mapping for one site's workbook and
 * dashboard, stores its user mapping list as a single text value, and has a boolean Status and
 * creation and modification audit fields.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MeldaRo.Entities.DbModels
{
    [Table("group_mapping", Schema = "ppserver")]
    public class GroupMapping
    {
        [Key]
        [Column("id")]
        public long Id { get; set; }

        [Column("site_name")]
        public String SiteName { get; set; }

        [Column("mapping_name")]
        public string MappingName { get; set; }

        [Column("workbook_name")]
        public String WorkbookName { get; set; }

        [Column("dashboard_name")]
        public string DashboardName { get; set; }

        [Column("user_mapping_list")]
        public string UserMappingList { get; set; }

        /// <summary>
        /// Status is a plain bool here, while most other tables in these models store status as an
        /// int.
        /// </summary>
        [Column("status")]
        public bool Status { get; set; }

        /// <summary>
        /// These audit fields are DateTime, unlike the DateTimeOffset fields in ConnectedApp, so no
        /// offset is stored with them.
        /// </summary>
        [Column("created_at")]
        public DateTime CreatedAt { get; set; }

        [Column("created_by")]
        public string CreatedBy { get; set; }

        [Column("modified_at")]
        public DateTime ModifiedAt { get; set; }

        [Column("modified_by")]
        public string ModifiedBy { get; set; }
    }
}
