/*
 * Serializable holder for one tax line: the account and tax code with their names, the rate, the
 * tax amount, the assessable amount and a free-text description.
 */
using System;

namespace Galmelio.Transact.Taxes.Infos
{
    [Serializable]
    public class AmountTax
    {
        public long AccountId { set; get; }
        public long TaxCodeId { set; get; }
        public string TaxCodeName { set; get; }
        public decimal Rate { set; get; }
        public string AccountName { set; get; }
        public decimal TaxAmount { set; get; }
        public decimal AssessableAmount { set; get; }
        public string Description { get; set; }
    }
}
