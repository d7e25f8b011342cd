/*
 * A cancellation reply made of a bool success and a message, with CancelResult giving the Irn and
 * its CancelDate, both kept as strings rather than parsed.
 */
namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    public class CancelResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public CancelResult result { get; set; }
    }

    public class CancelResult
    {
        public string Irn { get; set; }
        public string CancelDate { get; set; }
    }
}
