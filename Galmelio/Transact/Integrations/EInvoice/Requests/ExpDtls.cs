namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// Export block; the payload sends it empty.
    /// </summary>
    public class ExpDtls
    {
    }
}
