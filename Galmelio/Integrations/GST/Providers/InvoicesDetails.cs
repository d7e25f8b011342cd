using System.Collections.Generic;

namespace Galmelio.Integrations.GST.Providers
{
    /// <summary>
    /// One B2B invoice of the upload: number, date, value, place of supply, reverse charge, type and item lines; flag "D" marks a deletion.
    /// </summary>
    public class InvoicesDetails
    {
        public string inum { get; set; }
        public string idt { get; set; }
        public decimal val { get; set; }
        public string pos { get; set; }
        public string rchrg { get; set; }
        public string inv_typ { get; set; }
        public IList<Items> itms { get; set; }
        public string flag { get; set; }
    }
}
