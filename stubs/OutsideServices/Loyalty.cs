using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: the loyalty programme. Each invoice saved (itp_saveinvoice) earns its end
    /// customer one point for each 100 of its amount; itp_retrieveloyaltypoints answers a customer's
    /// balance and the programme's redemption percentage (10); itp_adjustloyaltypoints redeems points
    /// of an invoice once, when the balance the caller read is still the balance.</summary>
    public static class Loyalty
    {
        private const decimal RedemptionPercentage = 10;

        public static JToken SaveInvoice(JObject payload)
        {
            var saved = new JArray();
            foreach (var invoice in Json.Get(payload, "data") as JArray ?? new JArray())
            {
                string number = Json.Text(invoice, "invoiceNum"), customer = Json.Text(invoice, "endCustCode");
                if (string.IsNullOrEmpty(number) || string.IsNullOrEmpty(customer) || Store.Find("loyaltyinvoice", number) != null)
                    continue;
                var points = Math.Floor(Json.Number(invoice, "totalInvoiceLocalAmount") / 100);
                var account = Store.Find("loyalty", customer) ?? new JObject { ["gcin"] = customer, ["pointsbalance"] = 0m };
                account["pointsbalance"] = (decimal)account["pointsbalance"] + points;
                Store.Keep("loyalty", customer, account);
                Store.Keep("loyaltyinvoice", number, new JObject { ["invoiceNum"] = number, ["gcin"] = customer, ["pointsEarned"] = points });
                saved.Add(new JObject { ["invoiceNum"] = number, ["pointsEarned"] = points });
            }
            return new JObject { ["success"] = true, ["message"] = saved.Count + " invoice(s) saved", ["invoices"] = saved };
        }

        public static JToken Retrieve(JObject payload)
        {
            var account = Store.Find("loyalty", Json.Text(payload, "gcin") ?? "");
            if (account == null)
                return new JObject { ["success"] = false, ["message"] = "The customer is not in the loyalty programme" };
            account["redemptionPercentage"] = RedemptionPercentage;
            return account;
        }

        public static JToken Adjust(JObject payload)
        {
            var account = Store.Find("loyalty", Json.Text(payload, "gcin") ?? "");
            string invoice = Json.Text(payload, "invoiceNoGUID");
            decimal redeem = Json.Number(payload, "redemptionPoints");
            if (account == null)
                return new JObject { ["success"] = false, ["message"] = "The customer is not in the loyalty programme" };
            if (Json.Number(payload, "pointsbalance") != (decimal)account["pointsbalance"] || redeem > (decimal)account["pointsbalance"] || redeem < 0)
                return new JObject { ["success"] = false, ["message"] = "The points balance is " + account["pointsbalance"] };
            if (string.IsNullOrEmpty(invoice) || Store.Find("loyaltyredemption", invoice) != null)
                return new JObject { ["success"] = false, ["message"] = "The invoice's points are already adjusted" };
            account["pointsbalance"] = (decimal)account["pointsbalance"] - redeem;
            Store.Keep("loyalty", (string)account["gcin"], account);
            Store.Keep("loyaltyredemption", invoice, new JObject { ["gcin"] = account["gcin"], ["redemptionPoints"] = redeem });
            return new JObject { ["success"] = true, ["message"] = "Points adjusted", ["pointsbalance"] = account["pointsbalance"] };
        }
    }
}
