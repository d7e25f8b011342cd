/*
 * Serializable request carrying a full payment: amounts, mode and bank details, status and
 * decision data, accounts, the journal entries and the invoices it relates to. Three read-only
 * properties give fixed document type values that no caller can change. The class has no behaviour
 * beyond holding these values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Invoices.Requests;
using Unibase.Platform.Data;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Invoices.Infos;
using JournalEntry = Galmelio.Transact.Accounting.Requests.JournalEntry;
namespace Galmelio.Transact.Payments.Requests
{
    [Serializable]
    public class Payment : BaseRequest
    {
        /// <summary>
        /// Each element is itself a Payment, so this list can nest payments inside payments to any
        /// depth.
        /// </summary>
        public List<Payment> Status { get; set; }
        public long PaymentId { get; set; }
        public long JournalId { get; set; }
        public int PaymentTypeId { get; set; }
        public string PaymentNo { get; set; }
        public string RefId { get; set; }
        public long BranchId { get; set; }
        public decimal PaymentAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal PenaltyAmount { get; set; }
        public decimal AdvanceAmount { get; set; }
        public decimal ConsumedAmount { get; set; }
        public int PaymentModeId { get; set; }
        public string RefNo { get; set; }
        /// <summary>
        /// Unlike the nullable dates below, RefDate is non-nullable, so an unset value reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime RefDate { get; set; }
        public DateTime PaymentDate { get; set; }
        public long BankId { get; set; }
        public string BankBranch { get; set; }
        public string Notes { get; set; }
        public int PaymentStatusId { get; set; }

        public long LobId { get; set; }
        public bool EntryFromReject { get; set; }
        public DateTime? DecidedDate { get; set; }
        public long DecidedBy { get; set; }
        public DateTime? ToDepositDate { get; set; }
        public DateTime? DepositedDate { get; set; }

        public long DiscountAccountId { get; set; }
        public long PaymentAccountId { get; set; }
        public long ContactId { get; set; }
        public long LedgerId { get; set; }
        public long OrgContactId { get; set; }
        public long StageId { get; set; }
        public long SavedcardId { get; set; }

        /// <summary>
        /// Getter-only constant: every Payment reports the document type "Payment" in the group
        /// "GalmelioBank", and IsCustom is always false.
        /// </summary>
        public string DocTypeName
        {
            get
            {
                return "Payment";
            }
        }

        public string DocTypeGroupName
        {
            get
            {
                return "GalmelioBank";
            }
        }
        public bool IsCustom
        {
            get
            {
                return false;
            }
        }

        public long TemplateId { get; set; }
        public string BankRefNo { get; set; }
        public DateTime BankRefDate { get; set; }
        public decimal BankCharge { get; set; }
        public long BounceAccountId { get; set; }
        /// <summary>
        /// JournalEntry here is the alias declared above, so this list holds
        /// Accounting.Requests.JournalEntry even though Accounting.Infos is imported as well.
        /// </summary>
        public List<JournalEntry> Payments { get; set; }
        public long SeriesId { get; set; }
        public long ForeignExchangeAccountId { get; set; }
        public string ForeignExchangeAccountName { get; set; }

        /// <summary>
        /// A single InvoiceId and an InvoiceIds list are both kept. Nothing in this class keeps
        /// them in step.
        /// </summary>
        public long InvoiceId { get; set; }
        public List<long> InvoiceIds { get; set; }

    }
}
