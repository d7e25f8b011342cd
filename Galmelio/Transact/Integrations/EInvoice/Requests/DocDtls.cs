namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// Document block: type (INV, CRN, DBN), number and date as dd/MM/yyyy.
    /// </summary>
    public class DocDtls
    {
        public string Typ { get; set; }
        public string No { get; set; }
        public string Dt { get; set; }
    }
}
