/*
 * Offer states numbered 1 to 5. The default value zero names no state.
 */
namespace Galmelio.Transact.Offers.Enums
{
    public enum OfferStatus
    {
        Draft = 1,
        Active =2,
        Completed=3,
        Finalized=4,
        InActive=5
    }
}
