using Unibase.Platform.Forms.Providers;

namespace Galmelio.Transact.Invoices.ActionProviders
{
    /// <summary>
    ///     
    /// </summary>
    internal partial class InvoiceItemPortabilityPreactionProvider : BaseFormActionProvider, IFormActionProvider
    {
    }
}
