/*
 * Holds the data for deciding on an existing payment: the payment and the status to set, the
 * payment and bounce accounts, bank charges, reference details and a list of journal entries. It
 * is a plain property bag on BaseRequest with no logic of its own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Unibase.Platform.Data;
using Galmelio.Transact.Accounting.Infos;

namespace Galmelio.Transact.Payments.Requests
{
    public class DecidePayment : BaseRequest
    {
        public long PaymentId { get; set; }
        public int PaymentStatusId { get; set; }
        public long PaymentAccountId { get; set; }
        public long StageId { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Both dates are nullable, so an unset date stays distinct from a default DateTime value.
        /// </summary>
        public DateTime? DecidedDate { get; set; }
        public DateTime? RefDate { get; set; }
        public decimal BankCharges { get; set; }
        public long BounceAccountId { get; set; }
         public bool entryfromstagechange { get; set; }
        public string RefNo { get; set; }
        /// <summary>
        /// No alias pins JournalEntry here, so the type resolves through the imported namespaces,
        /// unlike the alias in Payment.cs.
        /// </summary>
        public List<JournalEntry> Payments { get; set; }
    }
}
