/*
 * Describes one goods line of the e-way bill by tax rates and taxable amount, with no tax amounts.
 * It shares its class name with the e-invoice ItemList.
 */
namespace Galmelio.Transact.Integrations.EwayBill.Requests
{
    /// <summary>
    /// One goods line of the e-way bill request.
    /// </summary>
    public class ItemList
    {
        public string productName { get; set; }
        public string productDesc { get; set; }
        public string hsnCode { get; set; }
        public decimal quantity { get; set; }
        public string qtyUnit { get; set; }
        /// <summary>
        /// Each tax keeps its own rate field, and no combined rate is stored.
        /// </summary>
        public decimal cgstRate { get; set; }
        public decimal sgstRate { get; set; }
        public decimal igstRate { get; set; }
        public decimal cessRate { get; set; }
        public decimal cessAdvol { get; set; }
        public decimal taxableAmount { get; set; }
    }
}
