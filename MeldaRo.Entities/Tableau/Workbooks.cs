/*
 * Binds the workbooks element of Tableau API XML and maps a single workbook child into the
 * Workbook property.
 */
using System.Xml.Serialization;

namespace MeldaRo.Entities.Tableau
{ 
    [XmlRoot(ElementName = "workbooks", Namespace = "http://tableau.com/api")]
    public class Workbooks
    {
        [XmlElement(ElementName = "workbook", Namespace = "http://tableau.com/api")]
        public Workbook Workbook { get; set; }
    }
}
