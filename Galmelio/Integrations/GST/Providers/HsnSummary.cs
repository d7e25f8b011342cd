namespace Galmelio.Integrations.GST.Providers
{
    /// <summary>
    /// One row of the HSN summary of the upload payload (portal JSON keys): its number, HSN code,
    /// description, unit, quantity, taxable value, rate and tax amounts.
    /// </summary>
    public class HsnSummary
    {
        public int num { get; set; }
        public string hsn_sc { get; set; }
        public string desc { get; set; }
        public string uqc { get; set; }
        public decimal qty { get; set; }
        public decimal txval { get; set; }
        public decimal rt { get; set; }
        public decimal iamt { get; set; }
        public decimal camt { get; set; }
        public decimal samt { get; set; }
    }
}
