/*
 * XML shapes for a view and a list of views in the API namespace, with every attribute kept as a
 * string.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace MeldaRo.Entities.Tableau
{
    [XmlRoot(ElementName = "view", Namespace = "http://tableau.com/api")]
    public class View
    {

        [XmlElement(ElementName = "tags", Namespace = "http://tableau.com/api")]
        public Tags Tags { get; set; } = new Tags();

        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "contentUrl")]
        public string ContentUrl { get; set; }

        [XmlAttribute(AttributeName = "createdAt")]
        public string CreatedAt { get; set; }

        [XmlAttribute(AttributeName = "updatedAt")]
        public string UpdatedAt { get; set; }

        [XmlAttribute(AttributeName = "viewUrlName")]
        public string ViewUrlName { get; set; }
    }

    [XmlRoot(ElementName = "views", Namespace = "http://tableau.com/api")]
    public class Views
    {

        /// <summary>
        /// A list marked with XmlElement maps repeated view elements directly under views, with no
        /// extra wrapper element.
        /// </summary>
        [XmlElement(ElementName = "view", Namespace = "http://tableau.com/api")]
        public List<View> View { get; set; }
    }

}
