/*
 * Gives the provider a parameterless constructor whose own body does no work.
 */
using Unibase.Platform.Integrations.Providers;

namespace Galmelio.Integrations.Busy.Providers
{
    public partial class VoucherBusyProvider : IIntegrationProvider
    {
        public VoucherBusyProvider()
        {
            ;
        }
    }
}
