/*
 * Binds the tags element of Tableau API XML. Each tag child becomes one entry in TagList, which
 * starts empty rather than null when no tag is present.
 */
using System.Xml.Serialization;

namespace MeldaRo.Entities.Tableau
{
    [XmlRoot(ElementName = "tags", Namespace = "http://tableau.com/api")]
    public class Tags
    {
        [XmlElement(ElementName = "tag", Namespace = "http://tableau.com/api")]
        public List<Tag> TagList { get; set; } = new List<Tag>();

    }
}
