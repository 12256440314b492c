/*
 * Binds the pagination element of Tableau API XML. The page number, page size and total are kept
 * as strings. The caller must parse them, for example page size 100 with 250 available means three
 * pages.
 */
using System.Xml.Serialization;

namespace MeldaRo.Entities.Tableau
{
    [XmlRoot(ElementName = "pagination", Namespace = "http://tableau.com/api")]
    public class Pagination
    {
        [XmlAttribute(AttributeName = "pageNumber")]
        public string PageNumber { get; set; }

        [XmlAttribute(AttributeName = "pageSize")]
        public string PageSize { get; set; }

        [XmlAttribute(AttributeName = "totalAvailable")]
        public string TotalAvailable { get; set; }
    }
}
