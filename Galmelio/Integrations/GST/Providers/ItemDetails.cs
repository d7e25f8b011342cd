namespace Galmelio.Integrations.GST.Providers
{
    /// <summary>
    /// Tax split of one B2B item line: rate, taxable value and the tax amounts.
    /// </summary>
    public class ItemDetails
    {
        public decimal rt { get; set; }
        public decimal txval { get; set; }
        public decimal iamt { get; set; }
        public decimal camt { get; set; }
        public decimal samt { get; set; }
        public decimal csamt { get; set; }
    }
}
