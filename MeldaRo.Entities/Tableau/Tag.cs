/*
 * Binds a single tag element of Tableau API XML, exposing its label attribute.
 */
using System.Xml.Serialization;

namespace MeldaRo.Entities.Tableau
{
    [XmlRoot(ElementName = "tag", Namespace = "http://tableau.com/api")]
    public class Tag
    {
        [XmlAttribute(AttributeName = "label")]
        public string Label { get; set; }
    }
}
