/*
 * Holds three label texts and a report name; null! silences nullable warnings while each starts
 * out null.
 */
using System;

namespace MeldaRo.ReportEngine.PredefinedReports
{
    public class Labels
    {
        public String Label1 { get; set; } = null!;
        public String Label2 { get; set; } = null!;
        public String Label3 { get; set; } = null!;
        public String ReportName { get; set; } = null!;        
    }
}
