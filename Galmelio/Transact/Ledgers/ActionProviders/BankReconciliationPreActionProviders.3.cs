using Unibase.Platform.Forms.Providers;

namespace Galmelio.Transact.Ledgers.ActionProviders
{
    public partial class BankReconciliationPreActionProviders : BaseFormActionProvider, IFormActionProvider
    {
    }
}
