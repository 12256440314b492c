/*
 * Request body for on-demand report generation, plus a lowercase filterData type that repeats the
 * members of FilterData. Its flags are plain bool and clientOffset is an int, so values missing
 * from the input read as false and 0. On ReportRequest the matching fields are nullable or strings
 * instead.
 */
using System.Collections.Generic;

namespace MeldaRo.Entities
{
    public class OnDemandRequestBody
    {
        public string jsonData { get; set; }

        public string filterData { get; set; }

        public string parameterData { get; set; }

        public string userName { get; set; }

        public string filterString { get; set; }

        public string contentUrl { get; set; }

        public string timeStamp { get; set; }

        public string baseUrl { get; set; }

        public string siteName { get; set; }

        public List<string> workbookUrl { get; set; }

        public string selectedColumns { get; set; }

        public bool transposeData { get; set; }

        public string dynamicCsvOutputDelimiter { get; set; }

        public string dataSourceDashboard { get; set; }

        public string customReportName { get; set; }

        public bool enableTimeStamp { get; set; }

        public string dateFormat { get; set; }

        public bool encapsulateDataEnabled { get; set; }

        public bool generateTxtEnabled { get; set; }

        public bool multiReport { get; set; }

        /// <summary>
        /// Uses MultiReportData with FilterData entries, while ReportRequest uses MultiReport with
        /// FilterList entries, so mapping between the two copies member by member.
        /// </summary>
        public MultiReportData multiReportData { get; set; }

        // Paginated Report
        public bool isPaginatedReport { get; set; }

        /// <summary>
        /// Typed as object, so readers must test or convert its runtime type before use.
        /// </summary>
        public object paginatedReportData { get; set; }

        public string reportName { get; set; }

        public string outputFormat { get; set; }

        public string dataSourceSheet { get; set; }

        public int clientOffset { get; set; }

        public string sheets { get; set; }
    }

    /// <summary>
    /// Has no inheritance link to FilterData, so an instance of one cannot be passed where the
    /// other is expected.
    /// </summary>
    public class filterData
    {
        public string name { get; set; }
        public string value { get; set; }
        public string encodedValue { get; set; }
        public bool useEncodedValue { get; set; }
        public string filterType { get; set; }
        public string minRange { get; set; }
        public string maxRange { get; set; }
        public bool isAllSelected { get; set; } // New property for selectAll

    }
}
