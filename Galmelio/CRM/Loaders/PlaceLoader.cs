using Galmelio.CRM.Places.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Loaders
{
    /// <summary>
    /// The address manager of places for a request.
    /// </summary>
    public static class PlaceLoader
    {
        public static IAddressManager AddressManager(BaseRequest request) => DependencyConfig.Resolve<IAddressManager>();
    }
}
