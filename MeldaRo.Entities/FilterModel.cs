/*
 * Filter payload in which MultiReportData holds Filters, which holds the list of FilterData
 * entries. ParameterData adds nothing, so parameters share the filter shape.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MeldaRo.Entities
{
    [DataContract]
    public class MultiReportData {
        [DataMember]
        public Filters filters { get; set; }
    }

    [DataContract]
    public class Filters {
        [DataMember]
        public List<FilterData> list { get; set; }
    }

    public class FilterData
    {
        public string name { get; set; }
        public string value { get; set; }
        public string encodedValue { get; set; }
        public bool useEncodedValue { get; set; }
        public string filterType { get; set; }
        /// <summary>
        /// Range bounds are kept as text and are not parsed into numbers or dates.
        /// </summary>
        public string minRange { get; set; }
        public string maxRange { get; set; }
        public bool isAllSelected { get; set; } // New property for selectAll
    }

    public class ParameterData: FilterData
    {
    }
}
