using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Unibase.Core.Helpers
{
    /// <summary>Stand-in (Unibase platform): reads an XML element into an object, whatever the
    /// element's name.</summary>
    public static class XmlHelper
    {
        public static T ParseXML<T>(string xml) where T : class
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(doc.DocumentElement.Name));
            using var reader = new StringReader(xml);
            return serializer.Deserialize(reader) as T;
        }
    }
}
