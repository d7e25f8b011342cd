namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// Contract reference of the invoice; the payload sends the list empty.
    /// </summary>
    public class ContrDtls
    {
    }
}
