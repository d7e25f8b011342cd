/*
 * Holds the ship-to party's names and address. Unlike the seller and buyer blocks, it has no
 * Gstin, phone or email.
 */
namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// Ship-to block of the payload.
    /// </summary>
    public class ShipDtls
    {
        public string LglNm { get; set; }
        public string TrdNm { get; set; }
        public string Addr1 { get; set; }
        public string Addr2 { get; set; }
        public string Loc { get; set; }
        public long Pin { get; set; }
        public string Stcd { get; set; }
    }
}
