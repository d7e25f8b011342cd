using System;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: Tally (a desktop accounting program) as it answers XML over HTTP. An Import
    /// envelope's masters and vouchers (each TALLYMESSAGE's elements, by type and NAME, a voucher by its
    /// number) are kept: created when new, altered when known, and the answer counts them in
    /// IMPORTRESULT; an Export envelope answers the kept masters of its TYPE or ID, each in a TALLYMESSAGE. XML it cannot read
    /// is answered with a LINEERROR.</summary>
    public static class Tally
    {
        public static string Answer(string xml)
        {
            XDocument request;
            try
            {
                request = XDocument.Parse(xml);
            }
            catch (Exception ex)
            {
                return Envelope(new XElement("LINEERROR", "Could not read the XML: " + ex.Message), 0);
            }
            var kind = (string)request.Root?.Element("HEADER")?.Element("TALLYREQUEST") ?? "";
            if (kind.Trim().Equals("Export", StringComparison.OrdinalIgnoreCase))
            {
                var asked = ((string)request.Root.Element("HEADER")?.Element("ID") ?? (string)request.Root.Element("HEADER")?.Element("TYPE") ?? "").Trim().ToUpperInvariant();
                var messages = Store.All("tally")
                    .Where(m => asked == "" || asked.Contains((string)m["type"]))
                    .Select(m => new XElement("TALLYMESSAGE", XElement.Parse((string)m["xml"])));
                return Envelope(messages, 1);
            }
            int created = 0, altered = 0, errors = 0;
            var lines = new System.Collections.Generic.List<XElement>();
            foreach (var item in request.Descendants("TALLYMESSAGE").SelectMany(m => m.Elements()))
            {
                var name = (string)item.Attribute("NAME") ?? (string)item.Element("VOUCHERNUMBER") ?? (string)item.Attribute("REMOTEID");
                if (string.IsNullOrWhiteSpace(name))
                {
                    errors++;
                    lines.Add(new XElement("LINEERROR", item.Name.LocalName + " has no name"));
                    continue;
                }
                var key = item.Name.LocalName + "|" + name.Trim();
                if (Store.Find("tally", key) == null) created++;
                else altered++;
                Store.Keep("tally", key, new JObject { ["type"] = item.Name.LocalName, ["name"] = name.Trim(), ["xml"] = item.ToString(SaveOptions.DisableFormatting) });
            }
            var result = new XElement("IMPORTRESULT", new XElement("CREATED", created), new XElement("ALTERED", altered), new XElement("DELETED", 0),
                new XElement("LASTVCHID", 0), new XElement("LASTMID", 0), new XElement("COMBINED", 0), new XElement("IGNORED", 0), new XElement("ERRORS", errors), new XElement("CANCELLED", 0));
            return Envelope(new object[] { result, lines }, 1);
        }

        private static string Envelope(object data, int status)
        {
            return new XElement("ENVELOPE", new XElement("HEADER", new XElement("VERSION", 1), new XElement("STATUS", status)),
                new XElement("BODY", new XElement("DATA", data))).ToString(SaveOptions.DisableFormatting);
        }
    }
}
