namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// Supporting document reference; the payload sends the list empty.
    /// </summary>
    public class AddlDocDtls
    {
    }
}
