/*
 * Links one site id to one template id, and the database generates id on insert.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace MeldaRo.Entities
{
    public class SiteTemplateMapping
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }
        public long site_id { get; set; }
        public long template_id { get; set; }

    }
}
