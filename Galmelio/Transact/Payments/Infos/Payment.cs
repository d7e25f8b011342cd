/*
 * Describes one payment for the Unibase data layer and builds the SQL that loads it. GetQuery
 * starts from the journals table and joins the payments row whose paymentid equals the journal's
 * journalid, so each payment shares its id with its journal. The other joins add names for stage,
 * payment ledger, contact, organisation contact, bank, series and payment mode. Many columns are
 * aliased to property names, and GetDefaultSort returns newest payment ids first. Properties with
 * no matching column in the query stay at their defaults unless other code sets them.
 */
using System;
using System.Collections.Generic;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Galmelio.Transact.Payments.Enums;
using Galmelio.Transact.Accounting.Infos;

namespace Galmelio.Transact.Payments.Infos
{
    /// <summary>
    /// The attribute allows runtime serialization of instances; this only works when the objects
    /// held in the JournalAlloc, Ledger and list properties are serializable too.
    /// </summary>
    [Serializable]
    public class Payment : Unibase.Platform.Data.BaseInfo, IInfo
    {
        #region Enums

        /// <summary>
        /// Names of payment fields as enum members. The list has members with no property of the
        /// same name in this class, such as Invoice, SpocId and PaymentItems.
        /// </summary>
        public enum Property
        {
            Invoice,
            PaymentId,
            ContactId,
            ContactName,
            JournalTypeId,
            PaymentTypeId,
            PaymentDate,
            OrganizationName,
            PaymentNo,
            TempPaymentNo,
            PaymentStatusId,
            PaymentAmount,
            PaymentModeId,
            RefNo,
            RefDate,
            BankName,
            BankBranch,
            Notes,
            StatusId,
            VersionGuid,
            PaymentAccountId,
            SavedcardId,
            StageColorCode,
            BranchId,
            PaymentAccountName,
            LastUpdatedDate,
            LobId,
            Lob,
            SeriesId,
            SeriesName,
            AppkeyUniqueId,
            AppKeyId,
            CreatedBy,
            BankId,
            SpocId,
            PaymentItems,
            Amount,
            JournalId,
            JournalAlloc,
            PaymentStatus,
            Status,
            /// <summary>
            /// C# is case-sensitive, so this member and Status are two separate enum values.
            /// </summary>
            status,
            PaymentType,
            Createdate,
            OrgContactId,
            RefStatusId,
            InstalledAppId,
            CurrencyId,
            ConversionRate,
            ForeignExchangeAccountId,
            ForeignExchangeAccountName
        }
        #endregion Enums

        #region Properties
        /// <summary>
        /// GetQuery returns the creation timestamp under the column name createddate.
        /// </summary>
        public DateTime Createdate { get; set; }
        public PaymentType PaymentType { get; set; }
        public int JournalTypeId { get; set; }
        public int PaymentTypeId { get; set; }
        public long ContactId { get; set; }
        public string ContactName { get; set; }
        public long OrgContactId { get; set; }
        /// <summary>
        /// Read through the second contacts join, aliased galmeliocrm_contacts_spoc and matched on
        /// orgcontactid, so it differs from ContactName.
        /// </summary>
        public string OrgContactName { get; set; }
        public long PaymentId { get; set; }
        /// <summary>
        /// Loaded from the journal's journalno through the alias paymentno, so the payment number
        /// is the journal number.
        /// </summary>
        public string PaymentNo { get; set; }
        /// <summary>
        /// Loaded from the journal's tempjournalno through the alias temppaymentno.
        /// </summary>
        public string TempPaymentNo { get; set; }
        public int PaymentModeId { get; set; }
        /// <summary>
        /// In GetQuery a stored refno of '0' comes back as 'NA', so '0' reads 'NA' while '4512'
        /// stays '4512'.
        /// </summary>
        public string RefNo { get; set; }
        public DateTime RefDate { get; set; }
        /// <summary>
        /// Taken from the journal row, not the payments row. The same value drives the left join
        /// that fills BankName.
        /// </summary>
        public long BankId { get; set; }
        /// <summary>
        /// Filled from a left join on bankid, so it is NULL in the row when no bank matches the
        /// journal's bankid.
        /// </summary>
        public string BankName { get; set; }
        public string BankBranch { get; set; }
        public string Notes { get; set; }
        public int PaymentStatusId { get; set; }
        public decimal AdvanceAmount { get; set; }
        public decimal PaymentAmount { get; set; }
        /// <summary>
        /// Taken from the journal's totalamount, while PaymentAmount comes from the payments table.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public long LobId { get; set; }
        public decimal ConsumedAmount { get; set; }
        public DateTime DecidedDate { get; set; }
        public long DecidedBy { get; set; }
        public DateTime ToDepositDate { get; set; }
        public DateTime DepositedDate { get; set; }
        public long DiscountAccountId { get; set; }
        public long PenalityAccountId { get; set; }
        public long TDSAccountId { get; set; }
        public long ForeignExchangeAccountId { get; set; }
        public string DiscountAccountName { get; set; }
        public string ForeignExchangeAccountName { get; set; }
        public string PenalityAccountName { get; set; }
        public string TDSAccountName { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal TDSAmount { get; set; }
        public decimal TCSAmount { get; set; }
        public long PaymentAccountId { get; set; }
        /// <summary>
        /// The ledger name joined on paymentaccountid. The query also returns it a second time
        /// under the alias account.
        /// </summary>
        public string PaymentAccountName { get; set; }
        /// <summary>
        /// Loaded from the journal's journaldate through the alias paymentdate.
        /// </summary>
        public DateTime PaymentDate { get; set; }
        public string LobName { get; set; }
        public PaymentMode PaymentMode { get; set; }
        public long SavedcardId { get; set; }
        public string StageColorCode { get; set; }
        /// <summary>
        /// Read from the journal row, like SeriesId and BankBranch.
        /// </summary>
        public long BranchId { get; set; }
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }
        public string AppkeyUniqueId { get; set; }
        public long AppKeyId { get; set; }
        public string BankRefNo { get; set; }
        public DateTime BankRefDate { get; set; }
        public string ChequeNo { get; set; }
        public long TemplateId { get; set; }
        public decimal Amount { get; set; }
        public long JournalId { get; set; }
        public JournalAlloc JournalAlloc { get; set; }
        public Ledger DiscountAccount { get; set; }

        /// <summary>
        /// Not filled by GetQuery, so it holds whatever the calling code assigns.
        /// </summary>
        public List<JournalEntry> Payments { get; set; }

        public string Status { get; set; }
        public string LobShortCode { get; set; }
        /// <summary>
        /// Filled through a left join, so a payment whose paymentmodeid has no row in the payment
        /// modes table keeps a NULL mode name.
        /// </summary>
        public string PaymentModeName { get; set; }
        public decimal AdjustedAmount { get; set; }
        public decimal DueAdjustedAmount { get; set; }
        public int JournalStatusId { get; set; }
        public string JournalStatusString { get; set; }
        public decimal BankCharge { get; set; }
        public long BounceAccountId { get; set; }

        #region return amount of payments
        /// <summary>
        /// None of the amounts and ids in this region are selected by GetQuery.
        /// </summary>
        public decimal RedeemAmount { get; set; }

        public decimal BalanceAmount { get; set; }
        public int Quantity { get; set; }
        public long AccountId { get; set; }
        public long PaymentItemId { get; set; }
        public bool IsWallet { get; set; }
        public int PaymentTermMode { get; set; }
        public long InstalledAppId { get; set; }

        /// <summary>
        /// CurrencyId and ConversionRate are read from the journal row, not the payment row.
        /// </summary>
        public long CurrencyId { get; set; }
        public decimal ConversionRate { get; set; }
        #endregion

        #endregion

        #region 

        /// <summary>
        /// Returns a fixed view name. GetQuery does not use this view; it builds its select from
        /// the base tables.
        /// </summary>
        public string __TableName
        {
            get
            {
                return "vw_galmeliotransact_paymentinfo";
            }
        }

        #endregion

        #region GetDefaultSort
        /// <summary>
        /// A new list is built on each call, so callers can add sort keys without changing later
        /// results.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList list = new SortList();
            // A single descending key, so payment 1052 is listed before 1051.
            list.Add(new Sort("PaymentId", Unibase.Data.Enums.SortOrder.Descending));

            return list;
        }

        #endregion
        #region GetQuery
        /// <summary>
        /// Overrides the base class query. Inner joins drop any payment that lacks a stage, payment
        /// ledger, contact, organisation contact or series row. Left joins keep the payment and
        /// leave NULL columns when the phone number, creator, bank or payment mode is missing.
        /// </summary>
        public override Select GetQuery()
        {
            // Aliases rename columns to match property names. The phone number of the organisation
            // contact's default number appears under three aliases, and paymentid appears a second
            // time as pk_id.
            string[] columns = new string[]
            {
                "galmeliotransact_payments.paymentid",
                "galmeliotransact_payments.paymentmodeid",
                "galmeliotransact_payments.notes",
                "galmeliotransact_payments.advanceamount",
                "galmeliotransact_payments.lobid",
                "galmeliotransact_payments.consumedamount",
                "galmeliotransact_payments.decideddate",
                "galmeliotransact_payments.decidedby",
                "galmeliotransact_payments.todepositdate",
                "galmeliotransact_payments.depositeddate",
                "galmeliotransact_payments.discountaccountid",
                "galmeliotransact_payments.chequeno",
                "galmeliotransact_payments.discountamount",
                "galmeliotransact_journals.journaldate AS paymentdate",
                "galmeliotransact_journals.totalamount",
                "galmeliotransact_journals.journaltypeid",
                "galmeliotransact_payments.paymenttypeid",
                "galmeliotransact_payments.organizationid",
                "galmeliotransact_payments.orgcontactid",
                "galmeliotransact_payments.paymentamount",
                "galmeliotransact_payments.paymentaccountid",
                "galmeliotransact_payments.savedcardid",
                "galmeliotransact_journals.branchid",
                "galmeliotransact_banks.bankname",
                "unibase_series.seriesid",
                "unibase_series.seriesname",
                "galmeliotransact_journals.refid",
                "CASE WHEN galmeliotransact_journals.refno::text <> '0'::text THEN galmeliotransact_journals.refno ELSE 'NA'::character varying END AS refno",
                "galmeliotransact_journals.refdate",
                "galmeliotransact_journals.journalno AS paymentno",
                "galmeliotransact_payments.contactid",
                "galmeliocrm_contacts.contactname",
                "galmeliocrm_contacts_spoc.contactname AS orgcontactname",
                "galmeliotransact_journals.bankrefno",
                "galmeliotransact_journals.bankrefdate",
                "CASE WHEN galmeliotransact_payments.paymentmodeid = 2 THEN galmeliotransact_journals.bankrefdate ELSE NULL::timestamp without time zone END AS chequedate",
                "galmeliotransact_journals.bankid",
                "galmeliotransact_journals.bankbranch",
                "galmeliotransact_ledgers.ledgername AS paymentaccountname",
                "galmeliotransact_payments.statusid",
                "galmeliotransact_payments.createddate",
                "galmeliotransact_payments.lastupdateddate",
                "galmeliotransact_payments.lastupdatedby",
                "galmeliotransact_payments.latid",
                "galmeliotransact_payments.lngid",
                "galmeliotransact_payments.sourceid",
                "galmeliotransact_payments.ownerid",
                "galmeliotransact_payments.tenantid ",
                "unibase_stages.stagename",
                "galmeliotransact_payments.stageid",
                "galmeliotransact_payments.stageupdateddate",
                "galmeliotransact_payments.reasonid",
                "createdby.contactname AS createdbyname",
                "galmeliotransact_payments.createdby",
                "galmeliocrm_contactnumbers.phonenumber AS orgphonenumber",
                "galmeliocrm_contactnumbers.phonenumber AS salespersonphone",
                "galmeliotransact_journals.tempjournalno AS temppaymentno",
                "galmeliotransact_journals.journalid",
                "galmeliotransact_payments.versionguid",
                "galmeliotransact_paymentmodes.paymentmodename",
                "galmeliotransact_payments.templateid",
                "unibase_stages.colorcode AS stagecolorcode",
                "unibase_stages.shortcode AS stageshortcode",
                "galmeliotransact_ledgers.ledgername AS account",
                "galmeliotransact_journals.bankrefno AS chequenumber",
                "galmeliotransact_journals.bankbranch AS bname",
                "galmeliocrm_contacts.cin",
                "galmeliocrm_contactnumbers.phonenumber AS contactphonenumber",
                "galmeliotransact_payments.installedappid",
                "galmeliotransact_payments.paymentid AS pk_id",
                "galmeliotransact_payments.paymentstatusid",

                "galmeliotransact_journals.currencyid",
                "galmeliotransact_journals.conversionrate",

            };
            // Table aliases are given inside the table string, as in "galmeliocrm_contacts
            // createdby". This lets the contacts table be joined three times under different
            // names. The series join reads the journal's seriesid, not one from the payments row.
            return new Select("galmeliotransact_journals")
                .Columns(columns)
                .InnerJoin("galmeliotransact_payments", Exp.EqColumns("galmeliotransact_journals.journalid", "galmeliotransact_payments.paymentid"))
                .InnerJoin("unibase_stages", Exp.EqColumns("galmeliotransact_payments.stageid", "unibase_stages.stageid"))
                .InnerJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_payments.paymentaccountid", "galmeliotransact_ledgers.ledgerid"))
                .InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliotransact_payments.contactid", "galmeliocrm_contacts.contactid"))
                .InnerJoin("galmeliocrm_contacts galmeliocrm_contacts_spoc", Exp.EqColumns("galmeliotransact_payments.orgcontactid", "galmeliocrm_contacts_spoc.contactid"))
                .LeftOuterJoin("galmeliocrm_contactnumbers", Exp.EqColumns("galmeliocrm_contacts_spoc.defaultnumberid", "galmeliocrm_contactnumbers.contactnumberid"))
                .LeftOuterJoin("galmeliocrm_contacts createdby", Exp.EqColumns("galmeliotransact_payments.createdby", "createdby.contactid"))
                .LeftOuterJoin("galmeliotransact_banks", Exp.EqColumns("galmeliotransact_journals.bankid", "galmeliotransact_banks.bankid"))
                .InnerJoin("unibase_series", Exp.EqColumns("unibase_series.seriesid", "galmeliotransact_journals.seriesid"))
                .LeftOuterJoin("galmeliotransact_paymentmodes", Exp.EqColumns("galmeliotransact_payments.paymentmodeid", "galmeliotransact_paymentmodes.paymentmodeid"));
        }
        #endregion GetQuery

    }
}
