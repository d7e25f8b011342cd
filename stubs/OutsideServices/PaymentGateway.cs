using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: the payment gateway (a billing service). It creates a payment order for the
    /// amount and currency asked, with its own payment link, and answers it unpaid: only a test's own
    /// call (POST /payments/{order_id}/paid) marks an order paid.</summary>
    public static class PaymentGateway
    {
        public static JToken CreateOrder(JObject payload, string address)
        {
            var amount = Json.Number(payload, "OrderAmount");
            if (amount <= 0)
                return new JObject { ["message"] = "order_amount must be more than zero", ["code"] = "order_amount_invalid" };
            return Create(amount, Json.Text(payload, "OrderCurrency") ?? "INR", address, payload);
        }

        /// <summary>The payments of an order (none yet: one not attempted); an unknown order is no answer (404).</summary>
        public static JToken Details(JObject payload)
        {
            var order = Store.Find("payment", Json.Text(payload, "orderid") ?? "");
            if (order == null)
                return null;
            bool paid = (string)order["order_status"] == "PAID";
            return new JArray(new JObject
            {
                ["order_id"] = order["order_id"], ["order_amount"] = order["order_amount"], ["payment_amount"] = paid ? order["order_amount"] : 0,
                ["payment_status"] = paid ? "SUCCESS" : "NOT_ATTEMPTED", ["payment_time"] = order["paid_at"]
            });
        }

        /// <summary>A test's own call: the order is paid.</summary>
        public static JToken MarkPaid(string orderId)
        {
            var order = Store.Find("payment", orderId);
            if (order == null)
                return null;
            order["order_status"] = "PAID";
            order["paid_at"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Store.Keep("payment", orderId, order);
            return order;
        }

        private static JObject Create(decimal amount, string currency, string address, JObject payload)
        {
            var id = "order_" + Store.Next("payment");
            var order = new JObject
            {
                ["order_id"] = id, ["order_amount"] = amount, ["order_currency"] = currency, ["order_status"] = "ACTIVE",
                ["order_expiry_time"] = Json.Text(payload, "OrderExpiryTime"), ["payment_link"] = address + "/pay/" + id,
                ["customer_details"] = Json.Get(payload, "customer_details"), ["order_meta"] = Json.Get(payload, "order_meta")
            };
            Store.Keep("payment", id, order);
            return order;
        }
    }
}
