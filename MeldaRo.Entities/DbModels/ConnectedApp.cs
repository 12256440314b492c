/*
 * Maps a row of ppserver connected_app_config. The row stores the kid, secret, client id and admin
 * user name of a connected app for one site, together with the id of the tableau_config it belongs
 * to. The database generates Id on insert, and the audit timestamps are DateTimeOffset values, so
 * each one keeps its offset.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MeldaRo.Entities.DbModels
{
    [Table("connected_app_config", Schema = "ppserver")]
    public class ConnectedApp
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        public long Id { get; set; }

        /// <summary>
        /// The property spelling KidConapp differs from the column name, and the Column attribute
        /// is what binds them.
        /// </summary>
        [Column("kid_connapp")]
        public string KidConapp { get; set; }

        [Column("secret_connapp")]
        public string SecretConnapp { get; set; }

        [Column("clientid_connapp")]
        public string ClientIdConnapp { get; set; }

        [Column("adminusername_connapp")]
        public string AdminUsernameConnapp { get; set; }

        [Column("site_name")]
        public string SiteName { get; set; }

        /// <summary>
        /// Unlike tab_config_id on Configure, this one is non-nullable and has no navigation
        /// property, so only the raw id is available.
        /// </summary>
        [Column("tab_config_id")]
        public long TabConfigId { get; set; }

        [Required]
        [Column("created_at")]
        public DateTimeOffset CreatedAt { get; set; }

        [Column("created_by")]
        public string CreatedBy { get; set; }

        [Required]
        [Column("modified_at")]
        public DateTimeOffset ModifiedAt { get; set; }

        [Column("modified_by")]
        public string ModifiedBy { get; set; }
    }
    
}
