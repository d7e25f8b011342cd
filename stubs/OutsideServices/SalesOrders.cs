using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: the integrator's subscription order service (POST /subscription_createorder). It makes the
    /// sales order of the posted items (OrderItems, a list or its JSON text, each with ItemId, Quantity and its price as
    /// UnitPrice, Rate or Price) for the organization (OrganizationId) in the branch (BranchId) in the program that
    /// calls it, calling that program's host back (GALMELIO_HOST, default http://127.0.0.1:5080) as the tenant and user
    /// of the call (X-Tenant-Id, X-User-Id), as the program's order screen does: the defaults of a new sales order of the
    /// organization in the line of business of its first item (orders/getdetails: addresses, sales person, payment term,
    /// series) and the branch's company and warehouse, then the platform's save of the sales order form with the items
    /// as its lines (the form's actions save them). It answers the order's id; what the program refuses (a default it
    /// cannot find, a check of its order form) comes back with the program's message.</summary>
    public static class SalesOrders
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        public static string Host => (Environment.GetEnvironmentVariable("GALMELIO_HOST") ?? "http://127.0.0.1:5080").TrimEnd('/');

        public static async Task<(int Status, JToken Body)> CreateAsync(JObject payload, IHeaderDictionary headers)
        {
            var items = Json.Get(payload, "OrderItems");
            if (items is JValue text && text.Type == JTokenType.String)
                items = JToken.Parse((string)text);
            var lines = new JArray((items as JArray ?? new JArray()).Select(i => new JObject
            {
                ["ItemId"] = (long)Json.Number(i, "ItemId"),
                ["Quantity"] = Json.Number(i, "Quantity") == 0 ? 1 : Json.Number(i, "Quantity"),
                ["UnitPrice"] = new[] { "UnitPrice", "Rate", "Price" }.Select(name => Json.Number(i, name)).FirstOrDefault(price => price != 0)
            }));
            if (lines.Count == 0)
                return (400, new JObject { ["message"] = "OrderItems are required" });
            long organization = (long)Json.Number(payload, "OrganizationId"), branch = (long)Json.Number(payload, "BranchId");

            var item = Json.Get(await CallAsync(headers, "/select/galmelio/transact/subscriptions/getlobbyitem?itemid=" + lines[0]["ItemId"]), "Result");
            if (item is not JObject)
                return (404, new JObject { ["message"] = "Item " + lines[0]["ItemId"] + " not found" });
            var details = await CallAsync(headers, $"/select/galmelio/transact/orders/getdetails?organizationid={organization}&lobid={Json.Text(item, "LobId")}&ordertypeid=1&ispointsorder=false&branchid={branch}&islead=false");
            // The defaults answer their first gap as their message; an empty message is every default found.
            if (!string.IsNullOrEmpty(Json.Text(details, "Message")) || Json.Get(details, "Result") is not JObject order)
                return (417, new JObject { ["message"] = Json.Text(details, "Message") ?? "No order defaults for organization " + organization });
            var found = Json.Get(await CallAsync(headers, "/select/galmelio/crm/companies/getbranchbybranchid?branchid=" + branch), "Result");
            long warehouse = (long)Json.Number(found, "DefaultWarehouseId");
            var form = new JObject
            {
                ["orderid"] = 0, ["ordertypeid"] = 1, ["organizationid"] = organization, ["orgcontactid"] = order["OrgContactId"], ["companyid"] = Json.Get(found, "CompanyId"),
                ["branchid"] = branch, ["billfromaddressid"] = branch, ["shipfromaddressid"] = warehouse == 0 ? branch : warehouse, ["lobid"] = order["LobId"],
                ["billingaddressid"] = order["BillingAddressId"], ["shippingaddressid"] = order["ShippingAddressId"], ["salespersonid"] = order["SalesPersonId"],
                ["paymenttermid"] = order["PaymentTermId"], ["terms"] = order["Terms"], ["seriesid"] = order["SeriesId"], ["pricecodeid"] = order["PriceCodeId"],
                ["installedappid"] = order["InstalledAppId"], ["orderdate"] = DateTime.Today.ToString("yyyy-MM-dd"), ["scrapdiscountamount"] = 0, ["OrderItems"] = lines.ToString()
            };
            var saved = await CallAsync(headers, "/forms/Galmelio_Extension_Transact_SalesOrder_App_SalesOrder_CreateForm/save", form);
            if (!Enum.TryParse(Json.Text(saved, "Status"), out Unibase.Platform.Data.ResponseStatus status) || status != Unibase.Platform.Data.ResponseStatus.Success)
                return (417, new JObject { ["message"] = Json.Text(saved, "Message") ?? "The sales order form could not be saved" });
            return (200, (long)Json.Number(saved, "Result"));
        }

        /// <summary>A call to the program's host as the tenant and user of the service's call (a GET, or a POST of the body); its JSON answer.</summary>
        private static async Task<JToken> CallAsync(IHeaderDictionary headers, string path, JObject body = null)
        {
            var message = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, Host + path);
            foreach (var name in new[] { "X-Tenant-Id", "X-User-Id" })
                if (headers.TryGetValue(name, out var value))
                    message.Headers.TryAddWithoutValidation(name, value.ToString());
            if (body != null)
                message.Content = new StringContent(body.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json");
            using var reply = await Http.SendAsync(message);
            var text = await reply.Content.ReadAsStringAsync();
            return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
        }
    }
}
