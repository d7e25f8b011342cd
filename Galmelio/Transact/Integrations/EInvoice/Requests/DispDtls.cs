namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// Dispatch-from block of the payload.
    /// </summary>
    public class DispDtls
    {
        public string Nm { get; set; }
        public string Addr1 { get; set; }
        public string Loc { get; set; }
        public long Pin { get; set; }
        public string Stcd { get; set; }
    }
}
