/*
 * Turns an XML import reply into created, altered and error counts plus an error text, reading
 * fixed element paths and defaulting absent ones to zero or empty.
 */
using System.Xml.Serialization;

namespace Galmelio.Integrator.Core
{
    /// <summary>
    /// ToObject reads by XPath, so these serializer names do not affect its parsing.
    /// </summary>
    [XmlRoot("channel")]
    public class TallyResult
    {
        [XmlElement("Created")]
        public int Created { get; set; }

        [XmlElement("Altered")]
        public int Altered { get; set; }

        [XmlElement("Errors")]
        public int Errors { get; set; }

        [XmlElement("ErrorMessage")]
        public string ErrorMessage { get; set; }

        public static TallyResult ToObject(string xml)
        {
            var xdoc = new System.Xml.XmlDocument();
            xdoc.LoadXml(xml);

            var tallyResult = new TallyResult();

            // Indexing an empty XmlNodeList gives null, so a missing node falls back to a default
            // instead of throwing.
            var nodeResponse = xdoc.SelectNodes("/RESPONSE")[0];
            tallyResult.ErrorMessage = nodeResponse == null ? "" : nodeResponse.InnerText;

            var nodeCreated = xdoc.SelectNodes("/ENVELOPE/BODY/DATA/IMPORTRESULT/CREATED")[0];
            // int.Parse throws on non-integer text, so blank CREATED text fails the whole call.
            tallyResult.Created = nodeCreated == null ? 0 : int.Parse(nodeCreated.InnerText);

            var nodeAltered = xdoc.SelectNodes("/ENVELOPE/BODY/DATA/IMPORTRESULT/ALTERED")[0];
            tallyResult.Altered = nodeAltered == null ? 0 : int.Parse(nodeAltered.InnerText);

            var nodeErrors = xdoc.SelectNodes("/ENVELOPE/BODY/DATA/IMPORTRESULT/ERRORS")[0];
            tallyResult.Errors = nodeErrors == null ? 0 : int.Parse(nodeErrors.InnerText);

            // A LINEERROR element replaces any RESPONSE text set above.
            var nodeErrorMessage = xdoc.SelectNodes("/ENVELOPE/BODY/DATA/LINEERROR")[0];
            if (nodeErrorMessage != null)
                tallyResult.ErrorMessage = nodeErrorMessage.InnerText;

            return tallyResult;
        }
    }
}
