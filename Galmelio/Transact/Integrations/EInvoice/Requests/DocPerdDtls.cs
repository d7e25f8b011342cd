/*
 * A document period whose start and end dates are held as strings, not DateTime.
 */
namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    public class DocPerdDtls
    {
        public string InvStDt { get; set; }
        public string InvEndDt { get; set; }
    }
}
