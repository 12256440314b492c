/*
 * XML shape of a workbook element, with child elements for views, project, owner, acceleration
 * settings and tags, plus attributes. Views holds the list of View entries.
 */
using System.Xml.Serialization;

namespace MeldaRo.Entities.Tableau
{
    [XmlRoot(ElementName = "workbook", Namespace = "http://tableau.com/api")]
    public class Workbook
    {

        [XmlElement(ElementName = "views", Namespace = "http://tableau.com/api")]
        public Views Views { get; set; }

        [XmlElement(ElementName = "project", Namespace = "http://tableau.com/api")]
        public Project Project { get; set; }

        [XmlElement(ElementName = "owner", Namespace = "http://tableau.com/api")]
        public Owner Owner { get; set; }

        [XmlElement(ElementName = "dataAccelerationConfig", Namespace = "http://tableau.com/api")]
        public DataAccelerationConfig DataAccelerationConfig { get; set; }

        [XmlElement(ElementName = "tags", Namespace = "http://tableau.com/api")]
        public Tags Tags { get; set; } = new Tags();

        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "description")]
        public string Description { get; set; }

        [XmlAttribute(AttributeName = "contentUrl")]
        public string ContentUrl { get; set; }

        [XmlAttribute(AttributeName = "webpageUrl")]
        public string WebpageUrl { get; set; }

        /// <summary>
        /// Attribute values are kept as text: showTabs="true" yields the string "true", and size
        /// and createdAt are not parsed into numbers or dates.
        /// </summary>
        [XmlAttribute(AttributeName = "showTabs")]
        public string ShowTabs { get; set; }

        [XmlAttribute(AttributeName = "size")]
        public string Size { get; set; }

        [XmlAttribute(AttributeName = "createdAt")]
        public string CreatedAt { get; set; }

        [XmlAttribute(AttributeName = "updatedAt")]
        public string UpdatedAt { get; set; }

        [XmlAttribute(AttributeName = "encryptExtracts")]
        public string EncryptExtracts { get; set; }

        [XmlAttribute(AttributeName = "defaultViewId")]
        public string DefaultViewId { get; set; }
    }

}
