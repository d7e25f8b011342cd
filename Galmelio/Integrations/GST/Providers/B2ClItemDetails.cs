namespace Galmelio.Integrations.GST.Providers
{
    /// <summary>
    /// Tax split of one B2CL item line; inter-state only, so no central or state tax.
    /// </summary>
    public class B2ClItemDetails
    {
        public decimal rt { get; set; }
        public decimal txval { get; set; }
        public decimal iamt { get; set; }
        public decimal camt { get; set; }
        public decimal samt { get; set; }
        public decimal csamt { get; set; }
    }
}
