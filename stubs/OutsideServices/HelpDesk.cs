using System.Linq;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: the help desk's users. supportuser_updatesupportuser keeps a user by its
    /// unibaseid (name, phone, e-mail, stage); supportuser_getsupportuser answers the users kept for the
    /// contact it names.</summary>
    public static class HelpDesk
    {
        public static JToken GetUsers(JObject payload)
        {
            var contact = Json.Text(payload, "contactid") ?? "";
            return new JArray(Store.All("supportuser").Where(u => (string)u["contactid"] == contact));
        }

        public static JToken UpdateUser(JObject payload)
        {
            var id = Json.Text(payload, "unibaseid");
            if (string.IsNullOrEmpty(id))
                return new JObject { ["success"] = false, ["message"] = "unibaseid is required" };
            var user = Store.Find("supportuser", id) ?? new JObject { ["unibaseid"] = id, ["contactid"] = "" };
            user["contactname"] = Json.Text(payload, "username");
            user["phonenumber"] = Json.Text(payload, "phonenumber");
            user["emailaddress"] = Json.Text(payload, "email");
            user["stagename"] = Json.Text(payload, "stagename");
            Store.Keep("supportuser", id, user);
            return new JObject { ["success"] = true, ["result"] = user };
        }
    }
}
