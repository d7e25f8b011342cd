namespace Galmelio.Transact.Integrations.EInvoice.Enums
{
    /// <summary>
    /// The einvoicestatusid of galmeliotransact_einvoice: 1 Generated (shown as Active), 2 Cancelled.
    /// </summary>
    public enum EInvoiceStatus
    {
        Generated = 1,
        Cancelled = 2
    }
}
