using System.Collections.Generic;

namespace Galmelio.Integrations.GST.Providers
{
    /// <summary>
    /// One credit note to a registered party, with its item lines.
    /// </summary>
    public class CreditNoteData
    {
        public string ntty { get; set; }
        public string nt_num { get; set; }
        public string nt_dt { get; set; }
        public string pos { get; set; }
        public string rchrg { get; set; }
        public string inv_typ { get; set; }
        public decimal val { get; set; }
        public IList<Items> itms { get; set; }
        /// <summary>"D" marks a note to delete from the filed return.</summary>
        public string flag { get; set; }
    }
}
