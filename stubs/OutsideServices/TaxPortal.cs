/*
 * Every record lives in Store under its own kind (einvoice by IRN, ewaybill by number, gstotp by
 * GSTIN and user, gstreturn by GSTIN and period, the signing key under portal), so a later call
 * reads back and alters what an earlier one kept, and cancelled documents stay there marked CNL.
 * Acknowledgement and e-way bill numbers are Store.Next counters added to a fixed base.
 * GenerateEInvoice passes an EwbDtls object to the same IssueEwayBill that GenerateEwayBill uses
 * and copies the bill's number into the e-invoice. SaveReturn goes on only when its otp header
 * equals the code IssueOtp last kept for that GSTIN and username, and ReturnStatus answers P or PE
 * from whether the saved return has an error report. The checks it makes answer success false with
 * a coded message rather than throwing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: the tax portal behind the integrator. E-invoices: an IRN (the SHA-256 of
    /// the seller's GSTIN, financial year, document type and number), its acknowledgement and signed
    /// copies, read back and cancelled by IRN; e-way bills: a number and validity (one day a 200 km),
    /// vehicle updates and cancels by number; GST returns: a saved return's reference and its status
    /// by GSTIN and period, with the invoices the return lacks data of as its error report.</summary>
    public static class TaxPortal
    {
        private const string Stamp = "yyyy-MM-dd HH:mm:ss";
        private const string EwbStamp = "dd/MM/yyyy hh:mm:ss tt";

        public static JToken GenerateEInvoice(JObject payload)
        {
            var doc = Json.Get(payload, "DocDtls");
            var seller = Json.Get(payload, "SellerDtls");
            string gstin = Json.Text(seller, "Gstin"), type = Json.Text(doc, "Typ"), number = Json.Text(doc, "No");
            if (string.IsNullOrEmpty(gstin) || string.IsNullOrEmpty(number) || !DateTime.TryParseExact(Json.Text(doc, "Dt"), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return Refusal("2150: the seller's GSTIN, the document number and its date (dd/MM/yyyy) are required");
            int year = date.Month >= 4 ? date.Year : date.Year - 1;
            var irn = Hash(gstin.ToUpperInvariant() + year + "-" + ((year + 1) % 100).ToString("00") + (type ?? "").ToUpperInvariant() + number.ToUpperInvariant());
            var issued = Store.Find("einvoice", irn);
            if (issued != null)
                return new JObject
                {
                    ["success"] = false, ["message"] = "2150: Duplicate IRN",
                    ["result"] = new JArray(new JObject { ["InfCd"] = "DUPIRN", ["Desc"] = new JObject { ["AckNo"] = issued["AckNo"], ["AckDt"] = issued["AckDt"], ["Irn"] = irn } })
                };
            var now = DateTime.Now;
            var buyer = Json.Get(payload, "BuyerDtls");
            var items = Json.Get(payload, "ItemList") as JArray ?? new JArray();
            var einvoice = new JObject
            {
                ["Irn"] = irn, ["AckNo"] = 112010000000000 + Store.Next("ackno"), ["AckDt"] = now.ToString(Stamp), ["Status"] = "ACT",
                ["SignedInvoice"] = Sign(new JObject { ["data"] = payload.ToString(Newtonsoft.Json.Formatting.None), ["Irn"] = irn }),
                ["SignedQRCode"] = Sign(new JObject
                {
                    ["SellerGstin"] = gstin, ["BuyerGstin"] = Json.Text(buyer, "Gstin"), ["DocNo"] = number, ["DocTyp"] = type, ["DocDt"] = Json.Text(doc, "Dt"),
                    ["TotInvVal"] = Json.Number(Json.Get(payload, "ValDtls"), "TotInvVal"), ["ItemCnt"] = items.Count,
                    ["MainHsnCode"] = items.Select(i => Json.Text(i, "HsnCd")).FirstOrDefault(), ["Irn"] = irn, ["IrnDt"] = now.ToString(Stamp)
                }),
                ["Gstin"] = gstin, ["DocNo"] = number
            };
            var transport = Json.Get(payload, "EwbDtls");
            if (transport != null && transport.Type == JTokenType.Object)
            {
                long distance = (long)Json.Number(transport, "Distance");
                var bill = IssueEwayBill(gstin, type, number, distance, Json.Text(transport, "Vehno"), irn);
                einvoice["EwbNo"] = long.Parse((string)bill["ewayBillNo"]);
                einvoice["EwbDt"] = now.ToString(Stamp);
                einvoice["EwbValidTill"] = ValidTill(now, distance).ToString(Stamp);
            }
            Store.Keep("einvoice", irn, einvoice);
            Places.Learn(seller);
            Places.Learn(buyer);
            return new JObject { ["success"] = true, ["message"] = "IRN generated", ["result"] = einvoice };
        }

        public static JToken GetEInvoice(JObject payload)
        {
            var einvoice = Store.Find("einvoice", Json.Text(payload, "irn") ?? "");
            return einvoice == null ? Refusal("2283: no e-invoice of this IRN") : new JObject { ["success"] = true, ["message"] = "", ["result"] = einvoice };
        }

        public static JToken CancelEInvoice(JObject payload)
        {
            var irn = Json.Text(payload, "Irn") ?? "";
            var einvoice = Store.Find("einvoice", irn);
            if (einvoice == null)
                return Refusal("2154: no e-invoice of this IRN");
            if ((string)einvoice["Status"] == "CNL")
                return Refusal("9999: the e-invoice is already cancelled");
            einvoice["Status"] = "CNL";
            einvoice["CancelDate"] = DateTime.Now.ToString(Stamp);
            einvoice["CancelReason"] = Json.Text(payload, "Cnlrsn");
            einvoice["CancelRemark"] = Json.Text(payload, "Cnlrem");
            Store.Keep("einvoice", irn, einvoice);
            return new JObject { ["success"] = true, ["message"] = "E-invoice cancelled", ["result"] = new JObject { ["Irn"] = irn, ["CancelDate"] = einvoice["CancelDate"] } };
        }

        public static JToken GenerateEwayBill(JObject payload)
        {
            string gstin = Json.Text(payload, "fromGstin"), type = Json.Text(payload, "docType"), number = Json.Text(payload, "docNo");
            if (string.IsNullOrEmpty(gstin) || string.IsNullOrEmpty(number))
                return Refusal("201: the consignor's GSTIN and the document number are required");
            if (Store.All("ewaybill").Any(b => (string)b["gstin"] == gstin && (string)b["docType"] == type && (string)b["docNo"] == number && (string)b["status"] == "ACT"))
                return Refusal("604: an e-way bill is already generated for this document number");
            long distance = (long)Json.Number(payload, "transDistance");
            var bill = IssueEwayBill(gstin, type, number, distance, Json.Text(payload, "vehicleNo"), null);
            return new JObject
            {
                ["success"] = true, ["message"] = "E-way bill generated",
                ["result"] = new JObject { ["ewayBillNo"] = bill["ewayBillNo"], ["ewayBillDate"] = bill["ewayBillDate"], ["validUpto"] = bill["validUpto"], ["alert"] = "" }
            };
        }

        public static JToken UpdateVehicle(JObject payload)
        {
            var bill = Store.Find("ewaybill", Json.Text(payload, "EwbNo") ?? "");
            if (bill == null || (string)bill["status"] != "ACT")
                return Refusal("312: no active e-way bill of this number");
            if (string.IsNullOrEmpty(Json.Text(payload, "VehicleNo")))
                return Refusal("301: the vehicle number is required");
            var now = DateTime.Now;
            bill["vehicleNo"] = Json.Text(payload, "VehicleNo");
            bill["vehUpdDate"] = now.ToString(EwbStamp, CultureInfo.InvariantCulture);
            bill["validUpto"] = ValidTill(now, (long)bill["distance"]).ToString(EwbStamp, CultureInfo.InvariantCulture);
            Store.Keep("ewaybill", (string)bill["ewayBillNo"], bill);
            return new JObject { ["success"] = true, ["message"] = "Vehicle updated", ["result"] = new JObject { ["ewayBillNo"] = bill["ewayBillNo"], ["vehUpdDate"] = bill["vehUpdDate"], ["validUpto"] = bill["validUpto"] } };
        }

        public static JToken CancelEwayBill(JObject payload)
        {
            var bill = Store.Find("ewaybill", Json.Text(payload, "ewbNo") ?? "");
            if (bill == null || (string)bill["status"] != "ACT")
                return Refusal("312: no active e-way bill of this number");
            bill["status"] = "CNL";
            bill["cancelDate"] = DateTime.Now.ToString(EwbStamp, CultureInfo.InvariantCulture);
            bill["cancelRsnCode"] = Json.Text(payload, "cancelRsnCode");
            bill["cancelRmrk"] = Json.Text(payload, "cancelRmrk");
            Store.Keep("ewaybill", (string)bill["ewayBillNo"], bill);
            return new JObject { ["success"] = true, ["message"] = "E-way bill cancelled", ["result"] = new JObject { ["ewayBillNo"] = bill["ewayBillNo"], ["cancelDate"] = bill["cancelDate"] } };
        }

        /// <summary>Saves a GSTR-1 return of the GSTIN and period the headers name: a reference, and the
        /// invoices that lack their number, date or value as the return's error report.</summary>
        public static JToken SaveReturn(JObject payload, IHeaderDictionary headers)
        {
            string gstin = headers["gstin"], period = headers["ret_period"];
            if (string.IsNullOrEmpty(gstin) || string.IsNullOrEmpty(period))
                return new JObject { ["success"] = false, ["status"] = 400, ["errorCode"] = "RET11401", ["message"] = "The gstin and ret_period headers are required" };
            var issued = Store.Find("gstotp", gstin + "|" + headers["username"]);
            if (issued == null || (string)issued["otp"] != headers["otp"])
                return new JObject { ["success"] = false, ["status"] = 401, ["errorCode"] = "RET11402", ["message"] = "Invalid OTP" };
            var errors = new JObject();
            foreach (var section in new[] { "b2b", "b2cl" })
            {
                var wrong = new JArray();
                foreach (var party in Json.Get(payload, section) as JArray ?? new JArray())
                    foreach (var inv in Json.Get(party, "inv") as JArray ?? new JArray())
                        if (string.IsNullOrEmpty(Json.Text(inv, "inum")) || string.IsNullOrEmpty(Json.Text(inv, "idt")) || Json.Number(inv, "val") <= 0)
                            wrong.Add(new JObject { ["error_msg"] = "Invoice number, date and value are required", ["error_cd"] = "RET191106", ["inv"] = new JArray(new JObject { ["inum"] = Json.Text(inv, "inum") ?? "" }) });
                if (wrong.Count > 0)
                    errors[section] = wrong;
            }
            var reference = Guid.NewGuid().ToString("N");
            var saved = new JObject { ["gstin"] = gstin, ["ret_period"] = period, ["state_cd"] = (string)headers["state-cd"], ["reference_id"] = reference, ["saved"] = DateTime.Now.ToString(Stamp), ["return"] = payload };
            if (errors.HasValues)
            {
                errors["error_cd"] = "RET191106";
                errors["error_msg"] = "Some invoices of the return lack data";
                saved["error_report"] = errors;
            }
            Store.Keep("gstreturn", gstin + "|" + period, saved);
            return new JObject { ["success"] = true, ["status"] = 200, ["errorCode"] = "", ["message"] = "Return saved", ["result"] = new JObject { ["reference_id"] = reference } };
        }

        /// <summary>The taxpayer's request for a one-time code (the portal sends it to the registered mobile; here it
        /// is answered back): six random digits, kept for the GSTIN and user until the next request.</summary>
        public static JToken IssueOtp(JObject payload)
        {
            string gstin = Json.Text(payload, "gstin"), username = Json.Text(payload, "username");
            if (string.IsNullOrEmpty(gstin) || string.IsNullOrEmpty(username))
                return new JObject { ["success"] = false, ["status"] = 400, ["errorCode"] = "AUTH4033", ["message"] = "The gstin and username are required" };
            var otp = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
            Store.Keep("gstotp", gstin + "|" + username, new JObject { ["otp"] = otp });
            return new JObject { ["success"] = true, ["status"] = 200, ["gstin"] = gstin, ["username"] = username, ["otp"] = otp };
        }

        public static JToken ReturnStatus(JObject payload)
        {
            var saved = Store.Find("gstreturn", Json.Text(payload, "gstno") + "|" + Json.Text(payload, "returnperiod"));
            if (saved == null)
                return new JObject { ["success"] = false, ["status_cd"] = "0", ["status"] = "500", ["message"] = "No return is saved for this GSTIN and period" };
            var status = new JObject { ["success"] = true, ["form_typ"] = "R1", ["action"] = "SAVE", ["reference_id"] = saved["reference_id"], ["status"] = 200, ["message"] = "" };
            status["status_cd"] = saved["error_report"] == null ? "P" : "PE";
            if (saved["error_report"] != null)
                status["error_report"] = saved["error_report"];
            return status;
        }

        private static JObject IssueEwayBill(string gstin, string type, string number, long distance, string vehicle, string irn)
        {
            var now = DateTime.Now;
            var bill = new JObject
            {
                ["ewayBillNo"] = (331000000000 + Store.Next("ewaybill")).ToString(), ["ewayBillDate"] = now.ToString(EwbStamp, CultureInfo.InvariantCulture),
                ["validUpto"] = ValidTill(now, distance).ToString(EwbStamp, CultureInfo.InvariantCulture), ["distance"] = distance,
                ["gstin"] = gstin, ["docType"] = type, ["docNo"] = number, ["vehicleNo"] = vehicle, ["irn"] = irn, ["status"] = "ACT"
            };
            Store.Keep("ewaybill", (string)bill["ewayBillNo"], bill);
            return bill;
        }

        /// <summary>A bill is valid one day for each 200 km or part of it, to the end of the last day.</summary>
        private static DateTime ValidTill(DateTime from, long distance)
        {
            return from.Date.AddDays(Math.Max(1, (distance + 199) / 200)).AddMinutes(-1);
        }

        private static JObject Refusal(string message)
        {
            return new JObject { ["success"] = false, ["message"] = message, ["result"] = null };
        }

        private static string Hash(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        /// <summary>A signed token of the content: header.content.signature, each base64url, the
        /// signature an HMAC-SHA256 with the portal's own key (made once and kept).</summary>
        private static string Sign(JObject content)
        {
            var key = Store.Find("portal", "key");
            if (key == null)
                Store.Keep("portal", "key", key = new JObject { ["value"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)) });
            string head = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")), body = Base64Url(Encoding.UTF8.GetBytes(content.ToString(Newtonsoft.Json.Formatting.None)));
            using var hmac = new HMACSHA256(Convert.FromBase64String((string)key["value"]));
            return head + "." + body + "." + Base64Url(hmac.ComputeHash(Encoding.UTF8.GetBytes(head + "." + body)));
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
