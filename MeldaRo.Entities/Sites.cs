/*
 * Site record with audit fields and a link to its configuration.
 */
using System;
using MeldaRo.Entities.DbModels;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection.Emit;

namespace MeldaRo.Entities
{
    public class Sites
    {
        
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }
        public string name { get; set; }
        public string content_url { get; set; }
        public string tableau_id { get; set; }
        public DateTime created_date { get; set; }
        public string created_by { get; set; }
        /// <summary>
        /// The update fields are nullable, unlike the created ones, so a row that was never updated
        /// can leave them empty.
        /// </summary>
        public DateTime? updated_date { get; set; }
        public string? updated_by { get; set; }
        /// <summary>
        /// Stores the key, while tabConfig holds the loaded object.
        /// </summary>
        public long tab_config_id {get; set;}
        public tableau_config tabConfig { get; set; }

    }
}
