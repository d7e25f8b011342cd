using Galmelio.Integrations.GST.Enums;
using Galmelio.Integrations.GST.Infos;
using Galmelio.Integrations.GST.Providers;
using Galmelio.Integrations.GST.Requests;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Unibase.Core;

namespace Galmelio.Integrations.GST.Managers
{
    /// <summary>
    /// Contract for the GST manager. The Get methods read invoices for a date range, invoice type
    /// and GST number, narrowed by optional invoice id and rate lists. The Build methods turn a
    /// GSTR1Data object and a TaxclassandInvoiceData item into section data for one classification.
    /// SaveGSTRToGSTPortalAsync takes a GSTR1Data object and returns an ActionResponse.
    /// </summary>
    public interface IGSTManager : IManager
    {
        /// <summary>
        /// Infos.NilRatedInvoices is named in full because Providers.NilRatedInvoices, used by
        /// BuildNillRatedDataAsync, has the same simple name and both namespaces are imported.
        /// </summary>
        Task<SelectResponse<List<Infos.NilRatedInvoices>>> GetNillRatedInvoicesAsync(SelectRequest request, DateTime fromdate, DateTime todate, int invoicetypeid, string GSTNo, List<long> Invoiceids, List<decimal> Rates, bool isSelectedInvoicesChecked, List<string> SupplyTypes);
        Task<ActionResponse> SaveGSTRToGSTPortalAsync(ActionRequest ActionRequest, GSTR1Data gstobj);
        Task<SelectResponse<List<B2BInvoices>>> GetB2bInvoicesAsync(SelectRequest request, DateTime fromdate, DateTime todate, int invoicetypeid, string GSTNo,List<long> Invoiceids,List<decimal> Rates, bool isSelectedInvoicesChecked);
        /// <summary>
        /// Returns the per-rate tax rows described by InvoiceItemGSTSummary for the given invoice
        /// id.
        /// </summary>
        Task<SelectResponse<List<InvoiceItemGSTSummary>>> GetInvoiceItemGSTSummaryAsync(SelectRequest request, long Invoiceid);
        /// <summary>
        /// Unlike the other Get methods, this one takes a TaxClassificationId and has no rate list.
        /// </summary>
        Task<SelectResponse<List<Infos.SalesReturn>>> GetSalesReturnAsync(SelectRequest request, DateTime fromdate, DateTime todate, int invoicetypeid, string GSTNo, List<long> Invoiceids, int TaxClassificationId);
        Task<SelectResponse<List<B2clInvoices>>> BuildB2clDataAsync(SelectRequest request, GSTR1Data obj, TaxclassandInvoiceData item);
        Task<SelectResponse<List<B2bInvoice>>> BuildB2bDataAsync(SelectRequest request, GSTR1Data obj, TaxclassandInvoiceData item);
        Task<SelectResponse<List<B2CLInvoices>>> GetB2clargeInvoicesAsync(SelectRequest request, DateTime fromdate, DateTime todate, int invoicetypeid, string GSTNo, List<long> Invoiceids, List<decimal> Rates);
        /// <summary>
        /// This is the only method that also filters by lists of supply types and places of supply,
        /// alongside the selected-invoices flag.
        /// </summary>
        Task<SelectResponse<List<B2CSInvoices>>> GetB2csInvoicesAsync(SelectRequest request, DateTime fromdate, DateTime todate, int invoicetypeid, string GSTNo, List<long> Invoiceids, List<decimal> Rates, List<string> supplyTypes,List<string> pos,bool isSelectedInvoicesChecked);
        Task<SelectResponse<Providers.NilRatedInvoices>> BuildNillRatedDataAsync(SelectRequest request, GSTR1Data obj, TaxclassandInvoiceData item);    
        Task<SelectResponse<GSTInvoiceDetails>> GetGSTInvoiceAsync(SelectRequest request, long InvoiceId);

    }
}
