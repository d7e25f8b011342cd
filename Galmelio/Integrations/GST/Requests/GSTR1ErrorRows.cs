using System.Collections.Generic;

namespace Galmelio.Integrations.GST.Requests
{
    #region Bussiness Objects
    /// <summary>
    /// Tax split of one item of an invoice in the portal's error report (lowercase names as in its JSON).
    /// </summary>
    public class ItmDet
    {
        public long rt { get; set; }
        public double txval { get; set; }
        public double iamt { get; set; }
        public double camt { get; set; }
        public double samt { get; set; }
        public double csamt { get; set; }
    }
    /// <summary>
    /// One invoice of a b2b or b2cl error row; GSTManager logs the error against its inum.
    /// </summary>
    public class Inv
    {
        public string inum { get; set; }
        public string idt { get; set; }
        public double val { get; set; }
        public string pos { get; set; }
        public string rchrg { get; set; }
        public string inv_typ { get; set; }
        public IList<Itm> itms { get; set; }
    }
    /// <summary>
    /// A b2b (by ctin) or b2cl (by pos) error row of the portal's error report, with its invoices.
    /// </summary>
    public class B2b
    {
        public string ctin { get; set; }
        public string pos { get; set; }
        public IList<Inv> inv { get; set; }
        public string error_msg { get; set; }
        public string error_cd { get; set; }
    }
    #endregion
}
