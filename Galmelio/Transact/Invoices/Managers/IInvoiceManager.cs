/*
 * Declares the invoice service contract: asynchronous lookups, saves, status changes, printing and
 * refresh operations over invoices and their items, terms, tax allocations, journals and related
 * records. Reads mostly take a SelectRequest and return a SelectResponse that wraps an info type
 * or a list. Changes mostly take an ActionRequest and return an ActionResponse. Save inputs are
 * the Requests-qualified shapes, and results use the types from the Infos namespaces imported
 * here. The interface extends IManager, so an implementation must also meet that base contract.
 */
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Offers.Infos;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Apps.Infos;
using Galmelio.Transact.Opportunities.Infos;

namespace Galmelio.Transact.Invoices.Managers
{
    /// <summary>
    /// An implementation must supply every member below. The overloaded names differ only in
    /// parameter count, so adding another overload with the same count and parameter types would
    /// not compile.
    /// </summary>
    public interface IInvoiceManager : IManager
    {
        /// <summary>
        /// Looks an invoice up by its numeric Id. GetInvoiceByGuidAsync, GetInvoiceByInvoiceNoAsync
        /// and GetInvoiceByRefNoAsync return the same single-invoice shape from string keys.
        /// </summary>
        Task<SelectResponse<Invoice>> GetInvoiceAsync(SelectRequest request,long Id);
        /// <summary>
        /// Identifies the invoice by its VersionGuid string rather than a numeric id, and needs
        /// both the invoice type and the target status. The result carries an InvoiceStatus, not
        /// the invoice.
        /// </summary>
        Task<ActionResponse<InvoiceStatus>> ChangeInvoiceStatusByGuidAsync(ActionRequest request, Enums.InvoiceType type, Enums.InvoiceStatus status, string VersionGuid);
        /// <summary>
        /// The input is the Requests-qualified InvoiceTerm, while the returned InvoiceTerm is the
        /// type brought in by the using directives.
        /// </summary>
        Task<ActionResponse<InvoiceTerm>> SaveInvoiceTermAsync(ActionRequest request, Requests.InvoiceTerm obj);
        /// <summary>
        /// The ExpandoObject is a property bag built at run time and passed alongside the typed
        /// request. The compiler does not check its keys, so caller and implementation must agree
        /// on them.
        /// </summary>
        Task<ActionResponse<InvoiceItem>> SaveInvoiceItemAsync(ActionRequest request, Requests.InvoiceItem invItemRequest,ExpandoObject dictObj);
        /// <summary>
        /// Takes the fully qualified Galmelio.Transact.Requests.Invoices.InvoiceRow under an
        /// ActionRequest and returns an InvoiceRow from the imported namespaces.
        /// </summary>
        Task<ActionResponse<InvoiceRow>> GetItemRelatedDetailsAsync(ActionRequest request, Galmelio.Transact.Requests.Invoices.InvoiceRow obj);
        Task<SelectResponse<Ledger>> GetLedgerByTaxGroupAsync(SelectRequest sRequest,Enums.InvoiceType InvoiceType,Enums.InvoiceMode InvoiceMode,long lobId,long TaxGroupId);
        /// <summary>
        /// Returns a bare decimal rather than a response wrapper, so the result carries no status
        /// or messages.
        /// </summary>
        Task<decimal> RefreshInvoicePaymentAsync(SelectRequest request, long invoiceId, decimal AdjustedAmount);
        /// <summary>
        /// Pairs a SelectRequest with an ActionResponse&lt;Invoice&gt;, so callers must build a
        /// select-style request for this refresh.
        /// </summary>
        Task<ActionResponse<Invoice>> RefreshJournalAllocAsync(SelectRequest srequest, long invoiceId,int invoiceTypeId);
        Task<SelectResponse<List<Invoice>>> GetInvoicesByOrderIdAsync(SelectRequest request, long OrderId);
        /// <summary>
        /// This method and GetInvoiceItemsAsync below take only an invoice id and return separate
        /// lists. The four-argument GetInvoiceItemsAsync overload also filters by isreturn and
        /// itemid.
        /// </summary>
        Task<SelectResponse<List<InvoiceItem>>> GetReturnItemsAsync(SelectRequest srequest, long InvoiceId);
        Task<SelectResponse<List<InvoiceItem>>> GetInvoiceItemsAsync(SelectRequest srequest, long InvoiceId);
        Task<SelectResponse<Invoice>> GetInvoiceByInvoiceNoAsync(SelectRequest request, string No);

        Task<SelectResponse<Invoice>> GetInvoiceByRefNoAsync(SelectRequest request, string RefNo);

        Task<SelectResponse<InvoiceItem>> GetInvoiceItemAsync(SelectRequest request, long Id);
        /// <summary>
        /// Returns every match for the DcItemId as a list. GetInvoiceItemByDcItemAsync takes the
        /// same key and returns a single InvoiceItem.
        /// </summary>
        Task<SelectResponse<List<InvoiceItem>>> GetInvoiceItemsByDcItemAsync(SelectRequest request, long DcItemId);
        /// <summary>
        /// GetInvoiceItemsByOrderItemAsync further down has the same parameter and return types as
        /// this method.
        /// </summary>
        Task<SelectResponse<List<InvoiceItem>>> GetInvoiceItemsByOrderItemIdAsync(SelectRequest request, long OrderItemId);
        Task<SelectResponse<InvoiceItem>> GetInvoiceItemByDcItemAsync(SelectRequest request, long DcItemId);
        Task<SelectResponse<List<InvoiceItem>>> GetInvoiceItemsAsync(SelectRequest request, long invoiceid, bool isreturn, long itemid);
        /// <summary>
        /// Returns a plain int derived from a whole Requests.Invoice. GetJournalTypeAsync below
        /// resolves a JournalType from a system name instead.
        /// </summary>
        Task<int> GetJournalTypeIdAsync(SelectRequest request, Requests.Invoice invoice);
        Task<SelectResponse<JournalType>> GetJournalTypeAsync(SelectRequest request, string systemName);
        /// <summary>
        /// Overloaded: without an id it returns the list of terms, and with InvoiceTermId it
        /// returns a single term.
        /// </summary>
        Task<SelectResponse<List<InvoiceTerm>>> GetInvoiceTermAsync(SelectRequest request);
        Task<SelectResponse<InvoiceTerm>> GetInvoiceTermAsync(SelectRequest request, long InvoiceTermId);
        Task<ActionResponse<Dc>> UpdateConnectedDcAsync(ActionRequest request, long invoiceId, long Dcid);
        /// <summary>
        /// Takes the invoice request with its terms, charges and wallet allocations as separate
        /// lists, plus a dynamic dictObj. Any member the implementation reads from dictObj is bound
        /// only at run time, so a missing member fails then, not at compile time.
        /// </summary>
        Task<ActionResponse<Journal>> SaveInvoiceJournalAsync(ActionRequest request, Requests.Invoice obj, List<Requests.InvoiceTerm> invTermReq, List<Requests.InvoiceCharge> chargesReq, List<Galmelio.Transact.Accounting.Requests.JournalAlloc> WalletList, dynamic dictObj);
        /// <summary>
        /// InvoiceDate is a string here, unlike the DateTime parameters of GetOverDueAmountAsync
        /// and GetInvoicesListAsync.
        /// </summary>
        Task<SelectResponse<string>> GetSampleInvoiceNoAsync(SelectRequest request, string invoiceNo, string InvoiceDate, long seriesid);
        Task<ActionResponse<InvoiceTaxAlloc>> SaveInvoiceTaxAllocAsync(ActionRequest request, Requests.InvoiceTaxAlloc obj);
        Task<SelectResponse<InvoiceTaxAlloc>> GetInvoiceTaxAllocAsync(SelectRequest srequest, long Id);
        Task<SelectResponse<List<InvoiceTaxAlloc>>> GetInvoiceTaxAllocByInvoiceItemIdAsync(SelectRequest srequest, long InvoiceItemId);
        /// <summary>
        /// IsOverDue is a flag on the same per-contact query. Credit notes for the contact come
        /// from GetCreditNotesByContactIdAsync instead.
        /// </summary>
        Task<SelectResponse<List<Invoice>>> GetPendingSalesInvoicesByContactIdAsync(SelectRequest srequest, long ContactId, bool IsOverDue);
        Task<SelectResponse<List<Invoice>>> GetCreditNotesByContactIdAsync(SelectRequest srequest, long ContactId);
        Task<SelectResponse<List<Invoice>>> GetInvoicesBySalesPersonIdAsync(SelectRequest request, long SalesPersonId);
        Task<SelectResponse<List<Invoice>>> GetRecentFiveInvoicesBySpocIdAsync(SelectRequest srequest, long OrgContactId);
        Task<SelectResponse<List<Invoice>>> GetLastFiveClearedInvoicesAsync(SelectRequest srequest, long OrgContactId, long OrgId);
        /// <summary>
        /// This overload takes OrgContactId and OrgId. The two-argument GetInvoicesAsync further
        /// down takes an order id, and the argument count alone picks between them.
        /// </summary>
        Task<SelectResponse<List<Invoice>>> GetInvoicesAsync(SelectRequest srequest, long OrgContactId, long OrgId);
        Task<SelectResponse<List<InvoiceBatchAllocation>>> GetInvoiceBatchAllocationsAsync(SelectRequest request, long DcItemId);
        /// <summary>
        /// Returns a PrintTemplate inside a response. GetVatInvoiceHtmlAsync instead returns an
        /// HTML string directly and takes an explicit TemplateId.
        /// </summary>
        Task<SelectResponse<PrintTemplate>> PrintInvoiceAsync(SelectRequest srequest, long Id, bool isPrintPreview, bool ispos);
        Task<string> GetVatInvoiceHtmlAsync(SelectRequest srequest, long InvoiceId, long TemplateId, bool isPrintPreview);

        Task<SelectResponse<Invoice>> GetInvoiceByGuidAsync(SelectRequest request, string VersionGuid);
        Task<SelectResponse<List<Invoice>>> GetInvoicesByRefIdAsync(SelectRequest request, string RefId);
        Task<ActionResponse<Invoice>> VoidInvoiceAsync(ActionRequest request, long Id);
        /// <summary>
        /// Takes a SelectRequest but returns an ActionResponse&lt;OfferContact&gt; for the given
        /// ContactId.
        /// </summary>
        Task<ActionResponse<OfferContact>> GenerateWalletfrominvoiceAsync(SelectRequest srequest, long ContactId);
        /// <summary>
        /// Sets the series id, invoice number and template id in one call.
        /// </summary>
        Task<ActionResponse<Invoice>> UpdateInvoiceSeriesAsync(ActionRequest request, long invoiceId, long seriesId, string invoiceno, long templateid);
        Task<SelectResponse<List<InvoiceBatchAllocation>>> GetInvoiceBatchAllocationByBatchIdAsync(SelectRequest request, long BatchId);
        Task<SelectResponse<List<InvoiceItem>>> GetInvoiceItemsByOrderItemAsync(SelectRequest request, long OrderItemId);
        Task<SelectResponse<Invoice>> GetInvoiceByDcAsync(SelectRequest request, long DcId);
        /// <summary>
        /// Overloads by argument count: this one selects by InvoiceId and ItemId, and the next one
        /// also takes OrderItemId. The two-argument form above selects by the item's own Id.
        /// </summary>
        Task<SelectResponse<InvoiceItem>> GetInvoiceItemAsync(SelectRequest srequest, long InvoiceId, long ItemId);
        Task<SelectResponse<InvoiceItem>> GetInvoiceItemAsync(SelectRequest srequest, long InvoiceId, long ItemId, long OrderItemId);
        Task<ActionResponse<InvoiceTaxAlloc>> UpdateInvoiceItemTaxAllocsAsync(ActionRequest request, Requests.InvoiceTaxAlloc model);
        Task<SelectResponse<List<Invoice>>> GetInvoicesAsync(SelectRequest srequest, long orderId);
        Task<ActionResponse<Invoice>> RefreshInvoiceTotalsAsync(ActionRequest request, long InvoiceId);
        Task<SelectResponse<List<InvoiceTerm>>> GetInvoiceTermsByInvoiceAsync(SelectRequest request, long invId);
        Task<ActionResponse<Invoice>> UpdateInvoiceSalesPersonAsync(ActionRequest request, long invoiceid, long salespersonid);
        /// <summary>
        /// The AutoPending methods return Option lists from the AutoComplete helper namespace. Each
        /// takes the item ids as one string, plus the search term and an auth token.
        /// </summary>
        Task<SelectResponse<List<Option>>> AutoPendingDcItemsForInvoiceWithOutOrderAsync(SelectRequest srequest, long dcid, string itemids, string term, string authtoken);
        Task<SelectResponse<List<DcItem>>> GetNonInvoicedDcItemswithoutorderAsync(SelectRequest srequest, long DcId, string ItemIds);
        Task<SelectResponse<List<Option>>> AutoPendingOrderItemsForInvoiceAsync(SelectRequest srequest, long orderid, string itemids, string term, string authtoken);
        Task<SelectResponse<List<Option>>> AutoPendingDcItemsForInvoiceAsync(SelectRequest srequest, long dcid, string itemids, string term, string authtoken);
        Task<SelectResponse<List<DcItem>>> GetNonInvoicedDcItemsAsync(SelectRequest srequest, long DcId, string ItemIds);
        /// <summary>
        /// Invoicetype is a raw int here rather than the Enums.InvoiceType used elsewhere, and
        /// InvoiceDate is a string.
        /// </summary>
        Task<SelectResponse<List<JournalAlloc>>> GetJournalWalletsAsync(SelectRequest srequest, string InvoiceDate, long InvoiceId, long ContactId, int Invoicetype, long LobId, long Refinvoiceid);
        Task<SelectResponse<List<JournalAlloc>>> GetJournalAllocsByInvoiceIdAsync(SelectRequest srequest, long InvoiceId);

        /// <summary>
        /// ExcludeInvoiceId names one invoice to leave out of the result. invoicedate and applytype
        /// are passed as strings.
        /// </summary>
        Task<SelectResponse<TCSContact>> GetCustomerTurnoverAsync(SelectRequest srequest, long OrganizationId, long ExcludeInvoiceId,string invoicedate,string applytype);
        /// <summary>
        /// Returns a bare decimal computed per organization and company, with one invoice excluded
        /// by id.
        /// </summary>
        Task<decimal> GetCustomerTotalSalesAmountAsync(SelectRequest srequest, long OrganizationId, long ExcludeInvoiceId,long CompanyId);
        Task<SelectResponse<TCSContact>> GetTCSContactbyContactIdAsync(SelectRequest request, long PartitionId, long ContactId);
        Task<SelectResponse<TCSContact>> GetTCSContactAsync(SelectRequest request,long TCSContactId);
        Task<SelectResponse<TCSContactCompany>> GetTCSContactCompanyAsync(SelectRequest request, long ContactId, long CompanyId);
        Task<ActionResponse<InvoiceItem>> DeleteInvoiceItemAsync(ActionRequest aRequest, Requests.InvoiceItem obj);
        Task<SelectResponse<TcsDeclaration>> GetTCSDeclarationbyPartitionIdAsync(SelectRequest request,long partitionId);
        Task<ActionResponse<TcsDeclaration>> SaveTCSDeclarationAsync(ActionRequest request, Requests.TcsDeclaration requestObject);
        Task<SelectResponse<Tenant>> GetTenantAsync(SelectRequest request, long tenantid);
        /// <summary>
        /// The invoice type is passed as a raw int, and the result is the list of AppPermission
        /// entries from the platform Apps namespace.
        /// </summary>
        Task<SelectResponse<List<AppPermission>>> GetInvoicePermissionsAsync(SelectRequest srequest, int invoicetypeid);
        /// <summary>
        /// Confirms by VersionGuid. IsGenerateWallet is passed together with the confirmation.
        /// </summary>
        Task<ActionResponse<Invoice>> ConfirmInvoiceAsync(ActionRequest request, string VersionGuid, bool IsGenerateWallet);
        /// <summary>
        /// These four refresh calls return the non-generic ActionResponse, so they report an
        /// outcome without a payload. Only the last one is scoped to a single invoice.
        /// </summary>
        Task<ActionResponse> RefreshTypesAsync(ActionRequest request);
        Task<ActionResponse> RefreshInvoiceTypesAsync(ActionRequest request);
        Task<ActionResponse> RefreshTaxClassificationsAsync(ActionRequest request);
        Task<ActionResponse> RefreshTaxClassificationsByInvoiceIdAsync(ActionRequest request, long InvoiceId);
        Task<SelectResponse<Invoice>> GetFirstPendingInvoicesBySalesPersonIdAsync(SelectRequest srequest, long SalesPersonId);

        /// <summary>
        /// GetDueAmountAsync, GetOverDueAmountAsync and GetCreditAmountAsync return bare decimals
        /// per contact. Only the overdue query also takes a DueDate.
        /// </summary>
        Task<decimal> GetDueAmountAsync(SelectRequest request, long ContactId);
        Task<decimal> GetOverDueAmountAsync(SelectRequest request, long ContactId,System.DateTime DueDate);
        Task<decimal> GetCreditAmountAsync(SelectRequest request, long ContactId);
        Task<ActionResponse<Invoice>> CreateInvoiceFromOrderAsync(ActionRequest request, Requests.Invoice obj);
        Task<SelectResponse<InvoicePrint>> GetInvoicePrintAsync(SelectRequest request, long InvoiceId);
        /// <summary>
        /// Filters by a DateTime range, an int invoice type and a GSTNo string, plus explicit lists
        /// of invoice ids and decimal rates.
        /// </summary>
        Task<SelectResponse<List<InvoicePrint>>> GetInvoicesListAsync(SelectRequest srequest, System.DateTime FromDate, System.DateTime ToDate, int InvoiceTypeId, string GSTNo, List<long> Invoiceids, List<decimal> Rates);
        Task<ActionResponse<Invoice>> CreateDuplicateInvoiceForOrderAsync(ActionRequest request, Requests.Invoice obj);
        Task<SelectResponse<List<Option>>> AutoPendingEBItemsForInvoiceAsync(SelectRequest srequest, long OrderId, string ItemIds, string term, string authToken);
        Task<SelectResponse<List<Option>>> AutoPendingEBItemsForInvoicebyInvoiceIdAsync(SelectRequest srequest, long InvoiceId, string ItemIds, string term, string authToken);
        Task<SelectResponse<List<Option>>> AutoPendingEBDcItemsForInvoiceAsync(SelectRequest srequest, long DcId, string ItemIds, string term, string authToken);
        Task<SelectResponse<List<OpportunityEB>>> GetOpportunityEBsByInvoiceIdAsync(SelectRequest request, long InvoiceId);
        Task<SelectResponse<List<OpportunityEB>>> GetEBsDetailsByOrderIdAsync(SelectRequest srequest, long OrderId);
        Task<ActionResponse> SaveOpportunityEBAsync(ActionRequest request, Galmelio.Transact.Opportunities.Requests.OpportunityEB OppEBRequest);
        Task<SelectResponse<OpportunityEB>> GetOpportunityEBByIdAsync(SelectRequest request, long Id);
        Task<SelectResponse<List<OpportunityEB>>> GetEBsAsync(SelectRequest srequest);
        Task<SelectResponse<List<Option>>> GetContactEbsAsync(SelectRequest srequest, string term, string authtoken);
        Task<SelectResponse<List<OpportunityEB>>> GetOpportunityEBsByOrderIdAsync(SelectRequest srequest, long OrderId);
        Task<SelectResponse<bool>> CheckIsEnableSalesPipelineAsync(SelectRequest request,Enums.InvoiceType InvoiceType,long LobId,long OrganizationId);
        Task<ActionResponse> DeleteEBAsync(ActionRequest aRequest, long Ebid);
        /// <summary>
        /// The payload is typed as object, so callers must cast it to use the result.
        /// </summary>
        Task<SelectResponse<object>> LobOutstandingSummaryAsync(SelectRequest srequest);
        Task<SelectResponse<List<InvoicePrint>>> GeteInvoiceDataByIRNAsync(SelectRequest srequest, string Irn);
        /// <summary>
        /// Takes info-layer InvoiceItem objects instead of request shapes, alongside the
        /// Requests.Invoice.
        /// </summary>
        Task<ActionResponse<Invoice>> SaveCOGAsync(ActionRequest request, Requests.Invoice Invobj, List<InvoiceItem> invoiceiteminfo);
        /// <summary>
        /// ResaveCOG and several members after it drop the Async suffix but still return Task and
        /// must be awaited. UpdateCOGsForInvoice takes its invoice list as an ExpandoObject.
        /// </summary>
        Task<ActionResponse<Invoice>> ResaveCOG(ActionRequest request, System.DateTime FromDate, System.DateTime ToDate, int InvoiceTypeId);
        Task<ActionResponse<Invoice>> UpdateCOGsForInvoice(ActionRequest request, ExpandoObject InvoiceList);
        Task<SelectResponse<List<Invoice>>> GetActiveInvoices(SelectRequest request, long organizatonid, long lobid);
        Task<SelectResponse<InvoiceRow>> GetITP_LoyaltyPoints(SelectRequest request, long organizationid, long lobid);
        /// <summary>
        /// Takes an Invoice info object directly rather than an id or a request shape.
        /// </summary>
        Task<ActionResponse> AdjustLoyaltyPOints(ActionRequest request,Invoice invoiceinfo);
        Task<ActionResponse> ITP_SaveInvoice(ActionRequest request, long InvoiceId);

        Task<SelectResponse<long>> GetStageIdByInvoiceTypeandRefStatus(SelectRequest srequest, int InvoiceTypeId, int RefStatusId);
        /// <summary>
        /// TenureType is passed as a raw int and the result is a decimal inside a response.
        /// </summary>
        Task<SelectResponse<decimal>> GetCustomerMonthlyAverageAsync(SelectRequest request, long OrganizationId,int TenureType);
    }
}
