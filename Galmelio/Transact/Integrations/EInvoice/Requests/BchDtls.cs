namespace Galmelio.Transact.Integrations.EInvoice.Requests
{
    /// <summary>
    /// Batch block of an item: name, expiry and warranty dates as text.
    /// </summary>
    public class BchDtls
    {
        public string Nm { get; set; }
        public string Expdt { get; set; }
        public string wrDt { get; set; }
    }
}
