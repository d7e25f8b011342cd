/*
 * Carries one loyalty audit row as a BaseRequest. It holds the ids of the audit, contact, stock,
 * item and contact tag, plus the serial number, names, location and SKU text that go with them.
 * Ids that are never set stay 0.
 */
using Unibase.Platform.Data;
namespace Galmelio.Paybacks.Requests
{
   public class LoyaltyAudits : BaseRequest
    {
        public long LoyaltyAuditId { get; set; }
        public long ContactId { get; set; }
        public long StockId { get; set; }
        public long ItemId { get; set; }
        public long ContactTagId { get; set; }
        public string SerialNo { get; set; }
        public string ItemName { get; set; }
        public string ContactName { get; set; }
        public string ContactTag { get; set; }
        public string StateName { get; set; }
        public string CityName { get; set; }
        public string SKU { get; set; }
        public string SAPCIN { get; set; }
    }
}
