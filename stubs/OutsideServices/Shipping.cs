using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: the shipping service (pickrr_createorder). It books a shipment of the client's
    /// order with the courier asked and answers its order id, tracking id and tracking address; the same
    /// client order booked again answers the same shipment.</summary>
    public static class Shipping
    {
        public static JToken CreateOrder(JObject payload, string address)
        {
            var client = Json.Text(payload, "client_order_id");
            if (string.IsNullOrEmpty(client) || string.IsNullOrEmpty(Json.Text(payload, "to_pincode")) || Json.Text(payload, "to_pincode") == "0")
                return new JObject { ["success"] = false, ["err"] = "client_order_id and to_pincode are required" };
            var shipment = Store.Find("shipment", client);
            if (shipment == null)
            {
                var id = Store.Next("shipment");
                var courier = (long)Json.Number(payload, "courier_id");
                shipment = new JObject
                {
                    ["success"] = true, ["order_id"] = id, ["courier_id"] = courier, ["courier"] = "Courier " + courier,
                    ["tracking_id"] = "PKR" + id.ToString("000000000"), ["track_url"] = address + "/track/PKR" + id.ToString("000000000"),
                    ["client_order_id"] = client, ["to_pincode"] = Json.Text(payload, "to_pincode"), ["quantity"] = Json.Get(payload, "quantity")
                };
                Store.Keep("shipment", client, shipment);
            }
            return shipment;
        }
    }
}
