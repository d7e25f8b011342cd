namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// Invoice totals: assessable value, tax totals, discount, round-off and the invoice value.
    /// </summary>
    public class ValDtls
    {
        public decimal AssVal { get; set; }
        public decimal CgstVal { get; set; }
        public decimal SgstVal { get; set; }
        public decimal IgstVal { get; set; }
        public decimal Discount { get; set; }
        public decimal RndOffAmt { get; set; }
        public decimal TotInvVal { get; set; }
    }
}
