namespace Galmelio.Integrations.GST.Providers
{
    /// <summary>
    /// One B2CS row: supply type, rate, place of supply and the tax totals; flag "D" marks a deletion.
    /// </summary>
    public class B2csInvoices
    {
        public string sply_ty { get; set; }
        public decimal rt { get; set; }
        public string typ { get; set; }
        public string etin { get; set; }
        public string pos { get; set; }
        public decimal txval { get; set; }
        public decimal iamt { get; set; }
        public decimal camt { get; set; }
        public decimal samt { get; set; }
        public decimal csamt { get; set; }
        public string flag { get; set; }
    }
}
