using System;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: Busy (a desktop accounting program) as it takes masters and vouchers over HTTP:
    /// the XML in the MasterXML or VchXML header is kept (a master by its type and name, a voucher by its
    /// type and number) and the answer is the Result header, T when kept, F with a Description when the
    /// XML cannot be read. A query (SC 1, Qry) on Master1 by type and name or alias, or on Tran1 by
    /// voucher type and number, is answered as a rowset of the kept ones (z:row with name and code).</summary>
    public static class Busy
    {
        public static void Answer(HttpRequest request, HttpResponse response)
        {
            if ((string)request.Headers["SC"] == "1" && !string.IsNullOrEmpty(request.Headers["Qry"]))
            {
                response.WriteAsync(BusyQuery.Rows(request.Headers["Qry"])).Wait();
                return;
            }
            string master = request.Headers["MasterXML"], voucher = request.Headers["VchXML"];
            var xml = string.IsNullOrEmpty(master) ? voucher : master;
            XElement root;
            try
            {
                root = XElement.Parse(xml ?? "");
            }
            catch (Exception ex)
            {
                response.Headers["Result"] = "F";
                response.Headers["Description"] = "Could not read the XML: " + ex.Message.Replace("\r", " ").Replace("\n", " ");
                return;
            }
            string key = string.IsNullOrEmpty(master)
                ? "voucher|" + (string)request.Headers["Vchtype"] + "|" + ((string)root.Element("VchNo") ?? "")
                : "master|" + (string)request.Headers["MasterType"] + "|" + ((string)request.Headers["MasterName"] ?? (string)root.Element("Name") ?? root.Name.LocalName);
            var code = (string)Store.Find("busy", key)?["code"] ?? Store.Next("busycode").ToString();
            Store.Keep("busy", key, new JObject { ["xml"] = root.ToString(SaveOptions.DisableFormatting), ["sc"] = (string)request.Headers["SC"], ["code"] = code, ["key"] = key });
            response.Headers["Result"] = "T";
            response.Headers["Description"] = "Saved " + key;
        }
    }
}
