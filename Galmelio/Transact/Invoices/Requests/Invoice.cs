/*
 * Carries a full invoice as a serializable request: header identity and dates, addresses,
 * shipment, payment, currency, adjustments and totals, withholding tax blocks, and lists of terms,
 * items, tax adjustments, journal allocations and charges, plus key-based fields for the
 * credit/debit note integration. The class holds values only, and totals such as TotalAmount or
 * TaxAmount are set by the caller, not computed from the lists. Several facts appear twice in
 * different forms, such as InvoiceTypeId with InvoiceType and InvoiceModeId with InvoiceMode, and
 * nothing here keeps each pair in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Galmelio.Transact.Invoices.Entities;
using Galmelio.Transact.Invoices.Enums;
using Unibase.Platform.Data;
using Galmelio.Transact.Taxes.Infos;
using Galmelio.Transact.Invoices.Infos;

namespace Galmelio.Transact.Invoices.Requests
{
    /// <summary>
    /// Binary serialization of this type walks every backing field, so each type reachable through
    /// the properties must itself be serializable; InvoiceTerm, InvoiceCharge and InvoiceTaxAlloc
    /// are marked so.
    /// </summary>
    [Serializable]
    public class Invoice : BaseRequest
    {
        /// <summary>
        /// A plain flag set by the caller; nothing here derives it from InvoiceId.
        /// </summary>
        public bool isNew { get; set; }
        public long InvoiceId { get; set; }
        public string InvoiceNo { get; set; }
        public string OrderNo { get; set; }
        public long RefInvoiceId { get; set; }
        /// <summary>
        /// Non-nullable dates such as this default to DateTime.MinValue when the sender leaves them
        /// unset, so an unset date cannot be found by a null check.
        /// </summary>
        public DateTime DueDate { get; set; }
        public DateTime InvoiceDate { get; set; }
        public Int32 IntegerPart { get; set; }
        public Int64 BranchId { get; set; }
        public Int32 InvoiceStatusId { get; set; }
        public long StageId { get; set; }
        public string SystemNotes { get; set; }
        public int InvoiceTypeId { get; set; }
        public string ShipmentNo { get; set; }
        public long ShipperId { get; set; }
        public string ShipperRefNo { get; set; }
        public string ShipperContactPerson { get; set; }
        public string ShipperContactNo { get; set; }
        public string AdditionalInfo { get; set; }
        public DateTime ShipmentDate { get; set; }
        public DateTime ShipmentDueDate { get; set; }
        public DateTime DeliveredDate { get; set; }
        /// <summary>
        /// Decimals default to 0 when not sent, so an absent adjustment and a zero adjustment look
        /// the same.
        /// </summary>
        public decimal Adjustment { get; set; }
        public bool AutoAdjustment { get; set; }
        public decimal AssessableAdjustment { get; set; }
        public decimal TaxAdjustment { get; set; }
        public decimal AddlDiscountValue { get; set; }
        public bool IsTaxInclusive { get; set; }
        public long BillFromAddressId { get; set; }
        public long BillToAddressId { get; set; }
        public long PaymentTermItemId { get; set; }
        public string PaymentTermName { get; set; }
        public long ShipFromAddressId { get; set; }
        public long ShipToAddressId { get; set; }

        public decimal AssessableAmount { get; set; }
        public long CurrencyId { get; set; }
        /// <summary>
        /// No conversion uses the rate here; the Currency-suffixed totals further down are carried
        /// alongside it rather than computed from it.
        /// </summary>
        public decimal ExchangeRate { get; set; }
        /// <summary>
        /// InvoiceModeId and InvoiceMode are separate properties, so a caller that sets one leaves
        /// the other at its default.
        /// </summary>
        public int InvoiceModeId { get; set; }
        public string DeliveryNote { get; set; }
        public string Vat47No { get; set; }
        public DateTime IssueDate { get; set; }
        public bool IncludeInCampaign { get; set; }
        public string CFormNo { get; set; }
        public DateTime CFormDate { get; set; }
        public long OrderId { get; set; }
        public long SeriesId { get; set; }
        public decimal ConsumedWallet { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal ClearanceAmount { get; set; }
        public string OrganizationName { get; set; }
        public long OrganizationId { get; set; }
        public string OrgContactName { get; set; }
        public string SalesPersonName { get; set; }
        public decimal TotalAmount { get; set; }
        public Guid VersionGuid { get; set; }
        public string RefNo { get; set; }
        public DateTime RefDate { get; set; }
        public long DcId { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal AfterTaxDiscount { get; set; }
        public decimal AfterTaxExpense { get; set; }
        public decimal ExpenseAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public long LedgerId { get; set; }
        public long LobId { get; set; }
        public long OrgContactId { get; set; }
        public long SalesPersonId { get; set; }
        public InvoiceMode InvoiceMode { get; set; }
        public long TemplateId { get; set; }
        public bool IsSeperateExcise { get; set; }
        public decimal ExciseTotal { get; set; }
        public bool IsSeperateDiscountAccount { get; set; }
        public InvoiceType InvoiceType { get; set; }
        public int InventoryApplyType { get; set; }
        public string RemoteId { get; set; }
        public int PaymentMethodId { get; set; }
        public long BankId { get; set; }
        public string BankBranch { get; set; }
        public string BankRefNo { get; set; }
        public DateTime BankRefDate { get; set; }
        public int PaymentModeId { get; set; }
        public bool IsAutoInvoice { get; set; }
        public long TaxGroupId { get; set; }
        public string Notes { get; set; }
        public string RefId { get; set; }
        public string WayBillNo { get; set; }
        public string InvoiceTypeName { get; set; }
        public decimal TotalAssesableAdjustment{ get; set; }
        public decimal TotalTaxAdjustment { get; set; }
        public bool IsObInvoice { get; set; }
        public bool HideBoMItems { get; set; }
        public long PaymentTermId { get; set; }
        public long AdjustmentAccountId { get; set; }
        public bool AutoDc { get; set; }
        
        /// <summary>
        /// Lists have no initializer and stay null unless the caller supplies them, so code that
        /// iterates InvoiceTerms or InvoiceItems must handle null as well as empty.
        /// </summary>
        public List<InvoiceTerm> InvoiceTerms { get; set; }
        public List<InvoiceItem> InvoiceItems { get; set; }
        /// <summary>
        /// The TCS fields form one block (flag, amount, rate, tax group, code, account, adjustment,
        /// turnover); the class only carries them, so TcsAmount is not derived here from TcsTaxRate
        /// or TurnOver.
        /// </summary>
        public bool TcsApplied { get; set; }
        public decimal TcsAmount { get; set; }
        public long TcsTaxGroupId { get; set; }
        public long TcsTaxCodeAccountId { get; set; }
        public long TcsTaxCodeId { get; set; }
        public decimal TcsAdjustment { get; set; }
        public decimal TcsTaxRate { get; set; }
        public decimal TurnOver { get; set; }
        public bool TcsIsSystemGenerated { get; set; }
        /// <summary>
        /// The TDS block mirrors the TCS one without a group or adjustment, and TdsApplied being
        /// false does not clear the other TDS values.
        /// </summary>
        public bool TdsApplied { get; set; }
        public decimal TdsAmount { get; set; }
        public long TdsTaxCodeId { get; set; }
        public decimal TdsTaxRate { get; set; }
        public long TdsTaxCodeAccountId { get; set; }
        public string SignedPath { get; set; }
        /// <summary>
        /// InvoiceTaxAlloc here resolves to the type in this Requests namespace, since types of the
        /// enclosing namespace take precedence over the Infos namespace imported by using.
        /// </summary>
        public List<InvoiceTaxAlloc> InvItemTaxAdjustments { get; set; }
        public List<Accounting.Requests.JournalAlloc> JournalAlloc { get; set; }
        public List<InvoiceCharge> InvoiceCharges { get; set; }

        /// <summary>
        /// Null by default like the lists, so a caller with nothing to delete may send it absent
        /// rather than empty.
        /// </summary>
        public long[] DeletedInvoiceId { get; set; }
        public decimal PointsBalance { get; set; }
        public decimal RedemptionPoints { get; set; }
        public decimal RedemptionPercentage { get; set; }
        public string Organizationglobalcin { get; set; }

        /// <summary>
        /// The invoice by the keys and currency totals of the credit/debit note integration: the
        /// order, organization, contact, line of business, currencies and payment term by key, the
        /// document's state and formatted number, its tags, and each total also in the transaction
        /// currency.
        /// </summary>
        public List<Unibase.Platform.Objects.Tags> Tags { get; set; }
        public long OrderKey { get; set; }
        public string ItemKeysInOrder { get; set; }
        public long OrganizationKey { get; set; }
        public Unibase.Platform.Keys.UniqueKey FormLobKey { get; set; }
        public decimal TotalChargeTaxExemptAmount { get; set; }
        public decimal TotalTaxExemptAmount { get; set; }
        public int State { get; set; }
        public long TransactionCurrencyKey { get; set; }
        public long OrganizationCurrencyKey { get; set; }
        public string DocumentFormNumber { get; set; }
        public long PaymentTermKey { get; set; }
        public decimal TotalItemAmount { get; set; }
        public decimal TotalItemAmountCurrency { get; set; }
        public decimal TotalChargeAmount { get; set; }
        public decimal TotalChargeAmountCurrency { get; set; }
        public decimal TotalItemTaxAmount { get; set; }
        public decimal TotalItemTaxAmountCurrency { get; set; }
        public decimal TotalChargeTaxAmount { get; set; }
        public decimal TotalChargeTaxAmountCurrency { get; set; }
        public decimal DiscountAmountCurrency { get; set; }
        public decimal TotalAmountCurrency { get; set; }
        public Unibase.Platform.Objects.Model.ObjLink Contact { get; set; }
        public long ContactKey { get; set; }
        public Unibase.Platform.Objects.Model.ObjLink LOB { get; set; }
        public long LOBKey { get; set; }

        public ActionResponse Validate(ActionRequest request)
        {
            ActionResponse response = new ActionResponse();
            List<string> errorMessage = new List<string>();
            SelectRequest sreq = SelectRequest.FromRequest(request);
            return response;
        }
    }
}
