/*
 * Composes a filter per GSTR1 section and reads that section's rows as a list, or one invoice's
 * details or item tax summary by its id. Each section read starts from the invoice type, adds an
 * In filter for each optional list that has entries, then pins the seller GSTIN and the inclusive
 * date range. The B2B and B2CS reads also drop invoice numbers that Like-match "#" and keep only
 * their tax classification. BuildNillRatedDataAsync turns an item's selections into these lists,
 * calls the nil read and maps its rows to the portal's nil section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Integrations.GST.Infos;
using Galmelio.Integrations.GST.Providers;
using Galmelio.Integrations.GST.Requests;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Integrations.GST.Managers
{
    /// <summary>
    /// The section reads the return builders call: each takes the rows of one seller GSTIN, invoice
    /// type and date range from its view, narrowed by the selected invoices, rates, supply types
    /// and places of supply when they are given.
    /// </summary>
    internal partial class GSTManager
    {
        /// <summary>
        /// Every list argument must be non-null because Count is read on each; an empty list adds
        /// no filter, so empty Rates reads every rate.
        /// </summary>
        public async Task<SelectResponse<List<B2BInvoices>>> GetB2bInvoicesAsync(SelectRequest request, DateTime fromdate, DateTime todate, int invoicetypeid, string GSTNo, List<long> Invoiceids, List<decimal> Rates, bool isSelectedInvoicesChecked)
        {
            var srequest = SelectRequest.FromRequest(request);
            Exp exp = Exp.Eq(B2BInvoices.Property.InvoiceTypeId.ToString(), invoicetypeid);
            // Invoice ids narrow the read only when the selection box is checked and ids were
            // given; checked with an empty list reads the whole range, not nothing.
            if (isSelectedInvoicesChecked && Invoiceids.Count > 0)
                exp &= Exp.In(B2BInvoices.Property.InvoiceId.ToString(), Invoiceids);
            if (Rates.Count > 0)
                exp &= Exp.In(B2BInvoices.Property.Rate.ToString(), Rates);
            exp &= Exp.Eq(B2BInvoices.Property.FromGSTNo.ToString(), GSTNo);
            exp &= Exp.Between(B2BInvoices.Property.InvoiceDate.ToString(), fromdate, todate);
            exp &= !Exp.Like(B2BInvoices.Property.InvoiceNo.ToString(), "#");
            // The B2B view is further kept to the B2B tax classification, so a B2C invoice in the
            // same range is not returned.
            exp &= Exp.Eq(B2BInvoices.Property.TaxClassificationId.ToString(), (int)Enums.TaxClassification.B2B);
            srequest.Filter(exp);
            return await GetListAsync<B2BInvoices>(srequest);
        }

        /// <summary>
        /// Same composition as the B2B read, plus optional supply type and place-of-supply lists,
        /// restricted to the B2C small classification.
        /// </summary>
        public async Task<SelectResponse<List<B2CSInvoices>>> GetB2csInvoicesAsync(SelectRequest request, DateTime fromdate, DateTime todate, int invoicetypeid, string GSTNo, List<long> Invoiceids, List<decimal> Rates, List<string> supplyTypes, List<string> pos, bool isSelectedInvoicesChecked)
        {
            var srequest = SelectRequest.FromRequest(request);
            Exp exp = Exp.Eq(B2CSInvoices.Property.InvoiceTypeId.ToString(), invoicetypeid);
            if (isSelectedInvoicesChecked && Invoiceids.Count > 0)
                exp &= Exp.In(B2CSInvoices.Property.InvoiceId.ToString(), Invoiceids);
            if (Rates.Count > 0)
                exp &= Exp.In(B2CSInvoices.Property.Rate.ToString(), Rates);
            if (supplyTypes.Count > 0)
                exp &= Exp.In(B2CSInvoices.Property.SupplyType.ToString(), supplyTypes);
            if (pos.Count > 0)
                exp &= Exp.In(B2CSInvoices.Property.POS.ToString(), pos);
            exp &= Exp.Eq(B2CSInvoices.Property.FromGSTNo.ToString(), GSTNo);
            exp &= Exp.Between(B2CSInvoices.Property.InvoiceDate.ToString(), fromdate, todate);
            exp &= !Exp.Like(B2CSInvoices.Property.InvoiceNo.ToString(), "#");
            exp &= Exp.Eq(B2CSInvoices.Property.TaxClassificationId.ToString(), (int)Enums.TaxClassification.B2cSmall);
            srequest.Filter(exp);
            return await GetListAsync<B2CSInvoices>(srequest);
        }

        /// <summary>
        /// Unlike the B2B and B2CS reads, neither the "#" invoice-number filter nor a tax
        /// classification filter is added here.
        /// </summary>
        public async Task<SelectResponse<List<Infos.NilRatedInvoices>>> GetNillRatedInvoicesAsync(SelectRequest request, DateTime fromdate, DateTime todate, int invoicetypeid, string GSTNo, List<long> Invoiceids, List<decimal> Rates, bool isSelectedInvoicesChecked, List<string> SupplyTypes)
        {
            var srequest = SelectRequest.FromRequest(request);
            Exp exp = Exp.Eq(Infos.NilRatedInvoices.Property.InvoiceTypeId.ToString(), invoicetypeid);
            if (isSelectedInvoicesChecked && Invoiceids.Count > 0)
                exp &= Exp.In(Infos.NilRatedInvoices.Property.InvoiceId.ToString(), Invoiceids);
            if (Rates.Count > 0)
                exp &= Exp.In(Infos.NilRatedInvoices.Property.Rate.ToString(), Rates);
            if (SupplyTypes.Count > 0)
                exp &= Exp.In(Infos.NilRatedInvoices.Property.SupplyType.ToString(), SupplyTypes);
            exp &= Exp.Eq(Infos.NilRatedInvoices.Property.FromGSTNo.ToString(), GSTNo);
            exp &= Exp.Between(Infos.NilRatedInvoices.Property.InvoiceDate.ToString(), fromdate, todate);
            srequest.Filter(exp);
            return await GetListAsync<Infos.NilRatedInvoices>(srequest);
        }

        public async Task<SelectResponse<List<InvoiceItemGSTSummary>>> GetInvoiceItemGSTSummaryAsync(SelectRequest request, long Invoiceid)
        {
            var srequest = SelectRequest.FromRequest(request);
            // The invoice id column is named with its galmeliotransact_invoices prefix, so the
            // filter is matched on that table's column.
            srequest.Filter(Exp.Eq("galmeliotransact_invoices." + InvoiceItemGSTSummary.Property.InvoiceId.ToString(), Invoiceid));
            return await GetListAsync<InvoiceItemGSTSummary>(srequest);
        }

        public async Task<SelectResponse<GSTInvoiceDetails>> GetGSTInvoiceAsync(SelectRequest request, long InvoiceId)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(GSTInvoiceDetails.Property.InvoiceId.ToString(), InvoiceId));
            return await GetSingleAsync<GSTInvoiceDetails>(srequest);
        }

        /// <summary>
        /// The nil section: one row a supply type with its exempt, nil-rated and non-GST amounts; a
        /// row whose three amounts are all zero is left out; a delete request flags the section "D".
        /// </summary>
        public async Task<SelectResponse<Providers.NilRatedInvoices>> BuildNillRatedDataAsync(SelectRequest request, GSTR1Data obj, TaxclassandInvoiceData item)
        {
            // Ids pass through only when the selection box is checked; null lists become empty
            // lists so the read's Count checks do not throw.
            var ids = item.isSelectedInvoicesChecked && item.InvoiceId != null ? item.InvoiceId : new List<long>();
            // Each rate is converted to decimal to match the decimal Rate column filter.
            var rates = item.Rates != null ? item.Rates.Select(Convert.ToDecimal).ToList() : new List<decimal>();
            var supplyTypes = item.SupplyType ?? new List<string>();
            var invoices = await GetNillRatedInvoicesAsync(request, obj.FromDate, obj.ToDate, obj.InvoiceTypeId, obj.GstNo, ids, rates, item.isSelectedInvoicesChecked, supplyTypes);
            var nil = new Providers.NilRatedInvoices { inv = new List<nilRatedDetails>() };
            // A delete request yields flag "D" with an empty inv list; the rows read above are not
            // used then.
            if (item.DeleteInvoices != null)
                nil.flag = "D";
            else
                foreach (var row in invoices.Result)
                {
                    // The supply type is upper-cased for the portal, so "intrb2b" becomes
                    // "INTRB2B"; the three amounts go through Convert.ToDecimal.
                    var detail = new nilRatedDetails
                    {
                        sply_ty = row.SupplyType.ToUpper(),
                        expt_amt = Convert.ToDecimal(row.ExemptedAmount),
                        nil_amt = Convert.ToDecimal(row.NilRatedSupplies),
                        ngsup_amt = Convert.ToDecimal(row.NonGstSuppies)
                    };
                    // A row is kept when any amount is non-zero: 0, 500, 0 is added, while 0, 0, 0
                    // is dropped.
                    if (detail.expt_amt != 0 || detail.nil_amt != 0 || detail.ngsup_amt != 0)
                        nil.inv.Add(detail);
                }
            // Status is Success on every path that reaches this line; the loop above reads
            // invoices.Result without a null check.
            return new SelectResponse<Providers.NilRatedInvoices> { Result = nil, Status = ResponseStatus.Success };
        }
    }
}
