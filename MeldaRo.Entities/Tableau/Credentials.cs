/*
 * XML shape of a credentials element: a token attribute plus site and user child elements. User
 * reads only the id attribute, and XmlSerializer skips any other user attributes.
 */
using System.Xml.Serialization;
using MeldaRo.Entities.DbModels;

namespace MeldaRo.Entities.Tableau
{
    [XmlRoot(ElementName = "credentials", Namespace = "http://tableau.com/api")]
    public class Credentials
    {

        [XmlAttribute(AttributeName = "token")]
        public string Token { get; set; }

        [XmlElement(ElementName = "site")]
        public Site Site { get; set; }

        [XmlElement(ElementName = "user")]
        public User User { get; set; }
    }

    public class User
    {
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

    }
}
