/*
 * Carries one payment's type, mode, branch and amount, together with the invoices it is entered
 * against and its reference and bank details, all as plain settable properties.
 */
using System;
using System.Collections.Generic;

namespace Galmelio.Transact.Accounting.Requests
{
    /// <summary>A payment entered against one or more invoices (SavePaymentAsync).</summary>
    public class PaymentEntryRequest
    {
        public int PaymentTypeId { get; set; }
        public int PaymentModeId { get; set; }
        public long BranchId { get; set; }
        public decimal PaymentAmount { get; set; }
        /// <summary>
        /// A list of invoice ids, so that one payment amount can cover several invoices. No
        /// initializer creates it, so it stays null until it is set.
        /// </summary>
        public List<long> InvoiceIds { get; set; }
        public string RefId { get; set; }
        public string RefNo { get; set; }
        public DateTime RefDate { get; set; }
        public long BankId { get; set; }
        public string BankBranch { get; set; }
        public string BankRefNo { get; set; }
        public DateTime BankRefDate { get; set; }
    }
}
