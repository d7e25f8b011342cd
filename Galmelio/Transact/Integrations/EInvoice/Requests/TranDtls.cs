namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// Transaction block: tax scheme, supply type and the reverse-charge flags.
    /// </summary>
    public class TranDtls
    {
        public string TaxSch { get; set; }
        public string SupTyp { get; set; }
        public string RegRev { get; set; }
        public string EcmGstin { get; set; }
        public string IgstOnIntra { get; set; }
    }
}
