/*
 * Holds one payment receipt row and builds the select that fills it. The select starts from the
 * journal and joins the payment, its stage, contacts, addresses, bank, series, company, template,
 * currency and line of business. GetQuery reads the "roundoff" setting from the request identity
 * and writes it into two worded-amount columns, so the printed words follow the tenant's
 * precision. Fields such as bank name, reference numbers and bank reference date are turned into
 * 'NA' in SQL, not in C#. GetDefaultSort orders by payment id and takes its sort key from the
 * Property enum by member name.
 */
#region Templates

using System;
using System.Collections.Generic;

using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

using Galmelio.Transact.Accounting.Infos;
using Unibase.Platform.Data;
using Galmelio.Transact.Payments.Enums;
using Unibase.Data.Expressions;

#endregion

namespace Galmelio.Transact.Payments.Infos
{
    /// <summary>
    /// Row read for printing a payment receipt. The query starts from the journal and inner-joins
    /// the payment on journalid = paymentid, so a payment only appears when a journal with the same
    /// id exists.
    /// </summary>
    [Serializable]
    public class PaymentPrint : BaseInfo, IInfo
    {
        public DateTime Createdate { get; set; }
        public PaymentType PaymentType { get; set; }
        public Int32 JournalTypeId { get; set; }
        public Int32 PaymentTypeId { get; set; }
        public Int64 ContactId { get; set; }
        /// <summary>
        /// The contact is left-joined on the payment's contactid. When no contact matches, the row
        /// is still returned and ContactName, the default address, the email and the bill-to fields
        /// come back null.
        /// </summary>
        public String ContactName { get; set; }
        /// <summary>
        /// The spoc contact is an inner join on orgcontactid. A payment whose orgcontactid matches
        /// no contact row drops out of the print query entirely. That contact's default number
        /// supplies orgphonenumber.
        /// </summary>
        public Int64 OrgContactId { get; set; }

        public String SpocName { get; set; }
        public Int64 PaymentId { get; set; }
        /// <summary>
        /// The query takes this number from the journal (journalno AS paymentno), not from the
        /// payment row. TempPaymentNo likewise comes from the journal's tempjournalno.
        /// </summary>
        public String PaymentNo { get; set; }
        public String TempPaymentNo { get; set; }

        public Int32 PaymentModeId { get; set; }
        /// <summary>
        /// The query turns a refno of '0' into 'NA'. A null refno also becomes 'NA', because null
        /// &lt;&gt; '0' is not true and the CASE falls through to ELSE.
        /// </summary>
        public String RefNo { get; set; }

        public DateTime RefDate  { get; set; }
        public Int64 BankId { get; set; }
        /// <summary>
        /// The bank is looked up through the journal's bankid, not the payment. The query returns
        /// 'NA' when the name is null or empty, or when paymentmodeid is 1, so mode 1 prints 'NA'
        /// even when a bank is set.
        /// </summary>
        public String BankName { get; set; }
        public String BankBranch { get; set; }

        public String Notes { get; set; }
        public Int32 PaymentStatusId { get; set; }

        public Decimal AdvanceAmount { get; set; }
        public Decimal PaymentAmount { get; set; }
        /// <summary>
        /// TotalAmount is the journal's totalamount, while PaymentAmount comes from the payment
        /// row. The journal figure, rounded to the roundoff precision, is the one written out in
        /// words.
        /// </summary>
        public Decimal TotalAmount { get; set; }

        /// <summary>
        /// The line of business name is left-joined on the payment's lobid and is null when no row
        /// matches.
        /// </summary>
        public Int64 LobId { get; set; }
        public Decimal ConsumedAmount { get; set; }


        public DateTime DecidedDate { get; set; }
        public Int64 DecidedBy { get; set; }
        public DateTime ToDepositDate { get; set; }
        public DateTime DepositedDate { get; set; }

        public Int64 DiscountAccountId { get; set; }
        public Decimal DiscountAmount { get; set; }

        public Int64 PaymentAccountId { get; set; }
        /// <summary>
        /// The ledger name is joined on the payment's paymentaccountid. The query selects it twice,
        /// as paymentaccountname and as account.
        /// </summary>
        public String PaymentAccountName { get; set; }

        public DateTime PaymentDate { get; set; }
        public string LobName { get; set; }

        public PaymentMode PaymentMode { get; set; }

        public Int64 SavedcardId { get; set; }

        /// <summary>
        /// The stage is an inner join on the payment's stageid, so a payment without a matching
        /// stage row is not returned at all.
        /// </summary>
        public String StageColorCode { get; set; }

        /// <summary>
        /// The journal's branchid is the key into both the contact address table (as
        /// contactaddressid) and the branches table. It must match a row in each for the
        /// from-address, state, GSTIN, company, phone and email to appear.
        /// </summary>
        public Int64 BranchId { get; set; }

        /// <summary>
        /// Series fields come from a left join on the journal's seriesid and are null when no
        /// series matches.
        /// </summary>
        public Int64 SeriesId { get; set; }
        public String SeriesName { get; set; }

        public String AppkeyUniqueId { get; set; }
        public Int64 AppKeyId { get; set; }

        /// <summary>
        /// The query returns 'NA' when the journal's bankrefno is null or empty.
        /// </summary>
        public string BankRefNo { get; set; }
        /// <summary>
        /// The query formats bankrefdate as 'Mon dd, yyyy' text only when paymentmodeid is 2. Every
        /// other mode gets 'NA'.
        /// </summary>
        public DateTime BankRefDate { get; set; }

        /// <summary>
        /// This is the payment's own chequeno. The journal's bankrefno is selected separately under
        /// the alias chequenumber.
        /// </summary>
        public String ChequeNo { get; set; }

        /// <summary>
        /// The payment's template supplies the receipt logo. When the template image url is null or
        /// empty, the company's imageurl is used instead, and in both cases regexp_replace without
        /// the 'g' flag removes only the first '~'.
        /// </summary>
        public Int64 TemplateId { get; set; }

        public Decimal Amount { get; set; }
        /// <summary>
        /// Because of the inner join on journalid = paymentid, JournalId equals PaymentId on every
        /// row the query returns.
        /// </summary>
        public Int64 JournalId { get; set; }

        /// <summary>
        /// GetQuery selects no columns for JournalAlloc, DiscountAccount or Payments, so the print
        /// query does not fill them.
        /// </summary>
        public JournalAlloc JournalAlloc { get; set; }
       
        public Ledger DiscountAccount { get; set; }

        public List < JournalEntry > Payments {get;set;}
        public String Status { get; set; }
        public string LobShortCode { get; set; }

        #region Custom

        /// <summary>
        /// In this region only PaymentModeName is among GetQuery's columns. It is read from the
        /// payment mode table joined on paymentmodeid and is null when the mode id has no row.
        /// </summary>
        public String PaymentModeName { get; set; }

        public Decimal AdjustedAmount { get; set; }
        public Decimal DueAdjustedAmount { get; set; }
        public Int32 JournalStatusId { get; set; }  
        public String JournalStatusString { get; set; }
        public Decimal BankCharge { get; set; }
        public Int64 BounceAccountId { get; set; }

        public Decimal RedeemAmount { get; set; }
        public Decimal BalanceAmount { get; set; }

        public Int32 Quantity { get; set; }
        public Int64 AccountId { get; set; }
        public Int64 PaymentItemId { get; set; }
        public Boolean IsWallet { get; set; }
        public Int32 PaymentTermMode { get; set; }

        #endregion
        /// <summary>
        /// Name of the view this info maps to. The print query below builds its own select from the
        /// base tables, so it does not read from this view.
        /// </summary>
        public String __TableName
        {
            get { return "vw_galmeliotransact_paymentinfo"; }
        }

        /// <summary>
        /// Default ordering is by payment id ascending. The sort key is taken from the Property
        /// enum name, so renaming that enum member changes the sort column.
        /// </summary>
        public SortList GetDefaultSort()
        {
            var sortlist = new SortList();
            // nameof yields the text "PaymentId" at compile time, so the enum's numeric value 1
            // plays no part in the sort.
            sortlist.Add(new Sort(nameof(Property.PaymentId), SortOrder.Ascending));
            
            return sortlist;
        }

        #region Queries

        /// <summary>
        /// Builds the receipt select. Amounts in words are rounded to the tenant's "roundoff"
        /// setting, bank and reference fields fall back to 'NA', and the logo comes from the
        /// template or else the company.
        /// </summary>
        public override Select GetQuery(SelectRequest srequest)
        {
            // A missing or zero setting falls back to 2 decimal places. For example, 1234.567 is
            // rounded to 1234.57 before cash_words turns it into words.
            var roundOff = srequest.Identity.GetSetting<Int32>("roundoff");
            // Only zero is replaced. Any other value, negative included, reaches the SQL text
            // unchanged.
            roundOff = (roundOff == 0) ? 2 : roundOff;

		    // The rounding precision is concatenated into the SQL text, so it must stay an
		    // integer. Both itemamountinwords columns must use the same precision, or the two
		    // worded amounts can disagree.
		    return new Select("galmeliotransact_journals").Columns(
            "galmeliotransact_payments.paymentid","galmeliotransact_payments.paymentmodeid",
   "galmeliotransact_payments.notes","galmeliotransact_payments.advanceamount",
  "galmeliotransact_payments.lobid",
  "galmeliotransact_payments.consumedamount","galmeliotransact_payments.decideddate",
  "galmeliotransact_payments.decidedby","galmeliotransact_payments.todepositdate",
  "galmeliotransact_payments.depositeddate","galmeliotransact_payments.discountaccountid","galmeliotransact_payments.chequeno",
  "galmeliotransact_payments.discountamount","to_char(galmeliotransact_journals.journaldate, 'Mon dd, yyyy') AS paymentdate",
  "cash_words(round(galmeliotransact_journals.totalamount," + roundOff.ToString() + "):: decimal) as itemamountinwords",
  "cash_words(round(galmeliotransact_journals.totalamount," + roundOff.ToString() + "):: decimal, currency.currencyid) as itemamountinwords_currency",
  "galmeliotransact_journals.totalamount","galmeliotransact_journals.journaltypeid",
  "galmeliotransact_payments.paymenttypeid","galmeliotransact_payments.organizationid",
  "galmeliotransact_payments.orgcontactid",
  "galmeliotransact_payments.paymentamount","galmeliotransact_payments.paymentaccountid",
    "galmeliotransact_payments.savedcardid","galmeliotransact_journals.branchid",  "case when galmeliotransact_banks.bankname is null or galmeliotransact_banks.bankname='' or galmeliotransact_payments.paymentmodeid = 1 then 'NA' else galmeliotransact_banks.bankname end as bankname","unibase_series.seriesid",
    "unibase_series.seriesname","galmeliotransact_journals.refid",
    "CASE WHEN galmeliotransact_journals.refno::text <> '0'::text THEN galmeliotransact_journals.refno ELSE 'NA'::character varying END AS refno",
    "galmeliotransact_journals.refdate","galmeliotransact_journals.journalno AS paymentno",
    "galmeliotransact_payments.contactid",
    "galmeliocrm_contacts.contactname","galmeliocrm_contacts_spoc.contactname AS spocname",
    "case when galmeliotransact_journals.bankrefno is null or galmeliotransact_journals.bankrefno='' then 'NA' else galmeliotransact_journals.bankrefno end as bankrefno",

     "CASE WHEN galmeliotransact_payments.paymentmodeid = 2 THEN to_char(galmeliotransact_journals.bankrefdate, 'Mon dd, yyyy') ELSE 'NA' END AS bankrefdate","galmeliotransact_journals.bankid",
    "galmeliotransact_journals.bankbranch","galmeliotransact_ledgers.ledgername AS paymentaccountname",

    "galmeliotransact_payments.statusid",
  "galmeliotransact_payments.createddate","galmeliotransact_payments.lastupdateddate",
  "galmeliotransact_payments.lastupdatedby","galmeliotransact_payments.latid",
  "galmeliotransact_payments.lngid","galmeliotransact_payments.sourceid",
  "galmeliotransact_payments.ownerid",
   "galmeliotransact_payments.tenantid ", "unibase_stages.stagename",
   "galmeliotransact_payments.stageid","galmeliotransact_payments.stageupdateddate",
  "galmeliotransact_payments.reasonid",
  "createdby.contactname AS createdbyname",
  "galmeliotransact_payments.createdby","galmeliocrm_contactnumbers.phonenumber AS orgphonenumber",
  "galmeliotransact_journals.tempjournalno AS temppaymentno",
  "galmeliotransact_journals.journalid","galmeliotransact_payments.versionguid",
    "galmeliotransact_paymentmodes.paymentmodename","galmeliotransact_payments.templateid",

    "unibase_stages.colorcode AS stagecolorcoded", 
    "unibase_stages.shortcode AS stageshortcode",
 
"galmeliotransact_ledgers.ledgername AS account", 
  "galmeliotransact_journals.bankrefno AS chequenumber",
 "galmeliotransact_journals.bankbranch AS bname",
  "galmeliocrm_contacts.cin",
  "galmeliotransact_payments.installedappid",
  "galmeliotransact_payments.paymentid AS pk_id",
  "galmeliotransact_payments.paymentstatusid",

   "galmeliocrm_contactaddress.aliasname as branchname",
    "galmeliocrm_contactaddress.addressname",
    "galmeliocrm_contactaddress.addressline1",
    "galmeliocrm_contactaddress.addressline2",
    "galmeliocrm_contactaddress.zipcode",

    "tocontactaddr.addressname AS toaddressname",
    "tocontactaddr.addressline1 AS toaddressline1",
    "tocontactaddr.addressline2 AS toaddressline2",
    "tocontactaddr.zipcode AS tozipcode",
     "email.emailaddress",
      "city.cityname as addresscity",
    "states.statename as addressstate",
     "states.statecode as shipfromstatecode",

    "tocity.cityname as toaddresscity",
    "tostates.statename as toaddressstate",
     "tostates.statecode as billtostatecode",

    "com.companyname",
     "case when temp.templateimageurl isnull or temp.templateimageurl ='' then regexp_replace(com.imageurl, '~', '') "+
            " else regexp_replace(temp.templateimageurl, '~', '') end as companyimageurl",

    "galmeliocrm_gstindetails.gstinno as shipfromgstinno",

    "currency.currencysymbol",
    "coalesce(currency.shortcode,'') as currency_shortcode",
      
    "branch.phone as phonenumber",
    "branch.email as emailid",
    "gst.gstinno as billtogstinno",
    "coalesce(gst.gstinno,'') as billtogstinno",
    "galmeliocmn_lobs.lobname"

            )
        .InnerJoin("galmeliotransact_payments", Exp.EqColumns("galmeliotransact_journals.journalid", "galmeliotransact_payments.paymentid"))
        .InnerJoin("unibase_stages", Exp.EqColumns("galmeliotransact_payments.stageid", "unibase_stages.stageid"))

        .LeftOuterJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_payments.paymentaccountid", "galmeliotransact_ledgers.ledgerid"))

        .LeftOuterJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliotransact_payments.contactid", "galmeliocrm_contacts.contactid"))
        .InnerJoin("galmeliocrm_contacts galmeliocrm_contacts_spoc", Exp.EqColumns("galmeliotransact_payments.orgcontactid", "galmeliocrm_contacts_spoc.contactid"))
        .LeftOuterJoin("galmeliocrm_contactnumbers", Exp.EqColumns("galmeliocrm_contacts_spoc.defaultnumberid", "galmeliocrm_contactnumbers.contactnumberid"))
        .LeftOuterJoin("galmeliocrm_contacts createdby", Exp.EqColumns("galmeliotransact_payments.createdby", "createdby.contactid"))
        .LeftOuterJoin("galmeliotransact_banks", Exp.EqColumns("galmeliotransact_journals.bankid", "galmeliotransact_banks.bankid"))

        .LeftOuterJoin("unibase_series", Exp.EqColumns("unibase_series.seriesid", "galmeliotransact_journals.seriesid"))
        .LeftOuterJoin("galmeliotransact_paymentmodes", Exp.EqColumns("galmeliotransact_payments.paymentmodeid", "galmeliotransact_paymentmodes.paymentmodeid"))

        .LeftOuterJoin("galmeliocrm_contactaddress", Exp.EqColumns("galmeliotransact_journals.branchid", "galmeliocrm_contactaddress.contactaddressid"))
        .LeftOuterJoin("galmeliocrm_contactaddress tocontactaddr", Exp.EqColumns("galmeliocrm_contacts.defaultaddressid", "tocontactaddr.contactAddressId"))
        .LeftOuterJoin("galmeliocrm_contactemails email", Exp.EqColumns("email.contactid", "galmeliocrm_contacts.contactid"))

        .LeftOuterJoin("galmeliocrm_cities city", Exp.EqColumns("city.cityid", "galmeliocrm_contactaddress.cityid"))
        .LeftOuterJoin("galmeliocrm_districts dis", Exp.EqColumns("dis.districtid", "city.districtid"))
        .LeftOuterJoin("galmeliocrm_states states", Exp.EqColumns("states.stateid", "dis.stateid"))

        .LeftOuterJoin("galmeliocrm_contactemails toemail", Exp.EqColumns("toemail.contactid", "createdby.contactid"))
        .LeftOuterJoin("galmeliocrm_cities tocity", Exp.EqColumns("tocity.cityid", "tocontactaddr.cityid"))
        .LeftOuterJoin("galmeliocrm_districts todis", Exp.EqColumns("todis.districtid", "tocity.districtid"))
        .LeftOuterJoin("galmeliocrm_states tostates", Exp.EqColumns("tostates.stateid", "todis.stateid"))

        .LeftOuterJoin("galmeliocrm_branches branch", Exp.EqColumns("branch.branchid", "galmeliotransact_journals.branchid"))
        .LeftOuterJoin("galmeliocrm_companies com", Exp.EqColumns("com.companyid", "branch.companyid"))
        .LeftOuterJoin("galmeliocommunications_templates temp", Exp.EqColumns("temp.templateid", "galmeliotransact_payments.templateid"))

        .LeftOuterJoin("galmeliocrm_gstindetails", Exp.EqColumns(" galmeliocrm_gstindetails.gstindetailid", "galmeliocrm_contactaddress.gstindetailid"))
        .LeftOuterJoin("unibase_currency currency", Exp.EqColumns("currency.currencyid", "galmeliotransact_journals.currencyid"))
        .LeftOuterJoin("galmeliocrm_gstindetails gst", Exp.EqColumns("gst.gstindetailid", "tocontactaddr.gstindetailid"))
        .LeftOuterJoin("galmeliocmn_lobs", Exp.EqColumns("galmeliocmn_lobs.lobid", "galmeliotransact_payments.lobid"));
        }

        
        #endregion

        /// <summary>
        /// Property keys for this info. The numbers are part of the contract, so keep existing
        /// values and add new members at the end.
        /// </summary>
        public enum Property
        {
            /// <summary>
            /// Invoice has value 0, so default(Property) and an unset Property field both read as
            /// Invoice.
            /// </summary>
            Invoice = 0,
            PaymentId = 1,
            ContactId = 2,
            ContactName = 3,
            JournalTypeId = 4,
            PaymentTypeId = 5,
            PaymentDate = 6,
            /// <summary>
            /// PaymentPrint has no property named OrganizationName. The query selects
            /// organizationid, not a name.
            /// </summary>
            OrganizationName = 7,
            PaymentNo = 8,
            TempPaymentNo = 9,
            PaymentStatusId = 10,
            PaymentAmount = 11,
            PaymentModeId = 12,
            RefNo = 13,
            RefDate = 14,
            BankName = 15,
            BankBranch = 16,
            Notes = 17,
            StatusId = 18,
            VersionGuid = 19,
            PaymentAccountId = 20,
            SavedcardId = 21,
            StageColorCode = 22,
            BranchId = 23,
            PaymentAccountName = 24,
            LastUpdatedDate = 25,
            LobId = 26,
            Lob = 27,
            SeriesId = 28,
            SeriesName = 29,
            AppkeyUniqueId = 30,
            AppKeyId = 31,
            CreatedBy = 32,
            BankId = 33,
            SpocId = 34,
            PaymentItems = 35,
            Amount = 36,
            JournalId = 37,
            JournalAlloc = 38,
            PaymentStatus = 39,
            Status = 40, 
            /// <summary>
            /// This member differs from Status only by case. Both names are legal in C#, but each
            /// has its own value.
            /// </summary>
            status = 41,
            PaymentType = 42,
            Createdate = 43,
            OrgContactId = 44,
            /// <summary>
            /// RefStatusId holds the highest value, 45, so a member added at the end would take 46.
            /// </summary>
            RefStatusId = 45,

        }
    }
}
