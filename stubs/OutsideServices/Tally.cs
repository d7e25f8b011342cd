using System;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: Tally (a desktop accounting program) as it answers XML over HTTP. An Import
    /// envelope's masters and vouchers (each TALLYMESSAGE's elements, by type and NAME, a voucher by its
    /// number) are kept: created when new, altered when known, and the answer counts them in
    /// IMPORTRESULT. A master is kept as Tally holds it, whatever the import's layout: its name, its GUID
    /// (the one given, else the one it has, else a new one) and its parent group as its own children, and
    /// its other fields, all trimmed; a voucher as given. An Export envelope answers the kept masters of
    /// its TYPE or ID, each in a TALLYMESSAGE. XML it cannot read is answered with a LINEERROR.</summary>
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
                var kept = Store.Find("tally", key);
                if (kept == null) created++;
                else altered++;
                var held = item.Name.LocalName == "VOUCHER" ? item : Master(item, name.Trim(), kept);
                Store.Keep("tally", key, new JObject { ["type"] = item.Name.LocalName, ["name"] = name.Trim(), ["xml"] = held.ToString(SaveOptions.DisableFormatting) });
            }
            var result = new XElement("IMPORTRESULT", new XElement("CREATED", created), new XElement("ALTERED", altered), new XElement("DELETED", 0),
                new XElement("LASTVCHID", 0), new XElement("LASTMID", 0), new XElement("COMBINED", 0), new XElement("IGNORED", 0), new XElement("ERRORS", errors), new XElement("CANCELLED", 0));
            return Envelope(new object[] { result, lines }, 1);
        }

        private static XElement Master(XElement item, string name, JObject kept)
        {
            var guid = item.Descendants("GUID").Select(g => g.Value.Trim()).FirstOrDefault(g => g != "")
                ?? (kept == null ? null : (string)XElement.Parse((string)kept["xml"]).Element("GUID")) ?? Guid.NewGuid().ToString();
            var parent = item.Descendants("PARENT").Select(p => p.Value.Trim()).FirstOrDefault();
            var fields = new XElement(item.Name, item.Elements());
            fields.Descendants().Where(e => e.Name == "GUID" || e.Name == "PARENT").Remove();
            foreach (var field in fields.Descendants().Where(e => !e.HasElements))
                field.Value = field.Value.Trim();
            return new XElement(item.Name, new XAttribute("NAME", name), new XElement("GUID", guid), parent == null ? null : new XElement("PARENT", parent), fields.Elements());
        }

        private static string Envelope(object data, int status)
        {
            return new XElement("ENVELOPE", new XElement("HEADER", new XElement("VERSION", 1), new XElement("STATUS", status)),
                new XElement("BODY", new XElement("DATA", data))).ToString(SaveOptions.DisableFormatting);
        }
    }
}
