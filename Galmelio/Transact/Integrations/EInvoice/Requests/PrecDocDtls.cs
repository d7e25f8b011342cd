namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// Preceding document referred to by the invoice.
    /// </summary>
    public class PrecDocDtls
    {
        public string InvNo { get; set; }
        public string InvDt { get; set; }
        public string OthRefNo { get; set; }
    }
}
