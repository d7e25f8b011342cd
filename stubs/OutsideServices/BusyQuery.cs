using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: Busy's answer to a query (SC 1): the kept master of a Master1 query's type whose
    /// name or alias is asked, or the kept voucher of a Tran1 query's type and number, as an XML rowset.</summary>
    public static class BusyQuery
    {
        public static string Rows(string query)
        {
            XNamespace rs = "urn:schemas-microsoft-com:rowset", z = "#RowsetSchema";
            var match = Regex.Match(query, @"(Mastertype|VchType)=(\d+) and (name|alias|VchNo)='((?:[^']|'')*)'", RegexOptions.IgnoreCase);
            var type = match.Groups[2].Value;
            var field = match.Groups[3].Value.ToLowerInvariant();
            var value = match.Groups[4].Value.Replace("''", "'").Trim();
            var kept = !match.Success ? null
                : field == "alias" ? Store.All("busy").FirstOrDefault(k => ((string)k["key"] ?? "").StartsWith("master|" + type + "|") && (string)XElement.Parse((string)k["xml"]).Element("Alias") == value)
                : Store.Find("busy", (field == "vchno" ? "voucher|" : "master|") + type + "|" + value);
            var rows = kept == null ? null : new XElement(z + "row", new XAttribute("name", (string)XElement.Parse((string)kept["xml"]).Element("Name") ?? value),
                new XAttribute("code", (string)kept["code"]), new XAttribute("VchCode", (string)kept["code"]));
            return new XElement("xml", new XAttribute(XNamespace.Xmlns + "rs", rs), new XAttribute(XNamespace.Xmlns + "z", z),
                new XElement(rs + "data", rows)).ToString(SaveOptions.DisableFormatting);
        }
    }
}
