namespace Galmelio.Transact.Integrations.EInvoice.Entities
{
    /// <summary>
    /// The e-invoice table, named by the manager's own queries and updates.
    /// </summary>
    public class EInvoice
    {
        public const string _Table = "galmeliotransact_einvoice";
    }
}
