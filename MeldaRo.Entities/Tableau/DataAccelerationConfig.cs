/*
 * Binds the dataAccelerationConfig element of Tableau API XML. Its accelerationEnabled attribute
 * is kept as raw text, and the caller must interpret it.
 */
using System.Xml.Serialization;

namespace MeldaRo.Entities.Tableau
{
    [XmlRoot(ElementName = "dataAccelerationConfig", Namespace = "http://tableau.com/api")]
    public class DataAccelerationConfig
    {
        [XmlAttribute(AttributeName = "accelerationEnabled")]
        public string AccelerationEnabled { get; set; }
    }
}
