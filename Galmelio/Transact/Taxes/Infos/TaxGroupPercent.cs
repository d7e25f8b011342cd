/*
 * Plain serializable holder that pairs a named tax group and tax code with a percentage and a
 * ledger id; it is not a data-layer info.
 */
using System;

namespace Galmelio.Transact.Taxes.Infos
{
    [Serializable]
    public class TaxGroupPercent
    {
        public long TaxGroupId { get; set; }
        public string TaxGroupName { get; set; }
        public long TaxCodeId { get; set; }
        public string TaxCodeName { get; set; }
        public decimal Percentage { get; set; }
        public long LedgerId { get; set; }
    }
}
