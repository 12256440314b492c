/*
 * Connection configuration record, keyed by id through the Key attribute.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace MeldaRo.Entities.Tableau
{
    public class TableauConfig
    {
        [Key]
        public long id { get; set; }
        public string server { get; set; }
        public string name { get; set; }
        public string api_version { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        /// <summary>
        /// status is a plain bool and is false by default.
        /// </summary>
        public bool status { get; set; }

        public string site_name {get;set;}

        public string pat_token_name {get;set;}

        public string pat_token_secrete {get;set;}

        /// <summary>
        /// auth_type is free text, and nothing here checks it against which credential fields are
        /// filled.
        /// </summary>
        public string auth_type {get;set;}

    }
}
