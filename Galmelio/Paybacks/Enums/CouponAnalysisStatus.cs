/*
 * Gives every coupon analysis and workflow status a fixed integer from 1 to 30. A stored number
 * therefore always reads back as the same name, even if members are reordered.
 */
namespace Galmelio.Paybacks.Enums
{
    /// <summary>
    /// No member is 0, so default(CouponAnalysisStatus), or a 0 cast to this type, matches no named
    /// status.
    /// </summary>
    public enum CouponAnalysisStatus
    {
        authenticinprogress = 1,

        authenticsucessfullygenerated = 2,

        authenticapprovedbyfinance = 3,

        authenticrejectedbyfinance = 4,

        authenticpaymentinprocess = 5,

        authenticcreditnoteissued = 6,

        authenticpaymentsuccessful = 7,

        authenticpaymentfailed = 8,

        draft = 9,

        scrapped = 10,

        authenticnew = 11,

        /// <summary>
        /// Values 12 to 16 are the only members prefixed unauthentic.
        /// </summary>
        unauthenticnotdispatchedfromgodown = 12,

        unauthenticnotdispatchedfromplant = 13,

        unauthenticnotreceivedatgodown = 14,

        unauthenticnotverifiedbysecurityguard = 15,

        unauthenticnotregisteredatplant = 16,

        authenticsubmitted = 17,

        authenticclaimcertificategenerated = 18,
        // 19 to 30: the job and order statuses CouponPreActionProvider maps to a coupon stage.
        created = 19,
        approved = 20,
        configured = 21,
        distributed = 22,
        pickedup = 23,
        submitted = 24,
        jobOrderCreated = 25,
        completed = 26,
        rejected = 27,
        closed = 28,
        salesOrderCreated = 29,
        printed = 30
    }
}
