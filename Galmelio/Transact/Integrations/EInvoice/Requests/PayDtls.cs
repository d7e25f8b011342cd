namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// Payment block; the payload sends it empty.
    /// </summary>
    public class PayDtls
    {
    }
}
