/*
 * Describes a payment voucher as one row per payment, built from the payment, its journal,
 * contact, series, branch address, line of business and stage status. GetQuery builds that select
 * and GetDefaultSort gives its default order. VoucherManager.GetPaymentsAsync filters the rows
 * through the Property names, reads them, and then fills LedgerEntries for each payment with
 * GetPaymentLedgerEntriesAsync.
 */
using System;
using System.Collections.Generic;

using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Integrations.Infos
{
    /// <summary>
    /// Payment voucher header. LedgerEntries is not filled by this query and has to be loaded
    /// separately.
    /// </summary>
    public class Payment: BaseInfo, IInfo
    {
        /// <summary>
        /// Read from p.paymentid. The join makes it equal to the journal id, and GetPaymentsAsync
        /// passes it on as the key for the ledger entries.
        /// </summary>
        public long VoucherId { get; set; }
        /// <summary>
        /// Takes j.refno unless it is '0', null or empty, in which case j.journalno is used.
        /// </summary>
        public string VoucherNumber { get; set; }
        public string VoucherTypeName { get; set; }
        public string Narration { get; set; }
        /// <summary>
        /// PartyName and PartyLedgerName both come from the same contact name.
        /// </summary>
        public string PartyName { get; set; }
        public string PartyLedgerName { get; set; }
        /// <summary>
        /// Comes from a left join on the line of business, so it is null when the payment has none.
        /// </summary>
        public string CostCenter { get; set; }
        /// <summary>
        /// Unlike VoucherNumber, a refno of '0' is kept here. For example, refno '0' with journal
        /// number 'J5' gives RefNo '0' and VoucherNumber 'J5'.
        /// </summary>
        public string RefNo { get; set; }
        public string BankRefNo { get; set; }
        public DateTime RefDate { get; set; }
        public DateTime VoucherDate { get; set; }
        public string VersionId { get; set; }
        public List<PaymentLedgerEntry> LedgerEntries { get; set; }
        /// <summary>
        /// Read through a left join on the contact address matched to the journal branch id, so it
        /// can be null.
        /// </summary>
        public string BranchName { get; set; }
        public DateTime LastUpdatedDate { get; set; }
        public int PaymentStatusId { get; set; }
        public string PaymentStatus { get; set; }
        public long PaymentModeId { get; set; }
        public int PaymentTypeId { get; set; }
        /// <summary>
        /// Comes from the inner stage joins. GetPaymentsAsync tests RefStatusId to keep Paid
        /// payments and NEFT payments that are Paid or UnPaid.
        /// </summary>
        public string StageStatusName { get; set; }
        public int RefStatusId { get; set; }
        public int JournalTypeId { get; set; }
        /// <summary>
        /// GetPaymentsAsync turns these names into strings and uses them as filter columns. That
        /// covers cost center, branch, voucher type, ref status and payment mode.
        /// </summary>
        public enum Property
        {
            VoucherId,
            PaymentType,
            CostCenter,
            VoucherTypeName,
            BranchName,
            LastUpdatedDate,
            PaymentStatusId,
            PaymentStatus,
            PaymentTypeId,
            RefStatusId,
            PaymentModeId
        }

        /// <summary>
        /// The series, branch address and line of business come from left joins, so a missing row
        /// there leaves its columns null but keeps the payment.
        /// </summary>
        public override Select GetQuery()
        {
            // totalamount subtracts the discount only when a discount account is set and the
            // discount is positive. For example, 1000 with a discount of 50 gives 950. When refno
            // is empty, the journal number stands in for it. The contact and stage joins are inner
            // joins, so a payment lacking either of them is left out.
            var query = new Select("galmeliotransact_journals j").Columns
            (
                "p.paymentid as voucherid",
                "case when j.refno <>'0' and j.refno is not null and j.refno <>'' then j.refno else j.journalno end as vouchernumber",
                "ellano_series.seriesname as vouchertypename",
                "p.notes as narration",
                "spoc.contactname as partyname",
                "spoc.contactname as partyledgername",
                "p.lobid",
                "lob.lobname as costcenter",
                "case when j.refno is null or j.refno ='' then j.journalno else j.refno end as refno",
                "j.refdate",
                "j.bankrefno",
                "j.journaldate as voucherdate",
                "j.journaltypeid",
                "p.versionguid as versionid",
                "case when p.discountaccountid<>0 and p.discountamount>0 then j.totalamount-p.discountamount else totalamount end as totalamount",
                "j.bankbranch",
                "p.paymentmodeid",
                "p.paymentstatusid",
                "j.branchid",
                "j.lastupdateddate",
                "ca.aliasname as branchname",
                "p.paymenttypeid",
                "st.stagestatusname",
                "st.refstatusid"
            )
                  .InnerJoin("galmeliotransact_payments p", Exp.EqColumns("j.journalid", "p.paymentid"))
                  .InnerJoin("galmeliocrm_contacts spoc", Exp.EqColumns("j.contactid", "spoc.contactid"))
                  .LeftOuterJoin("ellano_series", Exp.EqColumns("ellano_series.seriesid", "j.seriesid"))
                  .LeftOuterJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid", "j.branchid"))
                  .LeftOuterJoin("galmeliocmn_lobs lob", Exp.EqColumns("p.lobid", "lob.lobid"))
                  .InnerJoin("ellano_stages stgs", Exp.EqColumns("stgs.stageid", "p.stageid"))
                 .InnerJoin("ellano_stagestatus st", Exp.EqColumns("stgs.stagestatusid", "st.stagestatusid"));
            return query;
        }

        public string __TableName
        {
            get { return ""; }
        }

        public SortList GetDefaultSort()
        {
            // Only one key is used, so rows that share a VoucherId have no defined order between
            // them.
            SortList sortList = new SortList();
            // Sorting by VoucherId keeps paged exports in a stable order.
            sortList.Add(new Sort("VoucherId", Unibase.Data.Enums.SortOrder.Ascending));
            return sortList;
        }
    }
}
