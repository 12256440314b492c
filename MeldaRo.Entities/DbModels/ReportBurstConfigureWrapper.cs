/*
 * Bundles a string-to-string map of job data with a list of report_burst_configure_table rows.
 * Both properties start null.
 */
using System.Collections.Generic;

namespace MeldaRo.Entities.DbModels
{
    public class ReportBurstConfigureWrapper
    {
        public Dictionary<string, string> JobData { get; set; }
        public List<report_burst_configure_table> ReportBurstConfigure { get; set; }
    }
}
