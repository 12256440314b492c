/*
 * Maps a row of ppserver pat_user, which stores a token name, token secret and Tableau token for a
 * server, with a lock flag and a creation time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MeldaRo.Entities.DbModels
{
    [Table("pat_user", Schema = "ppserver")]
    public class PATUser
    {
        /// <summary>
        /// Id has no Column attribute, so its column name follows the Entity Framework convention,
        /// and the database generates its value.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Column("pat_token_name")]
        public string? PatTokenName { get; set; }

        [Column("pat_token_secret")]
        public string? PatTokenSecret { get; set; }

        [Column("tableau_token")]
        public string? TableauToken { get; set; }

        /// <summary>
        /// The C# name Locked binds to the is_locked column.
        /// </summary>
        [Column("is_locked")]
        public bool Locked { get; set; }

        [Column("server")]
        public string Server { get; set; }

        [Column("created_at")]
        public DateTime CreatedAt { get; set; }
    }
}
