/*
 * A name and value pair, Nm and Val, with both held as strings.
 */
namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    public class AttribDtls
    {
        public string Nm { get; set; }
        public string Val { get; set; }
    }
}
