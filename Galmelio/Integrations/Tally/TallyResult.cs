/*
 * Holds the result of a Tally import: created, altered and error counts plus an error message.
 * ToObject fills it from the reply XML with XPath queries, not through the serializer attributes.
 */
using System.Xml.Serialization;
using System.Xml;

namespace Galmelio.Integrations.Tally
{
    [XmlRoot(ElementName = "channel")]
    public class TallyResult
    {
        [XmlElement(ElementName = "Created")]
        public int Created { get; set; }
        [XmlElement(ElementName = "Altered")]
        public int Altered { get; set; }
        [XmlElement(ElementName = "Errors")]
        public int Errors { get; set; }
        [XmlElement(ElementName = "ErrorMessage")]
        public string ErrorMessage { get; set; }

        public static TallyResult ToObject(string xml)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            var result = new TallyResult();
            // SelectNodes(...)[0] yields null when nothing matches, so a reply without a RESPONSE
            // root leaves the message empty.
            var node = xmlDocument.SelectNodes("/RESPONSE")[0];           
            result.ErrorMessage = node==null?"": node.InnerText;
            node = xmlDocument.SelectNodes("/ENVELOPE/BODY/DATA/IMPORTRESULT/CREATED")[0];
            // A missing count node gives 0; present text that is not an integer makes int.Parse
            // throw.
            result.Created = node == null ? 0 : int.Parse(node.InnerText);
            node = xmlDocument.SelectNodes("/ENVELOPE/BODY/DATA/IMPORTRESULT/ALTERED")[0];
            result.Altered = node == null ? 0 : int.Parse(node.InnerText);
            node = xmlDocument.SelectNodes("/ENVELOPE/BODY/DATA/IMPORTRESULT/ERRORS")[0];
            result.Errors = node == null ? 0 : int.Parse(node.InnerText);
            // A LINEERROR message, when present, replaces any text taken from RESPONSE.
            node = xmlDocument.SelectNodes("/ENVELOPE/BODY/DATA/LINEERROR")[0];
            if (node != null)
                result.ErrorMessage = node.InnerText;
            return result;
        }
    }
}
