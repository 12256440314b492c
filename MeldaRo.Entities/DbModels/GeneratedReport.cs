/*
 * Records one generated report file for a configuration and job, with an optional folder, the file
 * name and the path. The second constructor takes the generation time as text and turns it into
 * created_date through GetParsedDT.
 */
using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MeldaRo.Entities.DbModels
{
    public class GeneratedReport
    {
        [Key]
        public long gen_report_id { get; set; }

        public long config_id { get; set; }

        public long job_id { get; set; }

        public long? folder_id { get; set; }

        public string? gen_report_name { get; set; }

        public string? report_path { get; set; }

        public DateTime created_date { get; set; }

        public GeneratedReport() { }

        /// <summary>
        /// Parses text shaped as month-day-year, an underscore, then hour, minute and second joined
        /// by underscores on a 24-hour clock. The null format provider means the current culture is
        /// used.
        /// </summary>
        private DateTime GetParsedDT(string textDT)
        {
            try
            {
                // The parsed value has an unspecified kind. Converting it from the UTC zone keeps
                // the clock time unchanged and only marks it as UTC, so no offset is applied.
                return TimeZoneInfo.ConvertTimeToUtc(DateTime.ParseExact(textDT, "MM-dd-yyyy_HH_mm_ss", null), TimeZoneInfo.Utc);
            }
            catch (Exception)
            {
                // Text that is null or does not match the pattern is not an error: created_date
                // becomes DateTime.MinValue instead.
                return DateTime.MinValue;
            }
        }

        public GeneratedReport(long config_id, long job_id, string gen_report_name,
             long? folder_id, string report_path, string reportGeneratedDateTime)
        {
            this.config_id = config_id;
            this.job_id = job_id;
            this.gen_report_name = gen_report_name;
            this.folder_id = folder_id;
            this.report_path = report_path;
            this.created_date = GetParsedDT(reportGeneratedDateTime);
        }
    }
}
