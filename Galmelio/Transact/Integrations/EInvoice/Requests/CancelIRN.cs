/*
 * A request body naming the Irn to cancel, with Cnlrsn and Cnlrem strings.
 */
namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    public class CancelIRN
    {
        public string Irn { get; set; }
        public string Cnlrsn { get; set; }
        public string Cnlrem { get; set; }
    }
}
