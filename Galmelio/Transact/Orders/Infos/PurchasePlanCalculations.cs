/*
 * Plain record tying an estimate and an item within a tenant to calculation results held as one
 * unparsed string.
 */
using Unibase.Data;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Orders.Infos
{
    public class PurchasePlanCalculations
    {
        public long EstimateId { get; set; }
        public long ItemId { get; set; }
        public long Tenant_Id { get; set; }
        public string ItemName { get; set; }
        public string SKU { get; set; }
        public string Calculations { get; set; }
    }
}
