/*
 * XML shapes for Tableau REST replies: a tsResponse envelope holding one workbook element in the
 * tableau.com/api namespace, a site with an id, and empty project and owner types.
 */
using System.Xml.Serialization;

namespace MeldaRo.Entities.Tableau
{
    /// <summary>
    /// The tsResponse envelope of a workbook query.
    /// </summary>
    [XmlRoot(ElementName = "tsResponse", Namespace = "http://tableau.com/api")]
    public class WorkbookTsResponse
    {
        [XmlElement(ElementName = "workbook", Namespace = "http://tableau.com/api")]
        public Workbook Workbook { get; set; }
    }

    public class Site
    {
        /// <summary>
        /// The site id is read from an XML attribute, not a child element.
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }
    }

    public class Project
    {
    }

    public class Owner
    {
    }
}
