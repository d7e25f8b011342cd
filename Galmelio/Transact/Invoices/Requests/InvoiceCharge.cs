/*
 * Carries one invoice charge line: which charge and charge type, its position by ChargeIndex, its
 * percentage or fixed amount, adjustment, total, ledger and tax group.
 */
using System;

using Galmelio.Transact.Invoices.Enums;
using Unibase.Platform.Data;
using Galmelio.Transact.Taxes.Infos;

namespace Galmelio.Transact.Invoices.Requests
{
    [Serializable]
    public class InvoiceCharge : BaseRequest
    {
        public long InvoiceChargeId { get; set; }
        public long InvoiceId { get; set; }
        public long ChargeId { get; set; }
        public long ChargeTypeId { get; set; }
        public int ChargeIndex { get; set; }
        public decimal Adjustment { get; set; }
        /// <summary>
        /// Percentage and FixedAmount are both carried; nothing here chooses between them or
        /// derives TotalAmount.
        /// </summary>
        public decimal Percentage { get; set; }
        public decimal FixedAmount { get; set; }
        public string Description { get; set; }
        public bool ApplyWhole { get; set; }
        public decimal TotalAmount { get; set; }
        public long LedgerId { get; set; }
        public long TaxGroupId { get; set; }
    }
}
