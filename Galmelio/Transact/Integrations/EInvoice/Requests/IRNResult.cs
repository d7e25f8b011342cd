/*
 * A reply carrying a bool success flag, a message and a result payload.
 */
namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    public class IRNResult
    {
        public bool success { get; set; }
        public string message { get; set; }
        public result result { get; set; }
    }
}
