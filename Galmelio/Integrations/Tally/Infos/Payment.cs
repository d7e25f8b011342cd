/*
 * Describes a payment voucher for Tally sync and builds the SQL that reads payments. GetQuery
 * starts from journals and keeps only those that are payments, by joining the payment whose id
 * equals the journal id. It then adds the contact, series, branch address and line of business,
 * aliasing each column to a property name. GetDefaultSort orders rows by VoucherId. LedgerEntries
 * can hold PaymentLedgerEntry rows, whose own query is keyed by the same payment id.
 */
using System;
using Galmelio.Integrations.Tally.Enums;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;
using System.Collections.Generic;

namespace  Galmelio.Integrations.Tally.Infos
{
    public class Payment : BaseInfo, IInfo
    {
        /// <summary>
        /// Names used as column keys; GetDefaultSort turns VoucherId into its sort string.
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
			PaymentTypeId
		}


        public long VoucherId { get; set; }
        public string VoucherNumber { get; set; }
        public string VoucherTypeName { get; set; }
        public string Narration { get; set; }
        public string PartyName { get; set; }
        public string PartyLedgerName { get; set; }
        public string CostCenter { get; set; }
        public string RefNo { get; set; }
        public DateTime RefDate { get; set; }
        public DateTime VoucherDate { get; set; }
        public string VersionId { get; set; }
        public List<PaymentLedgerEntry> LedgerEntries { get; set; }
        public string BranchName { get; set; }
		public DateTime LastUpdatedDate { get; set; }
		public int PaymentStatusId { get; set; }
		public string PaymentStatus { get; set; }
		public int PaymentTypeId { get; set; }

		/// <summary>
		/// Declared with new, so it hides the inherited member instead of overriding it; only calls
		/// made through a Payment-typed reference see this value.
		/// </summary>
		public new string __TableName => "";
		
		/// <summary>
		/// Hides the inherited member in the same way. The order uses the name VoucherId, which the
		/// query supplies as the voucherid alias of p.paymentid.
		/// </summary>
		public new Unibase.Data.Sorting.SortList GetDefaultSort()
		{
			var sorts = new Unibase.Data.Sorting.SortList();
			sorts.Add(new Unibase.Data.Sorting.Sort(Property.VoucherId.ToString()));
			return sorts;
		}
		/// <summary>
		/// The inner joins drop journals that have no payment or no matching contact. The series,
		/// branch address and line-of-business joins are outer, so those names come back null when
		/// missing. totalamount subtracts the discount only when a discount account is set and the
		/// discount is positive: 1000 with a discount of 50 gives 950. A payment with mode 2 and
		/// status 5 is reported with status id 4. The status text maps ids 1 to 5 to fixed words
		/// and any other id to Hold.
		/// </summary>
		public override Select GetQuery()
		{
			return (new Select("galmeliotransact_journals j")
                               .Columns( "p.paymentid as voucherid",
					"case when j.refno <>'0' and j.refno <> null then j.refno else j.journalno end as vouchernumber",
					"unibase_series.seriesname as vouchertypename",
					"p.notes as narration",
					"spoc.contactname as partyname",
					"spoc.contactname as partyledgername",
					"p.lobid",
					"lob.lobname as costcenter",
					"case when j.refno <>null or j.refno <>'' then j.journalno else j.refno end as refno",
					"j.refdate",
					"j.bankrefno",
					"j.journaldate as voucherdate",
					"p.versionguid as versionid",
					"case when p.discountaccountid<>0 and p.discountamount>0 then j.totalamount-p.discountamount else totalamount end as totalamount",
					"j.bankbranch",
					"case when p.paymentmodeid=2 and p.paymentstatusid=5 then 4 else p.paymentstatusid end as paymentstatusid",
					"j.branchid",
					"j.lastupdateddate",
					"ca.aliasname as branchname",
					"case when p.paymentstatusid=1  then 'Draft' when p.paymentstatusid=2 then 'Collected' when p.paymentstatusid=3 then 'Deposited' when p.paymentstatusid=4 then 'Confirmed' when p.paymentstatusid=5 then 'Rejected' else 'Hold' end as paymentstatus",
					"p.paymenttypeid"
				)
                               .InnerJoin("galmeliotransact_payments p",Exp.EqColumns("j.journalid", "p.paymentid"))
							   .InnerJoin("galmeliocrm_contacts spoc", Exp.EqColumns("p.contactid", "spoc.contactid"))
							   .LeftOuterJoin("unibase_series", Exp.EqColumns("unibase_series.seriesid", "j.seriesid"))
							   .LeftOuterJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid", "j.branchid"))
                               .LeftOuterJoin("galmeliocmn_lobs lob", Exp.EqColumns("p.lobid","lob.lobid"))
            );
		}	}
}
