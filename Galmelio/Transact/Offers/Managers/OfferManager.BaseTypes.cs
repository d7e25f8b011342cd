using Unibase.Platform.Managers;

namespace Galmelio.Transact.Offers.Managers;

internal partial class OfferManager : BaseManager, IOfferManager
{
}
