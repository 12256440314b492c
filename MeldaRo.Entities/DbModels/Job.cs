/*
 * Defines two shapes of a job row. Job links back to its Configure through config_id and the
 * Configure navigation, and it is the element type of Configure.Jobs. job_table is a flat variant
 * without navigation that adds tab_config_id and a next_time string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MeldaRo.Entities.DbModels
{
    
    public class Job
    {    
        [Key]
        public int job_id { get; set; }

        public int config_id { get; set; }

        public int status { get; set; }

        public string report_engine_name { get; set; }

        public DateTime created_date { get; set; }

        public DateTime updated_date { get; set; }

        public Configure Configure { get; set; }

    }

    public class job_table
    {
        [Key]
        public int job_id { get; set; }
        public int config_id { get; set; }

        public int status { get; set; }

        public string report_engine_name { get; set; }

        public DateTime created_date { get; set; }

        public DateTime updated_date { get; set; }

        public long tab_config_id { get; set; }

        /// <summary>
        /// next_time has only a getter, so nothing in these classes can assign it and a new
        /// instance holds null.
        /// </summary>
        public string? next_time { get; }


    }
}
