/*
 * Describes one invoice as read from the invoice view, and builds the SQL that fills it. GetQuery
 * produces the listing row by joining the invoice to its journal (same id), stage, salesperson,
 * organization, addresses, e-invoice and e-way bill rows. PrintQuery produces a wider row of
 * preformatted text and totals for print templates, and POSQuery returns the point-of-sale payment
 * flags per invoice. GetQuery and PrintQuery both read the tenant's roundoff setting through
 * srequest.Identity to set decimal scales, so they need a request whose Identity is set. ToRequest
 * copies a loaded record back into a request object, and the Property enum names filterable
 * columns.
 */
using System;
using System.Collections.Generic;
using Galmelio.Transact.Invoices.Enums;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Galmelio.Transact.Accounting.Infos;

namespace Galmelio.Transact.Invoices.Infos;

/// <summary>
/// Marked serializable so the record and its lists can be stored or passed by value as a whole.
/// </summary>
[Serializable]
public class Invoice : BaseInfo, IInfo
{
    /// <summary>
    /// Read from invoiceid and also returned as pk_id in the listing query. Because the journal
    /// join matches journalid to invoiceid, this value is also the invoice's journal id.
    /// </summary>
    public long InvoiceId { get; set; }
    /// <summary>
    /// The listing query fills this from the invoice's organizationid, aliased contactid, so it
    /// holds the same id as OrganizationId rather than OrgContactId.
    /// </summary>
    public long ContactId { get; set; }
    /// <summary>
    /// GetQuery takes this from the journal's journalno, aliased invoiceno; no invoice-table column
    /// supplies the number.
    /// </summary>
    public String InvoiceNo { get; set; }
    /// <summary>
    /// Taken from the journal date rather than an invoice column. PrintQuery returns the same date
    /// as 'dd/mm/yyyy' text.
    /// </summary>
    public DateTime InvoiceDate { get; set; }
    /// <summary>
    /// GetQuery reads it unchanged from the invoice row, while PrintQuery returns it as
    /// 'dd/mm/yyyy' text rather than a timestamp.
    /// </summary>
    public DateTime DueDate { get; set; }
    /// <summary>
    /// Read from the stage row joined on StageId.
    /// </summary>
    public string StageName { get; set; }
    /// <summary>
    /// Both queries inner-join the stage and then its stage status, so an invoice is returned only
    /// when its stage exists and that stage has a status row.
    /// </summary>
    public long StageId { get; set; }
    public string StageShortCode { get; set; }
    /// <summary>
    /// Read from the stage's colorcode column.
    /// </summary>
    public string StageColorCode { get; set; }
    /// <summary>
    /// Not an invoice column: the listing query takes the stage status's refstatusid, coalesced to
    /// 0, so a stage status with no reference id reads 0.
    /// </summary>
    public int InvoiceStatusId { get; set; }
    /// <summary>
    /// Read from the journal row, as are BranchId, SeriesId, CurrencyId and the Ref fields.
    /// </summary>
    public int IntegerPart { get; set; }
    /// <summary>
    /// GetQuery reads this from the journal, but PrintQuery joins bank and company details on the
    /// invoice's own branchid column, so the two queries use different sources for the branch.
    /// </summary>
    public long BranchId { get; set; }
    public long BillingToAddressId { get; set; }
    /// <summary>
    /// The queries select no charge rows, so this list is null after a load unless filled
    /// separately.
    /// </summary>
    public List<InvoiceCharge> InvoiceCharges { get; set; }
    /// <summary>
    /// Coalesced to '' in GetQuery, so it is never null there; PrintQuery returns the raw column,
    /// which can be null.
    /// </summary>
    public String SystemNotes { get; set; }
    /// <summary>
    /// Kept as a raw number. GetQuery's grossamount column treats 6 and 7 (DebitNote and
    /// CreditNote) differently from every other type.
    /// </summary>
    public int InvoiceTypeId { get; set; }
    public Galmelio.Transact.Invoices.Enums.InvoiceType InvoiceType { get; set; }
    public Galmelio.Transact.Invoices.Enums.InvoiceMode InvoiceMode { get; set; }
    public Galmelio.Transact.Invoices.Enums.InvoiceStatus InvoiceStatus { get; set; }
    /// <summary>
    /// Per-item tax allocation rows. The queries here never fill this list, so it stays null unless
    /// set elsewhere.
    /// </summary>
    public List<InvoiceTaxAlloc> InvItemTaxAdjustments { get; set; }
    /// <summary>
    /// Comes from a left join on the invoice types table, so it is null when the type id has no row
    /// there.
    /// </summary>
    public String InvoiceTypeName { get; set; }
    public String AdditionalInfo { get; set; }
    /// <summary>
    /// The listing query has no deliveredDate column, so this keeps DateTime.MinValue after a load.
    /// </summary>
    public DateTime DeliveredDate { get; set; }
    /// <summary>
    /// Added, with TaxAdjustment, into the tax-inclusive gross for debit and credit notes in
    /// GetQuery, and into the amount-in-words totals in PrintQuery, which also returns it truncated
    /// to the roundoff scale.
    /// </summary>
    public decimal Adjustment { get; set; }
    public decimal AssessableAdjustment { get; set; }
    public List<InvoiceItem> InvoiceItems { get; set; }
    /// <summary>
    /// Coalesced to 0 in GetQuery, so a null counts as zero. PrintQuery's totalamountwithouttcs is
    /// assessable plus tax plus this, rounded; for example 1000 + 180 + 0.5 gives 1180.50.
    /// </summary>
    public decimal TaxAdjustment { get; set; }
    /// <summary>
    /// Bound from the additionaldiscountvalue column, which the listing query aliases to this exact
    /// name.
    /// </summary>
    public decimal AddlDiscountValue { get; set; }
    /// <summary>
    /// Chooses the grossamount formula in GetQuery. For ordinary types a tax-inclusive invoice adds
    /// TaxAmount to assessable plus discount, while an exclusive one uses only assessable plus
    /// discount.
    /// </summary>
    public Boolean IsTaxInclusive { get; set; }
    /// <summary>
    /// Zero means no org contact. The contactname column then takes the organization's name, and
    /// customercin takes the organization's CIN.
    /// </summary>
    public long OrgContactId { get; set; }
    /// <summary>
    /// Read through the org-contacts left join, so it is null when OrgContactId is 0 or matches no
    /// row.
    /// </summary>
    public String OrgContactName { get; set; }
    public String SpocAliasName { get; set; }
    /// <summary>
    /// Selected twice in the listing query, as contactid and as organization.contactid AS
    /// organizationid. The organization join is inner, so both hold the same id, and an invoice
    /// without a matching contact is not listed.
    /// </summary>
    public long OrganizationId { get; set; }
    public String OrganizationName { get; set; }
    /// <summary>
    /// Bill-from is left-joined in both queries. If it matches no address, PrintQuery's state
    /// comparison with bill-to yields null, so sgst, cgst and igst all come back null.
    /// </summary>
    public long BillFromAddressId { get; set; }
    public long BillToAddressId { get; set; }
    /// <summary>
    /// PrintQuery reads the default contact point of the ship-to address for the shipto_spoc name
    /// and its phone.
    /// </summary>
    public long ShipToAddressId { get; set; }
    public long ShipFromAddressId { get; set; }
    /// <summary>
    /// Both queries inner-join this to a contact row, so an invoice whose salesperson id has no
    /// contact is missing from both the listing and the print results.
    /// </summary>
    public long SalesPersonId { get; set; }
    /// <summary>
    /// The listing query takes the salesperson's contact name and falls back to the alias name only
    /// when the contact name is null. PrintQuery's salespersonname has no such fallback.
    /// </summary>
    public String SalesPersonName { get; set; }
    public long PaymentTermItemId { get; set; }
    public String Vat47No { get; set; }
    /// <summary>
    /// PrintQuery uses this to read both the payment term name and its terms text, and GetQuery
    /// reads only the name.
    /// </summary>
    public long PaymentTermId { get; set; }
    public bool overdueinvoice { get; set; }
    /// <summary>
    /// Null when PaymentTermId matches no payment term row, since the join is a left join.
    /// </summary>
    public String PaymentTermName { get; set; }
    /// <summary>
    /// Taken from the linked order, and 0 when the invoice has no order.
    /// </summary>
    public long InvoiceScheduleId { get; set; }
    public String InvoiceScheduleName { get; set; }
    /// <summary>
    /// Inner-joined to the line of business in both queries, so an invoice whose lob id has no row
    /// is not returned.
    /// </summary>
    public long LobId { get; set; }
    public String LobName { get; set; }
    /// <summary>
    /// Read from the line of business shortcode column, aliased lobshortcode.
    /// </summary>
    public String LobShortCode { get; set; }
    /// <summary>
    /// Base of GetQuery's grossamount and PrintQuery's totals. For example, an exclusive invoice
    /// with assessable 1000 and discount 100 has a grossamount of 1100.
    /// </summary>
    public decimal AssessableAmount { get; set; }
    /// <summary>
    /// Read from the journal. PrintQuery uses it to pick the currency short code, and falls back to
    /// the company contact's currency when this id gives no short code.
    /// </summary>
    public long CurrencyId { get; set; }
    public decimal ExchangeRate { get; set; }
    public int InvoiceModeId { get; set; }
    public string DeliveryNote { get; set; }
    public long ContactPointId { get; set; }
    public DateTime IssueDate { get; set; }
    public bool IncludeInCampaign { get; set; }
    public String CFormNo { get; set; }
    public DateTime CFormDate { get; set; }
    /// <summary>
    /// Orders are left-joined on this id. When the invoice has no order, the order columns come
    /// back as their coalesced defaults (0, false or DateTime.MinValue), or as null where they are
    /// not coalesced.
    /// </summary>
    public long OrderId { get; set; }
    public decimal ConsumedWallet { get; set; }
    /// <summary>
    /// Coalesced to 0 from the journal allocation row. The allocation join matches on journal id
    /// alone, so a journal with more than one allocation row gives one listing row per allocation.
    /// </summary>
    public decimal AdjustedAmount { get; set; }
    /// <summary>
    /// The listing's dueamount column subtracts this from the journal total. For example, a total
    /// of 1180 with 500 paid gives a due amount of 680.
    /// </summary>
    public decimal PaidAmount { get; set; }
    /// <summary>
    /// GetQuery reads this from the journal allocation, coalesced to 0, while PrintQuery reads the
    /// invoice's own clearanceamount column.
    /// </summary>
    public decimal ClearanceAmount { get; set; }
    public int JournalTypeId { get; set; }
    /// <summary>
    /// PrintQuery compares this, as text, with an offer's versionguid to fetch the campaign
    /// description and dates.
    /// </summary>
    public string RefId { get; set; }
    /// <summary>
    /// The journal's refno. PrintQuery returns the linked order's refno separately as orderrefno.
    /// </summary>
    public string RefNo { get; set; }
    public string JournalNo { get; set; }
    /// <summary>
    /// Read from the journal. SeriesName comes from a left join, so it is null when this id has no
    /// series row.
    /// </summary>
    public long SeriesId { get; set; }
    public string SeriesName { get; set; }
    /// <summary>
    /// The listing query casts the journal total to numeric(18, roundoff), which rounds the value:
    /// at a scale of 2, 1180.456 becomes 1180.46.
    /// </summary>
    public decimal TotalAmount { get; set; }
    public List<JournalAlloc> JournalAlloc { get; set; }
    /// <summary>
    /// PrintQuery returns this as 'dd/mm/yyyy' text.
    /// </summary>
    public DateTime RefDate { get; set; }
    public long JournalId { get; set; }
    /// <summary>
    /// Added to AssessableAmount in every grossamount branch except tax-inclusive debit and credit
    /// notes.
    /// </summary>
    public decimal DiscountAmount { get; set; }
    /// <summary>
    /// For tax-inclusive debit and credit notes, the gross is assessable minus this, plus
    /// AfterTaxExpense, Adjustment and TaxAdjustment. For example, 1000 − 50 + 20 + 0.40 + 0 gives
    /// 970.40.
    /// </summary>
    public decimal AfterTaxDiscount { get; set; }
    public decimal AfterTaxExpense { get; set; }
    public decimal ExpenseAmount { get; set; }
    /// <summary>
    /// When bill-from and bill-to share a state, sgst and cgst are each this tax halved and
    /// truncated, so 100.05 at scale 2 gives 50.02 each; otherwise igst carries the whole tax.
    /// </summary>
    public decimal TaxAmount { get; set; }
    /// <summary>
    /// Coalesced to '0001-01-01 00:00:00', which equals DateTime.MinValue, when there is no linked
    /// order.
    /// </summary>
    public DateTime OrderDate { get; set; }
    /// <summary>
    /// Zero means no template chosen. In print, a missing template falls back to the company image.
    /// </summary>
    public long TemplateId { get; set; } = 0;
    /// <summary>
    /// Reads false rather than null when there is no linked order, because the order column is
    /// coalesced.
    /// </summary>
    public bool CFormNoRequired { get; set; }
    public long RefInvoiceId { get; set; }
    /// <summary>
    /// The delivery challan join compares this id with the challan's dcid cast to numeric.
    /// </summary>
    public long DcId { get; set; }
    /// <summary>
    /// Reads 'NA' when the invoice has no matching delivery challan row.
    /// </summary>
    public String DcNo { get; set; }
    public bool IsSeperateExcise { get; set; }
    public bool AutoAdjustment { get; set; }
    public decimal ExciseTotal { get; set; }
    /// <summary>
    /// Taken from the linked order. It is null when there is none, since this column is not
    /// coalesced.
    /// </summary>
    public String OrderNo { get; set; }
    public bool IsSeperateDiscountAccount { get; set; }
    public int InventoryApplyType { get; set; }
    public string RemoteId { get; set; }
    /// <summary>
    /// Both queries turn this into paymentmethodname: 1 gives 'Cash', 4 gives 'Card', and any other
    /// value, including 0, gives 'Credit'.
    /// </summary>
    public int PaymentMethodId { get; set; }
    public int JournalStatusId { get; set; }
    /// <summary>
    /// The stage status name, read through the invoice's stage rather than from a status column on
    /// the invoice.
    /// </summary>
    public string InvoiceStatusName { get; set; }
    public string Notes { get; set; }
    /// <summary>
    /// In GetQuery this is the invoice's own waybillno. PrintQuery's waybillno is the challan's, or
    /// 'NA' when missing, and its ewaybillno takes the invoice value first and the e-way bill row's
    /// number second.
    /// </summary>
    public string WayBillNo { get; set; }
    public string ApproxDistance { get; set; }
    /// <summary>
    /// The way-bill dates are held as strings, so any date parsing happens in the caller.
    /// </summary>
    public string WayBillDate { get; set; }
    public string WayBillValidDate { get; set; }
    public string QRCodeImage { get; set; }
    public bool HideBomItems { get; set; }
    public decimal UnitPrice { get; set; }
    /// <summary>
    /// When OrgContactId is 0 this takes the organization's name, otherwise the org contact's name,
    /// which is null if that contact row is missing.
    /// </summary>
    public String ContactName { get; set; }
    public long AdjustmentAccountId { get; set; }
    /// <summary>
    /// Ledger name for AdjustmentAccountId, read through a left join, so it is null when no ledger
    /// matches.
    /// </summary>
    public String AdjustmentAccountName { get; set; }
    public bool AutoDc { get; set; }
    /// <summary>
    /// Each address-name column uses the address alias when it is non-empty and the address name
    /// otherwise. An address named 'Main' with an alias of '' or null yields 'Main'.
    /// </summary>
    public String BillFromAddressName { get; set; }
    public String BillToAddressName { get; set; }
    public String ShipFromAddressName { get; set; }
    public String ShipToAddressName { get; set; }
    public bool TcsApplied { get; set; }
    /// <summary>
    /// PrintQuery returns tcsamount unrounded but rounds tdsamount to the roundoff scale.
    /// </summary>
    public decimal TcsAmount { get; set; }
    public decimal TcsAdjustment { get; set; }
    public decimal TcsTaxRate { get; set; }
    /// <summary>
    /// PrintQuery looks up the tax code name for this id as tcstaxcode, which is null when no tax
    /// code matches.
    /// </summary>
    public long TcsTaxCodeId { get; set; }
    public long TcsTaxCodeAccountId { get; set; }
    /// <summary>
    /// Inner-joined to the installed apps table, so an invoice without a matching app is not
    /// listed. UpdateInvoiceTargetActionProvider reads this value to choose target providers.
    /// </summary>
    public long InstalledAppId { get; set; }
    /// <summary>
    /// Id list for batch deletion. The queries never load it.
    /// </summary>
    public long[] DeletedInvoiceId { get; set; }
    /// <summary>
    /// Read from the invoice's own gstno column, separate from the bill-to and bill-from GSTINs
    /// looked up through the addresses.
    /// </summary>
    public String GSTNo { get; set; }
    public bool ExcludeFromCampaign { get; set; }
    /// <summary>
    /// Coalesced to 0 from the journal allocation, so an invoice with no allocation row reads 0.
    /// </summary>
    public int AllocTypeId { get; set; }
    /// <summary>
    /// Built from the e-invoice status id: 1 gives 'Active', 2 gives 'Cancelled', and anything
    /// else, including no e-invoice row, gives 'NA'. PrintQuery's column uses the text 'null' in
    /// place of 'NA'.
    /// </summary>
    public String EInvoiceStatus { get; set; }
    /// <summary>
    /// IRN, AckNo and SignedInvoice come from a left-joined e-invoice row and are null when the
    /// invoice has none.
    /// </summary>
    public String IRN { get; set; }
    public String SignedInvoice { get; set; }
    public String AckNo { get; set; }
    /// <summary>
    /// AckDt is the timestamp and AckDate is its preformatted text. GetQuery fills both from the
    /// same acknowledgement time.
    /// </summary>
    public DateTime AckDt { get; set; }
    public string AckDate { get; set; }
    /// <summary>
    /// Takes the invoice's own cancel date first and falls back to the e-invoice cancel date.
    /// </summary>
    public DateTime CancelDate { get; set; }
    public String SeriesNo { get; set; }
    /// <summary>
    /// Zip codes come straight from each address row and are null when the address id matches no
    /// row.
    /// </summary>
    public String BillFromZipCode { get; set; }
    public String BillToZipCode { get; set; }
    public String ShipToZipCode { get; set; }
    public String ShipFromZipCode { get; set; }
    public int GSTInvoiceTypeId { get; set; }
    /// <summary>
    /// Only PrintQuery has an invoicetime column, the time-of-day part of the journal date.
    /// GetQuery has no such column.
    /// </summary>
    public string InvoiceTime { get; set; }
    public bool TdsApplied { get; set; }
    public decimal TdsAmount { get; set; }
    public decimal TdsTaxRate { get; set; }
    public long TdsTaxCodeId { get; set; }
    public bool IsOfferChargeApplied { get; set; }
    public bool IssystemLock { get; set; }
    public String SignedPath { get; set; }
    /// <summary>
    /// Coalesced to 0 when there is no e-invoice row.
    /// </summary>
    public int EInvoiceStatusId { get; set; }
    /// <summary>
    /// Coalesced to 0 when there is no e-way bill row.
    /// </summary>
    public int EwaybillStatusId { get; set; }
    /// <summary>
    /// Only PrintQuery returns ewaybillcancelleddate, taken from the e-way bill row.
    /// </summary>
    public String EwaybillCancelledDate { get; set; }
    /// <summary>
    /// Reads 'Un Registered' when the bill-to GSTIN detail is missing or empty. GetQuery checks
    /// nothing else, while PrintQuery's billto_gstno also gives 'Un Registered' when the journal
    /// date falls outside the GSTIN's valid-from and valid-to dates.
    /// </summary>
    public string BillToGstNo { get; set; }
    /// <summary>
    /// Reads 'Un Registered' when the bill-from GSTIN is missing or empty. PrintQuery's
    /// billfrom_gstno applies the same rule without any date check.
    /// </summary>
    public string BillFromGstNo { get; set; }
    /// <summary>
    /// PointsBalance, RedemptionPoints and RedemptionPercentage are read from the invoice row and
    /// copied back by ToRequest.
    /// </summary>
    public decimal PointsBalance { get; set; }
    public decimal RedemptionPoints { get; set; }
    public decimal RedemptionPercentage { get; set; }
    /// <summary>
    /// Coalesced to '', so it is never null in the listing.
    /// </summary>
    public string Organizationglobalcin { get; set; }
    /// <summary>
    /// Left-joined on the invoice's tenantid, so it is null when no tenant row matches.
    /// </summary>
    public string TenantName { get; set; }
    /// <summary>
    /// City, district and state are chained left joins from the bill-to address, so a missing city
    /// also leaves the district and state names null.
    /// </summary>
    public string BillTo_AddressLine1 { get; set; }
    public string BillTo_AddressLine2 { get; set; }
    public string BillTo_CityName { get; set; }
    public string BillTo_StateName { get; set; }
    /// <summary>
    /// Segment is the tag name for SegmentId, and SubSegment the tag name for SubSegmentId. Each is
    /// null when its id has no tag.
    /// </summary>
    public string Segment { get; set; }
    public string SubSegment { get; set; }
    public long SegmentId { get; set; }
    public long SubSegmentId { get; set; }
    /// <summary>
    /// Coalesced to DateTime.MinValue when the invoice has no delivery challan row.
    /// </summary>
    public DateTime DeliveryChallanDate { get; set; }
    public bool IsOverrideTaxClassification { get; set; }
    /// <summary>
    /// `new` hides the base member, so the view name is only seen when the object is accessed as
    /// Invoice. Code holding a BaseInfo reference reads the base value instead.
    /// </summary>
    public new string __TableName
    {
        get => "vw_GalmelioTransact_InvoiceInfo";
    }
    /// <summary>
    /// The default order is by newest id first, descending.
    /// </summary>
    public SortList GetDefaultSort()
    {
        // nameof ties the sort key to the property name, so renaming InvoiceId also renames the
        // sort column.
        return new SortList()
        {
            new Sort(nameof(InvoiceId), SortOrder.Descending)
        };
    }
    /// <summary>
    /// Copies a loaded invoice into a request object. info.Result must be non-null, or every member
    /// access throws. AutoAdjustment is always set to true and IsAutoInvoice to false, whatever the
    /// stored record holds. InvoiceType is cast straight from InvoiceTypeId, so an id with no
    /// matching enum member still yields an unnamed enum value rather than an error.
    /// </summary>
    public Requests.Invoice ToRequest(SelectResponse<Invoice> info)
    {
        // Only the members listed here are set. ShipToAddressId, ShipFromAddressId, InstalledAppId
        // and the address names are not copied into the request.
        return new Galmelio.Transact.Invoices.Requests.Invoice
        {
            InvoiceId = info.Result.InvoiceId,
            InvoiceNo = info.Result.InvoiceNo,
            InvoiceDate = info.Result.InvoiceDate,
            DueDate = info.Result.DueDate,
            StageId = info.Result.StageId,
            SystemNotes = info.Result.SystemNotes,
            InvoiceTypeId = info.Result.InvoiceTypeId,
            AdditionalInfo = info.Result.AdditionalInfo,
            DeliveredDate = info.Result.DeliveredDate,
            Adjustment = info.Result.Adjustment,
            AddlDiscountValue = info.Result.AddlDiscountValue,
            IsTaxInclusive = info.Result.IsTaxInclusive,
            OrgContactId = info.Result.OrgContactId,
            OrgContactName = info.Result.OrgContactName,
            OrganizationId = info.Result.OrganizationId,
            OrganizationName = info.Result.OrganizationName,
            BillFromAddressId = info.Result.BillFromAddressId,
            BillToAddressId = info.Result.BillToAddressId,
            SalesPersonId = info.Result.SalesPersonId,
            PaymentTermItemId = info.Result.PaymentTermItemId,
            LobId = info.Result.LobId,
            AssessableAmount = info.Result.AssessableAmount,
            CurrencyId = info.Result.CurrencyId,
            ExchangeRate = info.Result.ExchangeRate,
            InvoiceModeId = info.Result.InvoiceModeId,
            DeliveryNote = info.Result.DeliveryNote,
            Vat47No = info.Result.Vat47No,
            IssueDate = info.Result.IssueDate,
            IncludeInCampaign = info.Result.IncludeInCampaign,
            CFormNo = info.Result.CFormNo,
            CFormDate = info.Result.CFormDate,
            OrderId = info.Result.OrderId,
            ConsumedWallet = info.Result.ConsumedWallet,
            PaidAmount = info.Result.PaidAmount,
            ClearanceAmount = info.Result.ClearanceAmount,
            InvoiceStatusId = info.Result.InvoiceStatusId,
            TemplateId = info.Result.TemplateId,
            AssessableAdjustment = info.Result.AssessableAdjustment,
            TaxAdjustment = info.Result.TaxAdjustment,
            AfterTaxDiscount = info.Result.AfterTaxDiscount,
            AfterTaxExpense = info.Result.AfterTaxExpense,
            DiscountAmount = info.Result.DiscountAmount,
            TaxAmount = info.Result.TaxAmount,
            IsSeperateExcise = info.Result.IsSeperateExcise,
            ExciseTotal = info.Result.ExciseTotal,
            IsSeperateDiscountAccount = info.Result.IsSeperateDiscountAccount,
            DcId = info.Result.DcId,
            ExpenseAmount = info.Result.ExpenseAmount,
            InventoryApplyType = info.Result.InventoryApplyType,
            BranchId = info.Result.BranchId,
            PaymentMethodId = info.Result.PaymentMethodId,
            AutoAdjustment = true,
            InvoiceType = (Galmelio.Transact.Invoices.Enums.InvoiceType)info.Result.InvoiceTypeId,
            IsAutoInvoice = false,
            Notes = info.Result.Notes,
            TotalAmount = info.Result.TotalAmount,
            RefId = info.Result.RefId,
            RefDate = info.Result.RefDate,
            SignedPath = info.Result.SignedPath,
            AdjustmentAccountId = info.Result.AdjustmentAccountId,
            PaymentTermId = info.Result.PaymentTermId,
            RefNo = info.Result.RefNo,
            PointsBalance = info.Result.PointsBalance,
            RedemptionPercentage = info.Result.RedemptionPercentage,
            RedemptionPoints = info.Result.RedemptionPoints
        };
    }
    /// <summary>
    /// Builds the listing query behind the invoice view. Each column alias must match a property
    /// name, compared case-insensitively, for the result to bind, so renaming an alias silently
    /// leaves that property at its default.
    /// </summary>
    public override Select GetQuery(SelectRequest srequest)
    {
        // The tenant's "roundoff" setting gives the decimal scale used in every numeric(18,n),
        // round and trunc below. A value of 0 is treated as unset and falls back to 2. For
        // example, a setting of 3 casts totals as numeric(18,3).
        int roundOff = srequest.Identity.GetSetting<int>("roundoff");
        // Only an exact 0 is replaced. Any other value, including a negative one, is used as the
        // scale unchanged.
        roundOff = roundOff == 0 ? 2 : roundOff;
        // Some aliases carry logic: grossamount picks one of four formulas by invoice type and
        // IsTaxInclusive, and dueamount is the unrounded journal total less PaidAmount. For
        // example, a Sales invoice (type 1), tax inclusive, with assessable 1000, discount 100 and
        // tax 180 gets a grossamount of 1280.
        string[] columns = {
            "galmeliotransact_invoices.invoiceid",
            "galmeliotransact_invoices.invoiceid AS pk_id",
            "galmeliotransact_invoices.duedate",
            "COALESCE(galmeliotransact_invoices.systemnotes,'') as systemnotes",
            "galmeliotransact_invoices.invoicetypeid",
            "galmeliotransact_invoices.additionalinfo",
            "galmeliotransact_invoices.adjustment",
            "galmeliotransact_invoices.istaxinclusive",
            "galmeliotransact_invoices.billfromaddressid",
            "galmeliotransact_invoices.billtoaddressid",
            "galmeliotransact_invoices.salespersonid",
            "galmeliotransact_invoices.paymenttermitemid",
            "galmeliotransact_invoices.assessableamount",
            "galmeliotransact_journals.currencyid",
            "galmeliotransact_invoices.exchangerate",
            "galmeliotransact_invoices.invoicemodeid",
            "galmeliotransact_invoices.issuedate",
            "galmeliotransact_invoices.includeincampaign",
            "galmeliotransact_invoices.cformno",
            "galmeliotransact_invoices.orderid",
            "galmeliotransact_invoices.consumedwallet",
            "galmeliotransact_invoices.paidamount",
            "COALESCE(galmeliotransact_journalallocs.clearanceamount, 0::numeric) AS clearanceamount",
            "galmeliotransact_journals.journaldate AS invoicedate",
            "galmeliotransact_journals.journaltypeid",
            "galmeliotransact_journals.refid",
            "galmeliotransact_journals.refno",
            "galmeliotransact_journals.journalno AS invoiceno",
            "galmeliotransact_journals.integerpart",
            "galmeliotransact_journals.refdate",
            "galmeliocmn_lobs.lobname",
            "galmeliocmn_lobs.shortcode AS lobshortcode",
            "orgcontact.contactname AS orgcontactname",
            "COALESCE(salesperson.contactname, salesperson.aliasname) AS salespersonname",
            "galmeliotransact_invoices.discountamount",
            "galmeliotransact_invoices.expenseamount",
            "galmeliotransact_invoices.taxamount",
            "galmeliotransact_invoices.versionguid",
            "galmeliocmn_lobs.tenantid",
            "COALESCE(galmeliotransact_orders.orderdate, '0001-01-01 00:00:00'::timestamp without time zone) AS orderdate",
            "galmeliotransact_invoices.dcid",
            "galmeliotransact_invoices.templateid",
            "galmeliotransact_invoices.cformdate",
            "COALESCE(galmeliotransact_orders.cformnorequired, false) AS cformnorequired",
            "galmeliotransact_invoices.assessableadjustment",
            "COALESCE(galmeliotransact_invoices.taxadjustment,0) as taxadjustment",
            "galmeliotransact_paymentterms_1.paymenttermname",
            "COALESCE(galmeliotransact_orders.invoicescheduleid, 0::bigint) AS invoicescheduleid",
            "galmeliotransact_invoices.aftertaxdiscount",
            "galmeliotransact_invoices.aftertaxexpense",
            "galmeliotransact_invoices.shiptoaddressid",
            "galmeliotransact_journals.totalamount::numeric(18," + roundOff.ToString() + ") AS totalamount",
            "galmeliotransact_invoices.refinvoiceid",
            "galmeliotransact_invoices.isseperateexcise",
            "galmeliotransact_invoices.excisetotal",
            "galmeliotransact_journals.seriesid",
            "galmeliotransact_invoices.isseperatediscountaccount",
            "galmeliotransact_invoices.inventoryapplytype",
            "galmeliotransact_orders.orderno",
            "galmeliotransact_invoices.paymentmethodid",
            "COALESCE(galmeliotransact_journalallocs.alloctypeid,0) as alloctypeid",
            "galmeliotransact_journals.branchid",
            "galmeliotransact_invoices.orgcontactid",
            "galmeliotransact_invoices.lobid",
            "COALESCE(galmeliotransact_orders.orgcontactid, 0::bigint) AS order_spocid",
            "galmeliotransact_journalallocs.credit",
            "COALESCE(galmeliotransact_journalallocs.adjustedamount,0) as adjustedamount",
            "case when galmeliotransact_invoices.orgcontactid=0 then organization.contactname else orgcontact.contactname end as contactname",
            "galmeliotransact_invoices.statusid",
            "galmeliotransact_invoices.createddate",
            "galmeliotransact_invoices.createdby",
            "galmeliotransact_invoices.lastupdateddate",
            "galmeliotransact_invoices.lastupdatedby",
            "galmeliotransact_invoices.latid",
            "galmeliotransact_invoices.lngid",
            "galmeliotransact_invoices.sourceid",
            "galmeliotransact_invoices.ownerid",
            "galmeliotransact_invoices.remoteid",
            "galmeliotransact_invoices.stageid",
            "unibase_stagestatus.stagestatusname AS invoicestatusname",
            "COALESCE(unibase_stagestatus.refstatusid, 0) AS invoicestatusid",
            "unibase_stages.colorcode AS stagecolorcode",
            "unibase_stages.shortcode AS stageshortcod",
            "unibase_stages.stagename",
            "galmeliotransact_invoices.waybillno",
            "salesperson.cin",
            "case when galmeliotransact_invoices.orgcontactid=0 then organization.cin else orgcontact.cin end as customercin",
            "galmeliotransact_invoices.isobinvoice",
            "galmeliotransact_invoices.shipfromaddressid",
            "CASE WHEN galmeliotransact_invoices.invoicetypeid = 6 OR galmeliotransact_invoices.invoicetypeid = 7 THEN CASE WHEN galmeliotransact_invoices.istaxinclusive = true THEN (galmeliotransact_invoices.assessableamount - galmeliotransact_invoices.aftertaxdiscount + galmeliotransact_invoices.aftertaxexpense + galmeliotransact_invoices.adjustment + COALESCE(galmeliotransact_invoices.taxadjustment,0)::numeric)::numeric(18," + roundOff.ToString() + ") ELSE (galmeliotransact_invoices.assessableamount + galmeliotransact_invoices.discountamount)::numeric(18," + roundOff.ToString() + ") END ELSE CASE WHEN galmeliotransact_invoices.istaxinclusive = true THEN (galmeliotransact_invoices.assessableamount + galmeliotransact_invoices.discountamount + galmeliotransact_invoices.taxamount)::numeric(18," + roundOff.ToString() + ") ELSE (galmeliotransact_invoices.assessableamount + galmeliotransact_invoices.discountamount)::numeric(18," + roundOff.ToString() + ") END END AS grossamount",
            "CASE WHEN galmeliotransact_invoices.paymentmethodid = 1 THEN 'Cash'::text WHEN galmeliotransact_invoices.paymentmethodid = 4 THEN 'Card'::text ELSE 'Credit'::text END AS paymentmethodname",
            "galmeliotransact_invoices.organizationid AS contactid",
            "galmeliotransact_invoices.paymenttermid",
            "galmeliotransact_invoices.installedappid",
            "galmeliotransact_invoices.adjustmentaccountid",
            "galmeliotransact_ledgers.ledgername AS adjustmentaccountname",
            "galmeliotransact_invoices.autodc",
            "COALESCE(galmeliotransact_orders.installedappid, 0::bigint) AS orderinstalledappid",
            "unibase_installedapps.apptitle",
            "galmeliotransact_invoices.autoadjustment",
            "organization.contactname AS organizationname",
            "organization.contactid AS organizationid",
            "unibase_series.seriesname",
            "galmeliotransact_journals.totalamount - galmeliotransact_invoices.paidamount AS dueamount",
            "CASE WHEN COALESCE(galmeliocrm_contactaddress.aliasname, ''::character varying)::text = ''::text THEN galmeliocrm_contactaddress.addressname ELSE galmeliocrm_contactaddress.aliasname END as branchname",
            "CASE WHEN COALESCE(billto.aliasname, ''::character varying)::text = ''::text THEN billto.addressname ELSE billto.aliasname END AS billtoaddressname",
            "billto.addressline1 AS billto_addressline1",
            "billto.addressline2 AS billto_addressline2",
            "billtocities.cityname AS billto_cityname",
            "billtostates.statename AS billto_statename",
            "CASE WHEN COALESCE(billfrom.aliasname, ''::character varying)::text = ''::text THEN billfrom.addressname ELSE billfrom.aliasname END AS billfromaddressname",
            "billfrom.zipcode as billfromzipcode",
            "billto.zipcode as billtozipcode",
            "CASE WHEN COALESCE(shipfrom.aliasname, ''::character varying)::text = ''::text THEN shipfrom.addressname ELSE shipfrom.aliasname END AS shipfromaddressname",
            "CASE WHEN COALESCE(shipto.aliasname, ''::character varying)::text = ''::text THEN shipto.addressname " +
            " ELSE shipto.aliasname END AS shiptoaddressname",
            "invoicetypes.invoicetypename",
            "COALESCE(galmeliotransact_dcs.dcno, 'NA'::character varying) AS dcno",
            "galmeliotransact_invoices.tcsapplied",
            "galmeliotransact_invoices.tcsamount",
            "galmeliotransact_invoices.tcsadjustment",
            "galmeliotransact_invoices.tcstaxrate",
            "galmeliotransact_invoices.tcstaxcodeid",
            "galmeliotransact_invoices.gstno",
            "galmeliotransact_invoices.excludefromcampaign",
            "galmeliotransact_invoices.tdsapplied",
            "galmeliotransact_invoices.tdsamount",
            "galmeliotransact_invoices.tdstaxrate",
            "galmeliotransact_invoices.tdstaxcodeid",
            "galmeliotransact_invoices.issystemlock",
            "galmeliotransact_invoices.isofferchargeapplied",
            "galmeliotransact_invoices.signedpath",
            "galmeliotransact_invoices.gstinvoicetypeid",
            "galmeliotransact_invoices.isoverridetaxclassification",
            "galmeliotransact_einvoice.irn",
            "galmeliotransact_einvoice.ackno",
            "coalesce(galmeliotransact_invoices.canceldate,galmeliotransact_einvoice.canceldate::timestamp without time zone) as canceldate",
            "galmeliotransact_einvoice.signedinvoice",
            "galmeliotransact_einvoice.signedqrcode",
            "case when coalesce(galmeliotransact_einvoice.einvoicestatusid,'0'::int)=1 then 'Active' when coalesce(galmeliotransact_einvoice.einvoicestatusid,'0'::int)=2 then 'Cancelled' else 'NA' end as einvoicestatus",
            "COALESCE(galmeliotransact_invoices.ackdt,galmeliotransact_einvoice.ackdt::timestamp without time zone) as ackdt",
            "coalesce(galmeliotransact_einvoice.einvoicestatusid,0::int) as einvoicestatusid",
            "to_char(galmeliotransact_einvoice.ackdt, 'dd/mm/yyyy HH:MI:SS AM'::text) AS ackdate",
            "coalesce(galmeliotransact_ewaybill.statusid,0) as ewaybillstatusid",
            "shipfrom.zipcode as shipfromzipcode",
            "shipto.zipcode as shiptozipcode",
            "CASE WHEN COALESCE(billtogst.gstinno, ''::character varying)::text = ''::text THEN 'Un Registered'::character varying ELSE billtogst.gstinno END AS billtogstno",
            "CASE WHEN COALESCE(billfromgst.gstinno, ''::character varying)::text = ''::text THEN 'Un Registered'::character varying ELSE billfromgst.gstinno END AS billfromgstno"
            , " COALESCE(organization.globalcin,'') AS organizationglobalcin",
            "coalesce(galmeliotransact_invoices.billfrom_gstno,'') as company_gstno",
            "galmeliotransact_invoices.pointsbalance",
            "galmeliotransact_invoices.redemptionpoints",
            "galmeliotransact_invoices.redemptionpercentage",
            "unibase_tenants.tenantname",
            "coalesce(tg.tagname) as subsegment",
            "coalesce(prtg.tagname) as segment",
            "galmeliotransact_invoices.segmentid",
            "galmeliotransact_invoices.subsegmentid",
            "galmeliotransact_invoices.additionaldiscountvalue as AddlDiscountValue",
            "COALESCE(galmeliotransact_dcs.dcdate, '0001-01-01 00:00:00'::timestamp without time zone) AS deliverychallandate"
        };
        // Journals are joined on journalid = invoiceid, so every listed invoice must have a
        // journal row with the same id. Inner joins also drop any invoice that lacks a matching
        // installed app, salesperson contact, line of business, stage, stage status or
        // organization contact.
        return new Select("galmeliotransact_invoices")
            .Columns(columns)
            .InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_invoices.invoiceid", "galmeliotransact_journals.journalid"))
            .InnerJoin("unibase_installedapps", Exp.EqColumns("unibase_installedapps.installedappid", "galmeliotransact_invoices.installedappid"))
            .InnerJoin("galmeliocrm_contacts salesperson", Exp.EqColumns("salesperson.contactid", "galmeliotransact_invoices.salespersonid"))
            .InnerJoin("galmeliocmn_lobs", Exp.EqColumns("galmeliotransact_invoices.lobid", "galmeliocmn_lobs.lobid"))
            .InnerJoin("unibase_stages", Exp.EqColumns("galmeliotransact_invoices.stageid", "unibase_stages.stageid"))
            .InnerJoin("unibase_stagestatus", Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid"))
            .LeftOuterJoin("unibase_series", Exp.EqColumns("unibase_series.seriesid", "galmeliotransact_journals.seriesid"))
            .LeftOuterJoin("galmeliocrm_contactaddress", Exp.EqColumns("galmeliotransact_journals.branchid", "galmeliocrm_contactaddress.contactaddressid"))
            .LeftOuterJoin("galmeliotransact_orders", Exp.EqColumns("galmeliotransact_invoices.orderid", "galmeliotransact_orders.orderid"))
            .InnerJoin("galmeliocrm_contacts organization", Exp.EqColumns("galmeliotransact_invoices.organizationid", "organization.contactid"))
            .LeftOuterJoin("galmeliocrm_orgcontacts",
            Exp.EqColumns("galmeliotransact_invoices.orgcontactid", "galmeliocrm_orgcontacts.orgcontactid"))
            .LeftOuterJoin("galmeliocrm_contacts orgcontact", Exp.EqColumns("galmeliocrm_orgcontacts.orgcontactid", "orgcontact.contactid"))
            .LeftOuterJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_invoices.adjustmentaccountid", "galmeliotransact_ledgers.ledgerid"))
            .LeftOuterJoin("galmeliotransact_journalallocs", Exp.EqColumns("galmeliotransact_journals.journalid", "galmeliotransact_journalallocs.journalid"))
            .LeftOuterJoin("galmeliotransact_paymentterms galmeliotransact_paymentterms_1", Exp.EqColumns("galmeliotransact_invoices.paymenttermid", "galmeliotransact_paymentterms_1.paymenttermid"))
            .LeftOuterJoin("galmeliotransact_invoicetypes invoicetypes", Exp.EqColumns("galmeliotransact_invoices.invoicetypeid", "invoicetypes" + ".invoicetypeid"))
            .LeftOuterJoin("galmeliocrm_contactaddress shipto", Exp.EqColumns("galmeliotransact_invoices.shiptoaddressid", "shipto" + ".contactaddressid"))
            .LeftOuterJoin("galmeliocrm_contactaddress shipfrom", Exp.EqColumns("galmeliotransact_invoices.shipfromaddressid", "shipfrom" + ".contactaddressid"))
            .LeftOuterJoin("galmeliocrm_contactaddress billto", Exp.EqColumns("galmeliotransact_invoices.billtoaddressid", "billto" + ".contactaddressid"))
            .LeftOuterJoin("galmeliocrm_contactaddress billfrom", Exp.EqColumns("galmeliotransact_invoices.billfromaddressid", "billfrom" + ".contactaddressid"))
            .LeftOuterJoin("galmeliotransact_dcs", Exp.EqColumns("galmeliotransact_invoices.dcid", "galmeliotransact_dcs.dcid" + "::numeric"))
            .LeftOuterJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliotransact_invoices.createdby", "galmeliocrm_contacts.contactid"))
            .LeftOuterJoin("galmeliotransact_einvoice", Exp.EqColumns("galmeliotransact_invoices.invoiceid", "galmeliotransact_einvoice.invoiceid"))
            .LeftOuterJoin("galmeliotransact_ewaybill", Exp.EqColumns("galmeliotransact_invoices.invoiceid", "galmeliotransact_ewaybill.invoiceid"))
            .LeftOuterJoin("galmeliocrm_gstinDetails billfromgst", Exp.EqColumns("billfrom.gstindetailid", "billfromgst" + ".gstindetailid"))
            .LeftOuterJoin("galmeliocrm_gstinDetails billtogst", Exp.EqColumns("billto.gstindetailid", "billtogst" + ".gstindetailid"))
            .LeftOuterJoin("unibase_tenants", Exp.EqColumns("unibase_tenants.tenantid", "galmeliotransact_invoices.tenantid"))
            .LeftOuterJoin("unibasecmn_tags tg", Exp.EqColumns("tg.tagid", "galmeliotransact_invoices.subsegmentid"))
            .LeftOuterJoin("unibasecmn_tags prtg", Exp.EqColumns("prtg.tagid", "galmeliotransact_invoices.segmentid"))
            .LeftOuterJoin("galmeliocrm_cities billtocities", Exp.EqColumns("billtocities.cityid", "billto" + ".cityid"))
            .LeftOuterJoin("galmeliocrm_districts billtodistricts", Exp.EqColumns("billtodistricts.districtid", "billtocities.districtid"))
            .LeftOuterJoin("galmeliocrm_states billtostates", Exp.EqColumns("billtostates.stateid", "billtodistricts.stateid"));
    }
    /// <summary>
    /// Builds the single wide row used by invoice print templates. Template field names depend on
    /// these aliases, including the irregular ones like expr1, dliverychallandate and campaindescr,
    /// so aliases should not be renamed without updating templates.
    /// </summary>
    public Select PrintQuery(SelectRequest srequest)
    {
        // The same roundoff rule as in GetQuery applies here: 0 means unset and becomes 2, so
        // amounts print with two decimals unless the tenant sets a scale.
        int roundOff = srequest.Identity.GetSetting<int>("roundoff");
        // The print columns mix trunc and round at this scale. trunc(10.129, 2) gives 10.12 while
        // round gives 10.13, so assessable, discount, gross and adjustment print truncated, while
        // the TDS amount, totalamountwithouttcs and the amounts in words are rounded.
        roundOff = roundOff == 0 ? 2 : roundOff;
        // Dates come out as 'dd/mm/yyyy' text via to_char, so callers get strings, not timestamps,
        // for these print fields. The state CASE columns split tax into SGST and CGST or IGST
        // according to whether bill-from and bill-to share a state id.
        string[] columns = {
            "COALESCE(tblspoc.contactname, tblspoc.aliasname) AS spocname",
                "tblorganization.contactname AS organizationname",
                "COALESCE(tblorganization.cin,'') AS organizationcin",
                "COALESCE(tblorganization.globalcin,'') AS organizationglobalcin",
                "tblbilltoaddress.addressname AS billto_addressname",
                "tblbilltoaddress.addressline1 AS billto_addressline1",
                "tblbilltoaddress.addressline2 AS billto_addressline2",
                "tblbilltoaddress.zipcode AS billto_zipcode",
                "tblbilltoaddress.aliasname AS billto_addressaliasname",
                "billtocities.cityname AS billto_cityname",
                "billtodistricts.districtname AS billto_districtname",
                "billtostates.statename AS billto_statename",
                "billtocountries.countryname AS billto_countryname",
                "tblshiptoaddress.addressname AS shipping_addressname",
                "tblshiptoaddress.addressline1 AS shipping_addressline1",
                "tblshiptoaddress.addressline2 AS shipping_addressline2",
                "tblshiptoaddress.zipcode AS shipping_zipcode",
                "tblshiptoaddress.aliasname AS shipping_addressaliasname",
                "COALESCE(shiptocities.cityname,'NA') AS shipping_cityname",
                "shiptodistricts.districtname AS shipping_districtname",
                "shiptostates.statename AS shipping_statename",
                "shiptocountries.countryname AS shipping_countryname",
                "tblshipfromaddress.addressname AS shipfrom_addressname",
                "tblshipfromaddress.addressline1 AS shipfrom_addressline1",
                "tblshipfromaddress.addressline2 AS shipfrom_addressline2",
                "tblshipfromaddress.zipcode AS shipfrom_zipcode",
                "tblshipfromaddress.aliasname AS shipfrom_addressaliasname",
                "shipfromcities.cityname AS shipfrom_cityname",
                "shipfromdistricts.districtname AS shipfrom_districtname",
                "shipfromstates.statename AS shipfrom_statename",
                "shipfromcountries.countryname AS shipfrom_countryname"
                , "galmeliotransact_invoices.invoiceid",
                "galmeliotransact_invoices.invoicetypeid",
                "to_char(galmeliotransact_invoices.duedate, 'dd/mm/yyyy'::text) AS duedate",
                "galmeliotransact_invoices.systemnotes",
                "galmeliotransact_invoices.tcsamount",
                "round(galmeliotransact_invoices.tdsamount," + roundOff.ToString() + ") as tdsamount",
                "trunc(galmeliotransact_invoices.adjustment, " + roundOff.ToString() + ") AS adjustment",
                "galmeliotransact_invoices.istaxinclusive",
                "galmeliotransact_invoices.billfromaddressid",
                "galmeliotransact_invoices.billtoaddressid",
                "galmeliotransact_invoices.gstinvoicetypeid",
                "galmeliotransact_invoices.paymenttermitemid",
                "trunc(galmeliotransact_invoices.assessableamount, " + roundOff.ToString() + ") AS assessableamount",
                "galmeliotransact_invoices.invoicemodeid",
                "trunc(galmeliotransact_invoices.discountamount, " + roundOff.ToString() + ") AS expr1",
                "trunc(galmeliotransact_invoices.assessableamount+galmeliotransact_invoices.discountamount, " + roundOff.ToString() + ") AS grossamount",
                "galmeliotransact_invoices.expenseamount",
                "galmeliotransact_invoices.taxamount",
                "galmeliotransact_invoices.templateid",
                "to_char(galmeliotransact_journals.journaldate, 'dd/mm/yyyy'::text) AS invoicedate", " cast(galmeliotransact_journals.journaldate::timestamp as time) as invoicetime",
                "galmeliotransact_journals.journalno AS invoiceno",
                "galmeliotransact_journals.refno",
                "to_char(galmeliotransact_journals.refdate, 'dd/mm/yyyy'::text) AS refdate",
                "galmeliotransact_journals.branchid",
                "tblbillfromaddress.addressname AS billfrom_addressname",
                "tblbillfromaddress.addressline1 AS billfrom_addressline1",
                "tblbillfromaddress.addressline2 AS billfrom_addressline2",
                "tblbillfromaddress.zipcode AS billfrom_zipcode",
                "billfromcities.cityname AS billfrom_cityname",
                "billfromdistricts.districtname AS billfrom_districtname",
                "billfromstates.statename AS billfrom_statename",
                "billfromcountries.countryname"
                , "galmeliotransact_paymentterms.paymenttermname",
                "galmeliotransact_paymentterms.terms",
                "galmeliotransact_journals.totalamount",
                "round(galmeliotransact_invoices.assessableamount + galmeliotransact_invoices.taxamount   + COALESCE(galmeliotransact_invoices.taxadjustment,0)  , " + roundOff.ToString() + ") AS totalamountwithouttcs",
                "COALESCE(galmeliocrm_contactphones_1.phonenumber, ''::character varying) AS spoc_phonenumber",
                "galmeliotransact_invoices.versionguid",
                "unibase_stagestatus.refstatusid AS invoicestatusid",
                "galmeliocmn_lobs.lobname",
                "tbltenantitdetails.itno AS tenant_panno",
                "CASE WHEN COALESCE(tbltenantitdetails.gstno, ''::character varying)::text = ''::text OR tbltenantitdetails.gstno::text = ''::text THEN 'Un Registered'::character varying ELSE tbltenantitdetails.gstno END AS tenant_gstno",
                "galmeliotransact_contactdetails.panno AS contact_panno",
                "galmeliotransact_contactdetails.gstno AS contact_gstno",
                "tblcontactphone.phonenumber AS contact_phone",
                "tblcontactemail.emailaddress AS contact_email",
                "tblspoccontactemail.emailaddress AS spoc_email", "COALESCE(galmeliotransact_dcs.shipperrefno,'NA') as shipperrefno",
                "to_char(galmeliotransact_dcs.shipmentdate, 'dd/mm/yyyy'::text) AS shipmenttime",
                "galmeliotransact_invoices.isseperateexcise",
                "galmeliotransact_invoices.excisetotal",
                "CASE WHEN COALESCE(tblbillfromgstDetails.gstinno, ''::character varying)::text = ''::text THEN 'Un Registered'::character varying ELSE tblbillfromgstDetails.gstinno END AS billfrom_gstno",
                "CASE WHEN COALESCE(tblshiptogstDetails.gstinno, ''::character varying)::text = ''::text THEN 'Un Registered'::character varying  when (galmeliotransact_journals.journaldate<tblshiptogstDetails.gstvalidfromdate or galmeliotransact_journals.journaldate>tblshiptogstDetails.gstvalidtodate) then 'Un Registered'::character varying else tblshiptogstDetails.gstinno END AS shipto_gstno",
                "CASE WHEN COALESCE(tblbilltogstDetails.gstinno, ''::character varying)::text = ''::text THEN 'Un Registered'::character varying  when (galmeliotransact_journals.journaldate<tblbilltogstDetails.gstvalidfromdate or galmeliotransact_journals.journaldate>tblbilltogstDetails.gstvalidtodate) then 'Un Registered'::character varying else tblbilltogstDetails.gstinno END AS billto_gstno",
                "CASE WHEN COALESCE(tblshipfromgstDetails.gstinno, ''::character varying)::text = ''::text THEN 'Un Registered'::character varying ELSE tblshipfromgstDetails.gstinno END AS shipfrom_gstno",
                "galmeliocrm_branches.companyid",
                "COALESCE(galmeliotransact_dcs.shippername,'NA')shippername",
                "galmeliotransact_dcs.dcno",
                "galmeliotransact_dcs.shippercontactperson",
                "galmeliotransact_dcs.shippercontactno",
                "to_char(galmeliotransact_dcs.dcdate, 'dd/mm/yyyy'::text) AS dcdate",
                "galmeliotransact_dcs.lrno",
                "COALESCE(galmeliotransact_dcs.vehicleno,'') as vehicleno",
                "to_char(galmeliotransact_dcs.lrdate, 'dd/mm/yyyy'::text) AS lrdate",
                "to_char(galmeliotransact_dcs.lrdate, 'dd/mm/yyyy'::text) AS lrdatestr",
                "to_char(galmeliotransact_dcs.dcdate, 'dd/mm/yyyy'::text) AS dcdatestr", "COALESCE(galmeliotransact_dcs.dcdate, '0001-01-01 00:00:00'::timestamp without time zone) AS dliverychallandate",
                "shiptostates.statecode AS shipstatecode",
                "billtostates.statecode AS billto_statecode",
                "shipfromstates.statecode AS shipfrom_statecode",
                "galmeliotransact_paymentterms.paymenttermid",
                "galmeliotransact_invoices.salespersonid",
                "galmeliocrm_contacts.contactname AS salespersonname",
                "galmeliocrm_contactnumbers.phonenumber AS salespersonphonenumber",
                "galmeliocrm_contacts.contactid",
                "tblorganization.legalname",
                "billfromstates.statecode AS billfrom_statecode",
                "galmeliotransact_orders.refno AS orderrefno",
                "to_char(galmeliotransact_orders.refdate, 'dd/mm/yyyy'::text) AS orderrefdate",
                "to_char(galmeliotransact_orders.expecteddeliverydate, 'dd/mm/yyyy'::text) AS orderexpecteddeliverydate",
                "galmeliotransact_invoices.discountamount",
                "galmeliotransact_invoices.clearanceamount",
                "galmeliotransact_invoices.tcstaxcodeid",
                "galmeliotransact_invoices.paidamount",
                "galmeliotransact_offers.description AS campaindescr",
                "to_char(galmeliotransact_offers.fromdate, 'dd/mm/yyyy'::text) AS campaignfromdate",
                "to_char(galmeliotransact_offers.todate, 'dd/mm/yyyy'::text) AS campaigntodate",
                "to_char(galmeliotransact_offers.walletdate, 'dd/mm/yyyy'::text) AS walletdate",
                "galmeliotransact_orders.orderno", "galmeliotransact_orders.description as orderdescription",
                "galmeliotransact_orders.terms as orderterms",
                "to_char(galmeliotransact_orders.orderdate, 'dd/mm/yyyy'::text) AS orderdate",
                "galmeliocrm_contactaddress_1.aliasname as branchname",
                "galmeliotransact_invoices.orgcontactid",
                "galmeliotransact_invoices.lobid",
                "galmeliotransact_invoices.organizationid",
                "galmeliotransact_invoices.orderid",
                "CASE WHEN tblbillfromaddress.stateid = tblbilltoaddress.stateid THEN trunc(galmeliotransact_invoices.taxamount / 2::numeric, " + roundOff.ToString() + ") ELSE NULL::numeric END AS sgst",
                "CASE WHEN tblbillfromaddress.stateid = tblbilltoaddress.stateid THEN trunc(galmeliotransact_invoices.taxamount / 2::numeric, " + roundOff.ToString() + ") ELSE NULL::numeric END AS cgst",
                "CASE WHEN tblbillfromaddress.stateid <> tblbilltoaddress.stateid THEN galmeliotransact_invoices.taxamount ELSE NULL::numeric END AS igst",
                "galmeliotransact_dcs.dcid",
                "tcstaxcode.taxcodename as tcstaxcode",
                "galmeliotransact_dcs.transdocno",
                "COALESCE(galmeliotransact_dcs.waybillno,'NA') as waybillno",
                "galmeliotransact_dcs.qrcodepath",
                "galmeliotransact_dcs.waybillvaliddate",
                "galmeliotransact_dcs.waybilldate",
                "galmeliotransact_dcs.ewaybillcanceldate"
                , "coalesce(galmeliotransact_invoices.waybillno,galmeliotransact_ewaybill.ewaybillno) AS ewaybillno",
                "galmeliotransact_ewaybill.cancelled_date as ewaybillcancelleddate",
                "galmeliocrm_companies.companyname",
                "tblshiptoaddress.contactaddressid",
                "galmeliocrm_contacts.contactname AS createdbyname",
                "replace(replace(cash_words(round(galmeliotransact_invoices.assessableamount + galmeliotransact_invoices.taxamount - galmeliotransact_invoices.aftertaxdiscount + galmeliotransact_invoices.aftertaxexpense + galmeliotransact_invoices.adjustment + COALESCE(galmeliotransact_invoices.taxadjustment,0)::numeric, " + roundOff.ToString() + ") :: money),'dollars','rupees'), 'cents', 'paise') as itemamountinwords",
                "cash_words(round(galmeliotransact_invoices.assessableamount + galmeliotransact_invoices.taxamount - galmeliotransact_invoices.aftertaxdiscount + galmeliotransact_invoices.aftertaxexpense + galmeliotransact_invoices.adjustment + COALESCE(galmeliotransact_invoices.taxadjustment,0)::numeric, " + roundOff.ToString() + "):: decimal) as itemamountinwords_ind",
                "cash_words(galmeliotransact_journals.totalamount::numeric(18," + roundOff.ToString() + "):: decimal,galmeliotransact_journals.currencyid) as totalamountinwords_currency",
                "cash_words(galmeliotransact_journals.totalamount::numeric(18," + roundOff.ToString() + "):: decimal) as totalamountinwords_ind",
                "CASE WHEN galmeliotransact_invoices.paymentmethodid = 1 THEN 'Cash'::text WHEN galmeliotransact_invoices.paymentmethodid = 4 THEN 'Card'::text ELSE 'Credit'::text END AS paymentmethodname",
                "galmeliotransact_journals.totalamount - galmeliotransact_invoices.paidamount AS dueamount",
                "banks.bankname",
                "COALESCE(galmeliocrm_branches.accountno,'NA') as accountno",
                "COALESCE(galmeliocrm_branches.ifsccode,'NA') as ifsccode",
                "COALESCE(galmeliocrm_branches.branchname,'NA') as bankbranchname",
                "galmeliotransact_orders.notes",
                "galmeliotransact_orders.systemnotes as ordernotes",
                "COALESCE(ls.logoimageurl,'') as logoimageurl",
                "to_char(galmeliotransact_einvoice.ackdt, 'dd/mm/yyyy HH:MI:SS AM'::text) AS ackdt",
                "galmeliotransact_einvoice.irn",
                "galmeliotransact_einvoice.ackno",
                "coalesce(galmeliotransact_invoices.canceldate,galmeliotransact_einvoice.canceldate::timestamp without time zone) as canceldate",
                "galmeliotransact_einvoice.signedinvoice",
                "galmeliotransact_einvoice.signedqrcode",
                "case when coalesce(galmeliotransact_einvoice.einvoicestatusid,'0'::int)=1 then 'Active' when coalesce(galmeliotransact_einvoice.einvoicestatusid,'0'::int)=2 then 'Cancelled' else 'null' end as einvoicestatus",
                "case when tmpl.templateimageurl is null or tmpl.templateimageurl ='' then regexp_replace(galmeliocrm_companies.imageurl, '~', '')  else regexp_replace(tmpl.templateimageurl,'~','') end as companyimageurl",
                "tblshipto_spoc.contactname as shipto_spoc",
                "tblshipto_spoccontactphones.phonenumber as shipto_spocphone",
                "coalesce(galmeliocrm_branches.email, '') as branch_emailaddress",
                "coalesce(galmeliocrm_branches.phone, '') as branch_phonenumber",
                "coalesce(galmeliocrm_branches.jurisdiction,'') as jurisdiction",
                "coalesce(unibase_currency.shortcode,bcurr.shortcode) as currency_shortcode", "coalesce(galmeliocrm_branches.paymenturl, '') as paymenturl",
                "coalesce(galmeliotransact_invoices.billfrom_gstno,'') as company_gstno"
        };
        // Bill-to, ship-to and ship-from addresses, the branch's contact address, company, stage,
        // stage status, line of business, journal and salesperson are inner joins. An invoice
        // missing any of them returns no print row. Bill-from is a left join, so its fields may
        // come back null.
        return new Select("galmeliotransact_invoices")
            .Columns(columns)
            .InnerJoin("galmeliocrm_contacts tblorganization", Exp.EqColumns("galmeliotransact_invoices.organizationid"
            , "tblorganization.contactid"))
            .InnerJoin("galmeliocrm_contactaddress tblbilltoaddress",
            Exp.EqColumns("galmeliotransact_invoices.billtoaddressid"
            , "tblbilltoaddress.contactaddressid"))
            .LeftOuterJoin("galmeliocommunications_templates tmpl", Exp.EqColumns("galmeliotransact_invoices.templateid", "tmpl.templateid"))
            .LeftOuterJoin("galmeliocrm_gstindetails tblbilltogstDetails", Exp.EqColumns("tblbilltogstDetails.gstindetailid", "tblbilltoaddress.gstindetailid"))
            .LeftOuterJoin("galmeliocrm_cities billtocities", Exp.EqColumns("billtocities.cityid", "tblbilltoaddress.cityid"))
            .LeftOuterJoin("galmeliocrm_districts billtodistricts", Exp.EqColumns("billtodistricts.districtid", "billtocities.districtid"))
            .LeftOuterJoin("galmeliocrm_states billtostates", Exp.EqColumns("billtostates.stateid", "billtodistricts.stateid"))
            .LeftOuterJoin("galmeliocrm_countries billtocountries", Exp.EqColumns("billtocountries.countryid", "billtostates.countryid"))
            .LeftOuterJoin("galmeliocrm_contactaddress tblbillfromaddress",
            Exp.EqColumns("galmeliotransact_invoices.billfromaddressid"
            , "tblbillfromaddress.contactaddressid"))
            .LeftOuterJoin("galmeliocrm_gstindetails tblbillfromgstDetails", Exp.EqColumns("tblbillfromgstDetails.gstindetailid", "tblbillfromaddress.gstindetailid"))
            .LeftOuterJoin("galmeliocrm_cities billfromcities", Exp.EqColumns("billfromcities.cityid", "tblbillfromaddress.cityid"))
            .LeftOuterJoin("galmeliocrm_districts billfromdistricts", Exp.EqColumns("billfromdistricts.districtid", "billfromcities.districtid"))
            .LeftOuterJoin("galmeliocrm_states billfromstates", Exp.EqColumns("billfromstates.stateid", "billfromdistricts.stateid"))
            .LeftOuterJoin("galmeliocrm_countries billfromcountries", Exp.EqColumns("billfromcountries.countryid", "billfromstates.countryid"))
            .InnerJoin("galmeliocrm_contactaddress tblshiptoaddress",
            Exp.EqColumns("galmeliotransact_invoices.shiptoaddressid"
            , "tblshiptoaddress.contactaddressid"))
            .LeftOuterJoin("galmeliocrm_gstindetails tblshiptogstDetails", Exp.EqColumns("tblshiptogstDetails.gstindetailid", "tblshiptoaddress.gstindetailid"))
            .LeftOuterJoin("galmeliocrm_cities shiptocities", Exp.EqColumns("shiptocities.cityid", "tblshiptoaddress.cityid"))
            .LeftOuterJoin("galmeliocrm_districts shiptodistricts", Exp.EqColumns("shiptodistricts.districtid", "shiptocities.districtid"))
            .LeftOuterJoin("galmeliocrm_states shiptostates", Exp.EqColumns("shiptostates.stateid", "shiptodistricts.stateid"))
            .LeftOuterJoin("galmeliocrm_countries shiptocountries", Exp.EqColumns("shiptocountries.countryid", "shiptostates.countryid"))
            .LeftOuterJoin("galmeliocrm_orgcontacts",
            Exp.EqColumns("galmeliotransact_invoices.orgcontactid"
            , "galmeliocrm_orgcontacts.orgcontactid"))
            .LeftOuterJoin("galmeliocrm_contacts tblspoc"
            , Exp.EqColumns("galmeliotransact_invoices.orgcontactid"
            , "tblspoc.contactid"))
            .LeftOuterJoin("galmeliotransact_paymentterms", Exp.EqColumns("galmeliotransact_invoices.paymenttermid"
            , "galmeliotransact_paymentterms.paymenttermid"))
            .LeftOuterJoin("galmeliocrm_branches",
            Exp.EqColumns("galmeliotransact_invoices.branchid"
            , "galmeliocrm_branches.branchid"))
            .InnerJoin("galmeliocrm_contactaddress galmeliocrm_contactaddress_1"
            , Exp.EqColumns("galmeliocrm_contactaddress_1.contactaddressid"
            , "galmeliocrm_branches.branchid"))
            .InnerJoin("galmeliocrm_companies", Exp.EqColumns("galmeliocrm_branches.companyid"
            , "galmeliocrm_companies.companyid"))
            .InnerJoin("unibase_stages", Exp.EqColumns("galmeliotransact_invoices.stageid"
            , "unibase_stages.stageid"))
            .InnerJoin("unibase_stagestatus", Exp.EqColumns("unibase_stages.stagestatusid"
            , "unibase_stagestatus.stagestatusid"))
            .LeftOuterJoin("galmeliotransact_orders", Exp.EqColumns("galmeliotransact_invoices.orderid"
            , "galmeliotransact_orders.orderid"))
            .InnerJoin("galmeliocmn_lobs", Exp.EqColumns("galmeliotransact_invoices.lobid"
            , "galmeliocmn_lobs.lobid"))
            .InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_invoices.invoiceid"
            , "galmeliotransact_journals.journalid"))
            .InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliotransact_invoices.salespersonid"
            , "galmeliocrm_contacts.contactid"))
            .LeftOuterJoin("galmeliocrm_contactnumbers galmeliocrm_contactphones_1", Exp.EqColumns("tblspoc.defaultnumberid", "galmeliocrm_contactphones_1.contactnumberid"))
            .LeftOuterJoin("galmeliotransact_dcs", Exp.EqColumns("galmeliotransact_invoices.dcid", "galmeliotransact_dcs.dcid::numeric"))
            .LeftOuterJoin("galmeliotransact_contactdetails tbltenantitdetails",
            Exp.EqColumns("galmeliotransact_invoices.tenantid"
            , "tbltenantitdetails.contactid"))
            .LeftOuterJoin("galmeliotransact_contactdetails",
            Exp.EqColumns("tblorganization.contactid"
            , "galmeliotransact_contactdetails.contactid"))
            .LeftOuterJoin("galmeliocrm_contactnumbers tblcontactphone",
            Exp.EqColumns("tblorganization.defaultnumberid", "tblcontactphone.contactnumberid"))
            .LeftOuterJoin("galmeliocrm_contactnumbers", Exp.EqColumns("galmeliocrm_contacts.defaultnumberid", "galmeliocrm_contactnumbers.contactnumberid"))
            .LeftOuterJoin("galmeliocrm_contactemails tblcontactemail",
            Exp.EqColumns("tblorganization.defaultemailid",
            "tblcontactemail.contactemailid"))
            .LeftOuterJoin("galmeliocrm_contactemails tblspoccontactemail",
            Exp.EqColumns("tblspoc.defaultemailid",
            "tblspoccontactemail.contactemailid"))
            .LeftOuterJoin("galmeliotransact_offers",
            Exp.EqColumns("galmeliotransact_offers.versionguid" + "::text",
            "galmeliotransact_journals.refid" + "::text"))
            .LeftOuterJoin("galmeliotransact_taxcodes tcstaxcode",
            Exp.EqColumns("galmeliotransact_invoices.tcstaxcodeid",
            "tcstaxcode" + ".taxcodeid"))
            .LeftOuterJoin("galmeliotransact_banks banks", Exp.EqColumns("galmeliocrm_branches.bankid", "banks.bankid"))
            .LeftOuterJoin("unibasecmn_users u", Exp.EqColumns("galmeliotransact_invoices.createdby", "u.userid"))
            .LeftOuterJoin("unibasethemes_themes t", Exp.EqColumns("u.themeid", "t.themeid"))
            .LeftOuterJoin("unibasethemes_layoutsettings ls", Exp.EqColumns("ls.layoutid", "t.layoutid"))
            .LeftOuterJoin("galmeliocrm_managers tblcontactpoint", Exp.EqColumns("tblshiptoaddress.contactaddressid", "tblcontactpoint" + ".contactaddressid"))
            .LeftOuterJoin("galmeliocrm_contacts tblshipto_spoc", Exp.EqColumns("tblshipto_spoc" + ".contactid", "tblcontactpoint" + ".defaultcontactpointid"))
            .LeftOuterJoin("galmeliocrm_contactnumbers tblshipto_spoccontactphones", Exp.EqColumns("tblshipto_spoc.defaultnumberid", "tblshipto_spoccontactphones.contactnumberid"))
            .InnerJoin("galmeliocrm_contactaddress tblshipfromaddress",
            Exp.EqColumns("galmeliotransact_invoices.shipfromaddressid"
            , "tblshipfromaddress.contactaddressid"))
            .LeftOuterJoin("galmeliocrm_gstindetails tblshipfromgstDetails",
            Exp.EqColumns("tblshipfromgstDetails.gstindetailid", "tblshipfromaddress.gstindetailid"))
            .LeftOuterJoin("galmeliocrm_cities shipfromcities", Exp.EqColumns("shipfromcities.cityid", "tblshipfromaddress.cityid"))
            .LeftOuterJoin("galmeliocrm_districts shipfromdistricts", Exp.EqColumns("shipfromdistricts.districtid", "shipfromcities.districtid"))
            .LeftOuterJoin("galmeliocrm_states shipfromstates", Exp.EqColumns("shipfromstates.stateid", "shipfromdistricts.stateid"))
            .LeftOuterJoin("galmeliocrm_countries shipfromcountries", Exp.EqColumns("shipfromcountries.countryid", "shipfromstates.countryid"))
            .LeftOuterJoin("galmeliotransact_einvoice", Exp.EqColumns("galmeliotransact_invoices.invoiceid", "galmeliotransact_einvoice.invoiceid"))
            .LeftOuterJoin("galmeliotransact_ewaybill", Exp.EqColumns("galmeliotransact_invoices.invoiceid", "galmeliotransact_ewaybill.invoiceid"))
            .LeftOuterJoin("unibase_currency", Exp.EqColumns("galmeliotransact_journals.currencyid", "unibase_currency.currencyid"))
            .LeftOuterJoin("galmeliocrm_contacts as bc", Exp.EqColumns("galmeliocrm_companies.companyid", "bc.contactid"))
            .LeftOuterJoin("unibase_currency bcurr", Exp.EqColumns("bc.currencyid", "bcurr.currencyid"));
    }
    /// <summary>
    /// Returns the point-of-sale payment type for each invoice from the extension table. It applies
    /// no filter itself, so callers add the invoice id condition.
    /// </summary>
    public Select POSQuery()
    {
        // The Paymenttype CASE tests cash first, then card, then UPI. An invoice flagged as both
        // cash and card is reported as Cash. When no flag is true the result is null, and a null
        // UPI type name also gives null.
        string[] columns = {
                "ie.invoiceid",
                "ie.iscash",
                "ie.iscard",
                "ie.isupi",
                "ie.upitypeid",
                "upi.name",
                "case when ie.iscash=true then 'Cash'" +
                "when ie.iscard=true then 'Card'" +
                " " +
                "when ie.isupi=true then upi.name end as Paymenttype"
        };
        // Both joins are left outer, so invoices with no extension row still appear, with null
        // flags and a null payment type.
        return new Select("galmeliotransact_invoices")
            .Columns(columns)
            .LeftOuterJoin("galmeliotransact_invoicesext ie", Exp.EqColumns("galmeliotransact_invoices.invoiceid", "ie.invoiceid"))
            .LeftOuterJoin("unibase_upitypes upi", Exp.EqColumns("ie.upitypeid", "upi.upitypeid"));
    }
    // Filterable Properties
    public enum Property
    {
        /// <summary>
        /// Values run from 0 to 81, each one above the last, so a member appended at the end takes
        /// 82.
        /// </summary>
        InvoiceId = 0,
        /// <summary>
        /// In GetQuery the column named invoiceno holds the journal's journalno.
        /// </summary>
        InvoiceNo = 1,
        IntegerPart = 2,
        BranchId = 3,
        DueDate = 4,
        InvoiceStatusId = 5,
        SystemNotes = 6,
        InvoiceTypeId = 7,
        InvoiceTypeName = 8,
        AdditionalInfo = 9,
        Adjustment = 10,
        AddlDiscountValue = 11,
        IsTaxInclusive = 12,
        OrgContactId = 13,
        OrgContactName = 14,
        SpocAliasName = 15,
        OrganizationId = 16,
        OrganizationName = 17,
        BillingAddressId = 18,
        SalesPersonId = 19,
        SalesPersonName = 20,
        PaymentTermItemId = 21,
        LobId = 22,
        LobName = 23,
        LobShortCode = 24,
        AssessableAmount = 25,
        CurrencyId = 26,
        ExchangeRate = 27,
        InvoiceModeId = 28,
        ContactPointId = 29,
        Vat47No = 30,
        IssueDate = 31,
        IncludeInCampaign = 32,
        CFormNo = 33,
        CFormDate = 34,
        OrderId = 35,
        ConsumedWallet = 36,
        PaidAmount = 37,
        ClearanceAmount = 38,
        VersionGuid = 39,
        InvoiceDate = 40,
        JournalTypeId = 41,
        RefId = 42,
        RefNo = 43,
        JournalNo = 44,
        SeriesId = 45,
        TotalAmount = 46,
        RefDate = 47,
        JournalId = 48,
        StageId = 49,
        StageName = 50,
        StageShortCode = 51,
        LastUpdatedDate = 52,
        StageColorCode = 53,
        TemplateId = 54,
        AssessableAdjustment = 55,
        TaxAdjustment = 56,
        AfterTaxDiscount = 57,
        AfterTaxExpense = 58,
        RefInvoiceId = 59,
        DcId = 60,
        DcNo = 61,
        IsSeperateExcise = 62,
        ExciseTotal = 63,
        IsSeperateDiscountAccount = 64,
        InventoryApplyType = 65,
        RemoteId = 66,
        PaymentMethodId = 67,
        JournalStatusId = 68,
        PaymentTermId = 69,
        ContactId = 70,
        ContactName = 71,
        PaymentTermName = 72,
        RefStatusId = 73,
        AllocTypeId = 74,
        IsOfferChargeApplied = 75,
        IssystemLock = 76,
        EInvoiceStatusId = 77,
        StageStatusDescription = 78, // the stage status description InvoiceManager's overdue total filters on
        ImportStatus = 79, // the import state InvoiceManager's credit total filters on
        InvoiceNumber = 80, // the invoice number InvoiceManager's due total filters on
        InvoiceStageId = 81 // the stage status InvoiceManager's due total filters on
    }
}
