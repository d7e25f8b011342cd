/*
 * Holds the seller's identity, address and contact details as flat properties of the payload.
 */
namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// Seller block of the payload.
    /// </summary>
    public class SellerDtls
    {
        public string Gstin { get; set; }
        public string LglNm { get; set; }
        public string TrdNm { get; set; }
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string Loc { get; set; }
        /// <summary>
        /// Pin is a long, so the pin code goes out as a number while Stcd stays text.
        /// </summary>
        public long Pin { get; set; }
        public string Stcd { get; set; }
        public string Ph { get; set; }
        public string Em { get; set; }
    }
}
