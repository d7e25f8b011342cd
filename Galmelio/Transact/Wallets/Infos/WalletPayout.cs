/*
 * Read model for wallet payout lines: each payout ties a wallet to a plan, an item and the journal
 * item it was earned on, with a value, tax and retention figures. GetQuery starts from the payout
 * table and follows a chain of inner joins. The chain goes to the item, plan, wallet, offer, offer
 * group, scheme type and line of business, and also to the journal item, its entry, journal and
 * ledger, and the wallet's contact. Because every join is inner, a payout appears only when each
 * link in that chain resolves. For returns the query reports quantity as negative.
 */
using System;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Wallets.Infos
{
    [Serializable]
    public class WalletPayout : BaseInfo, IInfo
    {
        /// <summary>
        /// Names for payout fields. WalletValue here refers to the stored payout amount, which
        /// GetQuery exposes under the alias payoutvalue.
        /// </summary>
        public enum Property
        {

            WalletPayoutId,
            WalletId,
            PlanId,
            PlanName,
            ItemId,
            ItemName,
            WalletValue,
            Notes,
            InvoiceItemId,
            ContactId,
            LedgerId,
            LedgerName
        }
        #region "-- Properties --"
        public long WalletPayoutId { get; set; }
        public long WalletId { get; set; }
        public long PlanId { get; set; }
        public string PlanName { get; set; }
        public long ItemId { get; set; }
        public string ItemName { get; set; }
        public string SKU { get; set; }
        /// <summary>
        /// Filled from galmeliotransact_walletpayouts.walletvalue, which the query renames to
        /// payoutvalue.
        /// </summary>
        public decimal PayoutValue { get; set; }
        public string Notes { get; set; }
        public long InvoiceItemId { get; set; }
        public long InvoiceId { get; set; }
        public string InvoiceNo { get; set; }
        public DateTime InvoiceDate { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>
        /// GetQuery selects no column named walletvalue, because the stored value is aliased to
        /// payoutvalue. This property is therefore not fed by that query.
        /// </summary>
        public decimal WalletValue { get; set; }
        /// <summary>
        /// Lowercase and not among GetQuery's columns.
        /// </summary>
        public Int64 totalinvoices { get; set; }
        public long OfferId { get; set; }
        public String OfferName { get; set; }
        public long OfferGroupId { get; set; }
        public string OfferGroupName { get; set; }
        public long SchemeTypeId { get; set; }
        public string SchemeName { get; set; }
        public long LobId { get; set; }
        public string LobName { get; set; }
        public string WalletNo { get; set; }
        public DateTime WalletDate { get; set; }
        public bool ItemWisePoints { get; set; }
        public long OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public long TaxGroupId { get; set; }
        public string ContactName { get; set; }
        public string TaxGroupName { get; set; }
        public decimal TaxAmount { get; set; }
        public long ContactId { get; set; }
        /// <summary>
        /// Selected as isreturn. The query also uses it to flip the sign of quantity.
        /// </summary>
        public bool Isreturn { set; get; }
        public decimal AssesiblePayoutAmount { set; get; }
        public decimal ManufacturingTotalPoints { get; set; }
        public decimal MarketingTotalPoints { get; set; }
        public decimal BaseValue { get; set; }
        public decimal IncentiveValue { get; set; }
        public decimal LuckyCouponValue { get; set; }
        public decimal DiscountValue { get; set; }
        public long LedgerId { set; get; }
        public string LedgerName { set; get; }
        /// <summary>
        /// Tab retention percent, value and net value are read straight from the payout table
        /// without any calculation here.
        /// </summary>
        public decimal tabretantionpercent { set; get; }
        public decimal tabretantionvalue { set; get; }
        public decimal nettabvalue { set; get; }


        #endregion 
        /// <summary>
        /// Names the base payout table itself, unlike the view names used by the other read models
        /// in this namespace.
        /// </summary>
        public string __TableName { get { return "GalmelioTransact_WalletPayouts"; } }
        /// <summary>
        /// Default ordering is by payout id, ascending.
        /// </summary>
        public SortList GetDefaultSort() { SortList sl = new SortList(); sl.Add(new Sort("WalletPayoutId", Unibase.Data.Enums.SortOrder.Ascending)); return sl; }

        public override Select GetQuery()
        {

            // Besides plain columns, the list computes two values. quantity takes the journal
            // item's quantity and negates it when isreturn is true, so a return of 5 units shows
            // as -5. amountperqty divides the payout value by the journal quantity and casts the
            // result to integer; for example, 100 over quantity 3 gives 33. A journal quantity of
            // 0 makes PostgreSQL raise a division-by-zero error for the query. The lobid comes
            // from the offer group, the contactid from the wallet, and the ledger from the journal
            // entry.
            var Columns = new string[]
           {
            "galmeliotransact_walletpayouts.walletpayoutid",
            "galmeliotransact_walletpayouts.walletid",
            "galmeliotransact_walletpayouts.planid",
            "galmeliotransact_plans.planname",
            "galmeliotransact_walletpayouts.itemid",
            "galmeliotransact_items.itemname",
            "galmeliotransact_walletpayouts.walletvalue as payoutvalue",
            "galmeliotransact_walletpayouts.notes",
            "galmeliotransact_walletpayouts.invoiceitemid",
            "galmeliotransact_items.sku",
            "galmeliotransact_offers.offerid",
            "galmeliotransact_offers.offername",
            "galmeliotransact_offergroups.offergroupid",
            "galmeliotransact_offergroups.offergroupname",
            "galmeliotransact_schemetype.schemetypeid",
            "galmeliotransact_schemetype.schemename",
            "galmeliotransact_offergroups.lobid",
            "galmeliocmn_lobs.lobname",
            "galmeliotransact_wallets.walletno",
            "galmeliotransact_wallets.walletdate",
            "galmeliotransact_walletpayouts.taxamount",
            "galmeliotransact_walletpayouts.taxgroupid",
            "galmeliotransact_walletpayouts.tenantid",
            "galmeliotransact_walletpayouts.tabretantionpercent",
            "galmeliotransact_walletpayouts.tabretantionvalue",
            "galmeliotransact_walletpayouts.nettabvalue",
            "galmeliotransact_walletpayouts.invoiceid",
            "(case when galmeliotransact_walletpayouts.isreturn=true then '-1':: numeric * galmeliotransact_journalitems.quantity else galmeliotransact_journalitems.quantity end) as quantity",
            "galmeliotransact_journals.journalno",
            "(galmeliotransact_walletpayouts.walletvalue/galmeliotransact_journalitems.quantity)::integer as amountperqty",
            "galmeliocrm_contacts.contactname",
            "galmeliotransact_wallets.contactid",
            "galmeliotransact_items.packsize",
            "galmeliotransact_journals.journalid",
            "galmeliotransact_offers.issystemgenerated",
            "galmeliotransact_ledgers.ledgerid",
            "galmeliotransact_ledgers.ledgername",
            "galmeliotransact_journals.journaldate",
            "galmeliotransact_walletpayouts.isreturn",
         
        
           };

            // Joins are ordered so each one refers only to tables already joined: plans before
            // offers, offers before offer groups, and journal items before entries, journals and
            // ledgers. The payout's invoiceitemid is matched against journalitemid, so a payout
            // only shows if that id exists as a journal item.
            return new Select("galmeliotransact_walletpayouts")
                .Columns(Columns)
                .InnerJoin("galmeliotransact_items", Exp.EqColumns("galmeliotransact_walletpayouts.itemid", "galmeliotransact_items.itemid"))
                .InnerJoin("galmeliotransact_plans", Exp.EqColumns("galmeliotransact_walletpayouts.planid", "galmeliotransact_plans.planid"))
                .InnerJoin("galmeliotransact_wallets", Exp.EqColumns("galmeliotransact_walletpayouts.walletid", "galmeliotransact_wallets.walletid"))
                .InnerJoin("galmeliotransact_offers", Exp.EqColumns("galmeliotransact_plans.offerid", "galmeliotransact_offers.offerid"))
                .InnerJoin("galmeliotransact_offergroups", Exp.EqColumns("galmeliotransact_offers.offergroupid", "galmeliotransact_offergroups.offergroupid"))
                .InnerJoin("galmeliotransact_schemetype", Exp.EqColumns("galmeliotransact_offergroups.schemetypeid", "galmeliotransact_schemetype.schemetypeid"))
                .InnerJoin("galmeliocmn_lobs", Exp.EqColumns("galmeliotransact_offergroups.lobid", "galmeliocmn_lobs.lobid"))
                .InnerJoin("galmeliotransact_journalitems", Exp.EqColumns("galmeliotransact_walletpayouts.invoiceitemid", "galmeliotransact_journalitems.journalitemid"))
                .InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliotransact_wallets.contactid", "galmeliocrm_contacts.contactid"))
                .InnerJoin("galmeliotransact_journalentries", Exp.EqColumns("galmeliotransact_journalitems.journalentryid", "galmeliotransact_journalentries.journalentryid"))
                .InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_journalentries.journalid", "galmeliotransact_journals.journalid"))
                .InnerJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_journalentries.ledgerid", "galmeliotransact_ledgers.ledgerid"))
                ;
        }
    }

}
