namespace Galmelio.Integrations.GST.Providers
{
    /// <summary>
    /// Nil-rated, exempt and non-GST amounts of one supply type.
    /// </summary>
    public class nilRatedDetails
    {
        public string sply_ty { get; set; }
        public decimal expt_amt { get; set; }
        public decimal nil_amt { get; set; }
        public decimal ngsup_amt { get; set; }
    }
}
