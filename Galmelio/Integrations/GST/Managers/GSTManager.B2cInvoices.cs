/*
 * Turns sales invoices into two kinds of return payload objects: large-invoice entries with one
 * invoice each and numbered per-rate item lines, and small-invoice rows with one entry per queried
 * row. Both builders first merge the requested invoice ids with any ids marked for deletion. They
 * then take the requested rates, or the deleted rates when none are requested, and pass both lists
 * as filters to a query method. The large-invoice query filters a grouped view by invoice type,
 * seller tax number, date range and tax classification, then deserializes the JSON it gets back.
 * Delete requests produce entries flagged "D" that carry only identifying fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Integrations.GST.Infos;
using Galmelio.Integrations.GST.Providers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data;
using Unibase.Data.Enums;
using Galmelio.Integrations.GST.Requests;
using Unibase.Core.Helpers;
namespace Galmelio.Integrations.GST.Managers
{
    internal partial class GSTManager : BaseManager, IGSTManager
    {

        /// <summary>
        /// Queries the matching large invoices and turns each into one B2clInvoices entry with a
        /// single invoice detail. The entry is a full one, a deletion marker or nothing, depending
        /// on DeleteInvoices. Invoice numbers longer than 16 characters are left out and reported
        /// through Message while Status stays Success.
        /// </summary>
        public async Task<SelectResponse<List<B2clInvoices>>> BuildB2clDataAsync(SelectRequest request, GSTR1Data obj, TaxclassandInvoiceData item)
        {
            List<B2clInvoices> b2clData = new List<B2clInvoices>();
            var srequest = SelectRequest.FromRequest(request);
            string Error = string.Empty;
            // Holds the requested ids and the deleted ids as one comma-joined string, so both sets
            // go into one filter list.
            string InvoiceIdString = string.Empty;
            string DeletedInvoice = string.Empty;
            string Rates = string.Empty;
            if (item.InvoiceId != null)
            {
                if (item.InvoiceId.Count > 0)
                    InvoiceIdString = string.Join(",", item.InvoiceId);
            }
            if (item.DeleteInvoices != null && item.DeleteInvoices.DeletedInvoiceIds != null)
                DeletedInvoice = string.Join(",", item.DeleteInvoices.DeletedInvoiceIds);

            // Joining with a comma and trimming copes with either side being empty. Ids [5,7] and
            // no deletions give "5,7," and then "5,7". No ids and deletions [9] give ",9" and then
            // "9". Both empty give "", which means no id filter.
            InvoiceIdString = InvoiceIdString + "," + DeletedInvoice;
            InvoiceIdString = InvoiceIdString.Trim(',');

            // Requested rates win. The deleted rates are used only when no rates are requested or
            // the rate list is empty.
            if (item.Rates != null || item.DeleteInvoices != null)
            {
                if (item.Rates != null && item.Rates.Count > 0)
                    Rates = string.Join(",", item.Rates);
                else if (item.DeleteInvoices != null)
                {
                    if (item.DeleteInvoices.DeletedRates != null)
                    Rates = string.Join(",", item.DeleteInvoices.DeletedRates);
                }
            }
            List<long> invids = new List<long>();
            List<decimal> ratelist = new List<decimal>();
            // The joined strings are split back and parsed with Convert.ToInt64 and
            // Convert.ToDecimal. An empty string leaves the list empty, and the query then adds no
            // IN condition for it.
            if (!string.IsNullOrEmpty(InvoiceIdString)) invids = new List<long>(Array.ConvertAll(InvoiceIdString.Split(','), new Converter<string, long>(Convert.ToInt64)));
            if (!string.IsNullOrEmpty(Rates)) ratelist = new List<decimal>(Array.ConvertAll(Rates.Split(','), new Converter<string, decimal>(Convert.ToDecimal)));

            var invoices = await GetB2clargeInvoicesAsync(srequest, obj.FromDate, obj.ToDate, obj.InvoiceTypeId, obj.GstNo, invids, ratelist);

            // Only a non-empty result builds entries; when nothing matches, "No Data Found" is
            // returned with Failure status. A null Result from the query step also gives that response.
            if (invoices.Result != null && invoices.Result.Count > 0)
            {
                foreach (B2CLInvoices inv in invoices.Result)
                {
                    List<B2CLItems> B2clListItemDetails = new List<B2CLItems>();
                    // Runs one item-summary query per invoice; each summary row becomes one item
                    // line.
                    var Invoiceitemdetails = await GetInvoiceItemGSTSummaryAsync(srequest, inv.InvoiceId);

                    if (Invoiceitemdetails.Result.Count > 0)
                    {
                        // Item numbers restart at 1 for every invoice and go up by one per summary
                        // row, so three rows give num 1, 2 and 3.
                        int i = 1;
                        foreach (InvoiceItemGSTSummary intitem in Invoiceitemdetails.Result)
                        {
                            B2CLItems items = new B2CLItems();
                            B2ClItemDetails itm_det = new B2ClItemDetails();
                            items.num = i;
                                var itms = intitem;
                                itm_det.rt = itms.Rate;
                                itm_det.txval = itms.TaxableValue;
                                itm_det.iamt = itms.IGST;
                                // Cess is always reported as zero, whatever the source row holds.
                                itm_det.csamt = 0m;
                                items.itm_det = itm_det;
                                B2clListItemDetails.Add(items);
                                i++;
                        }
                    }

                    B2clInvoices B2cl = new B2clInvoices();
                    // Uses only the first two characters of POS, so POS must be at least two
                    // characters long or Substring throws.
                    B2cl.pos = inv.POS.Substring(0, 2);
                    List<b2clInvoiceDetails> b2clinvsDetails = new List<b2clInvoiceDetails>();

                    //checking wheather all are deleted or not
                    bool deleteall = false;
                    List<long> DeletedInvoiceIds = new List<long>();
                    if (item.DeleteInvoices != null)
                    {
                        // IsDeleteAll takes priority over the id list and over the normal path.
                        deleteall = item.DeleteInvoices.IsDeleteAll;
                        if (item.DeleteInvoices.DeletedInvoiceIds != null)
                        {
                            if (item.DeleteInvoices.DeletedInvoiceIds.Count > 0)
                                DeletedInvoiceIds = item.DeleteInvoices.DeletedInvoiceIds;
                        }
                    }

                    // With delete-all set, every invoice is skipped. The method then returns
                    // Success with an empty list, not "No Data Found".
                    if (deleteall)
                    {
                        continue;
                    }
                    else if (DeletedInvoiceIds.Count > 0)
                    {
                        // Once deleted ids are given, only invoices in that list are emitted,
                        // flagged "D" with number and date only. For example, if the query returns
                        // invoices 5 and 9 and the deleted ids are [9], only 9 appears and 5 is
                        // dropped.
                        if (item.DeleteInvoices.DeletedInvoiceIds.Contains(inv.InvoiceId))
                        {
                            b2clInvoiceDetails b2clinvs = new b2clInvoiceDetails()
                            {
                                inum = inv.InvoiceNo,
                                idt = inv.InvoiceDate.ToString("dd-MM-yyyy"),
                                flag = "D"
                            };
                            b2clinvsDetails.Add(b2clinvs);
                            B2cl.inv = b2clinvsDetails;
                            b2clData.Add(B2cl);
                        }
                    }
                    else if (inv.InvoiceNo.Length <= 16)
                    {
                        // This is the normal path, reached only when the invoice number has 16
                        // characters or fewer. A 17-character number falls through to the error
                        // branch instead.
                        b2clInvoiceDetails b2clinvs = new b2clInvoiceDetails()
                        {
                            inum = inv.InvoiceNo,
                            idt = inv.InvoiceDate.ToString("dd-MM-yyyy"),
                            val = Convert.ToDecimal(inv.TotalAmount),
                            itms = B2clListItemDetails
                        };
                        b2clinvsDetails.Add(b2clinvs);
                        B2cl.inv = b2clinvsDetails;
                        b2clData.Add(B2cl);
                    }
                    else
                    {
                        // The offending invoice is omitted and the same message is set again for
                        // each one. The text contains "</br>" breaks meant for display.
                        Error = "Some InvoiceNo's are greater than 16 digits </br> InvoiceNo Should not be greater than 16 characters </br> Remaining Invoice's";
                    }
                }
                // Status is Success even when some invoices were left out; callers must check
                // Message to see that.
                return new SelectResponse<List<B2clInvoices>> { Result = b2clData, Message = Error, Status = ResponseStatus.Success };
            }
            return new SelectResponse<List<B2clInvoices>> { Message = "No Data Found", Status = ResponseStatus.Failure };
        }

        public async Task<SelectResponse<List<B2CLInvoices>>> GetB2clargeInvoicesAsync(SelectRequest request, DateTime fromdate, DateTime todate, int invoicetypeid, string GSTNo, List<long> Invoiceids, List<decimal> Rates)
        {
            // Starts from the filter already on the request, and every condition below is ANDed
            // onto it.
            Exp exp = request.Filter();
            exp &= Exp.Eq(B2CLInvoices.Property.InvoiceTypeId.ToString(), invoicetypeid);
            // An empty id or rate list adds no IN condition, so all ids or rates within the other
            // filters match.
            if (Invoiceids.Count > 0)
                exp &= Exp.In(B2CLInvoices.Property.InvoiceId.ToString(), Invoiceids);
            if (Rates.Count > 0)
                exp &= Exp.In(B2CLInvoices.Property.Rate.ToString(), Rates);
            exp &= Exp.Eq(B2CLInvoices.Property.FromGSTNo.ToString(), GSTNo);
            exp &= Exp.Between(B2CLInvoices.Property.InvoiceDate.ToString(), fromdate, todate);
            // Negating the Like drops rows whose InvoiceNo matches the "#" pattern.
            exp &= !Exp.Like(B2CLInvoices.Property.InvoiceNo.ToString(), "#");
            exp &= Exp.Eq(B2CLInvoices.Property.TaxClassificationId.ToString(), 2);
            SelectResponse<List<B2CLInvoices>> infolist = new SelectResponse<List<B2CLInvoices>>();
            // Rows are grouped by invoice and supply attributes and the tax amounts are summed.
            // Rate is not among the selected columns.
            var groupBy = new string[] { "InvoiceId", "InvoiceNo", "InvoiceDate", "TotalAmount", "SupplyType", "ModeOfSupply", "PlaceOfSupply", "cessamount", "InvoiceTypeId", "FromGSTNo" };
            string[] Cols = { "InvoiceId", "InvoiceNo", "InvoiceDate", "TotalAmount", "FromGSTNo", "InvoiceTypeId", "SupplyType", "cessamount", "ModeOfSupply", "PlaceOfSupply as POS", "sum(TaxableValue) as TaxableValue", "sum(IGST) as IGST", "sum(CGST) as CGST", "sum(SGST) as SGST" };
            // The SQL text and its parameters are both taken from this Select object, so the
            // placeholders and their values stay matched.
            var select = new Select().From(new string[] { "vw_galmeliotransact_b2cl" }).Where(exp).GroupBy(groupBy).Columns(Cols);
            string Sql = select.ToString();
            List<Parameter> Param = new List<Parameter>();
            // Sorts the request by supplytype ascending, and DefaultSort names the same column.
            request.SortBy(new SortList{
                new Sort("supplytype", SortOrder.Ascending)
            });
            var options = new SelectOptions
            {
                DefaultSort = "supplytype",
                Parameters = select.GetParameters(SqlDialect.Default()),
                Query = Sql.ToString(),
                __TableName = ""
            };
            // The table name is passed as empty because the full query is supplied through
            // options.
            SelectResponse<Json> ItemsList_Json = await base.GetJsonAsync(request, "", options);

            // Data must not be null. An empty string leaves Result null, and BuildB2clDataAsync
            // treats a null Result as "No Data Found".
            if (ItemsList_Json.Result.Data != "")
            {
                List<B2CLInvoices> infoList1 = JsonHelper.DeserializeJson<List<B2CLInvoices>>(ItemsList_Json.Result.Data);
                infolist.Result = new List<B2CLInvoices>();
                infolist.Result.AddRange(infoList1);
            }
            return infolist;
        }

        /// <summary>
        /// Builds one small-invoice row per queried row, filtered by invoice ids, rates, supply
        /// types and places of supply. The output differs for deletions by rate, other deletions
        /// and the normal case. Zero rows give an error response.
        /// </summary>
        public async Task<SelectResponse<List<B2csInvoices>>> BuildB2csDataAsync(SelectRequest srequest, GSTR1Data obj, TaxclassandInvoiceData item)
        {
            string InvoiceIdString = string.Empty;
            string DeletedInvoice = string.Empty;
            string Rates = string.Empty;
            string SupplyTypes = string.Empty;
            string Pos = string.Empty;
            List<B2csInvoices> b2csData = new List<B2csInvoices>();

            if (item.InvoiceId != null)
            {
                if (item.InvoiceId.Count > 0)
                    InvoiceIdString = string.Join(",", item.InvoiceId);
            }
            if (item.DeleteInvoices != null && item.DeleteInvoices.DeletedInvoiceIds != null)
                DeletedInvoice = string.Join(",", item.DeleteInvoices.DeletedInvoiceIds);

            // Merges requested and deleted ids the same way as the large-invoice builder, so ",9"
            // trims to "9".
            InvoiceIdString = InvoiceIdString + "," + DeletedInvoice;
            InvoiceIdString = InvoiceIdString.Trim(',');

            // Requested rates win. The deleted rates are used only when no rates are requested or
            // the rate list is empty.
            if (item.Rates != null || item.DeleteInvoices != null)
            {
                if (item.Rates != null && item.Rates.Count > 0)
                    Rates = string.Join(",", item.Rates);
                else if (item.DeleteInvoices != null)
                {
                    if (item.DeleteInvoices.DeletedRates != null)
                        Rates = string.Join(",", item.DeleteInvoices.DeletedRates);
                }
            }

            List<long> invids = new List<long>();

            if (item.Rates != null)
            {
                if (item.Rates.Count > 0)
                    Rates = string.Join(",", item.Rates);
                else if (item.DeleteInvoices != null)
                {
                    if (item.DeleteInvoices.DeletedRates != null)
                        Rates = string.Join(",", item.DeleteInvoices.DeletedRates);
                }
            }
            // item.SupplyType and item.Pos are read without a null check, so both must be
            // non-null. Empty lists leave those filters empty.
            if (item.SupplyType.Count > 0)
            {
                SupplyTypes = string.Join(",", item.SupplyType);
            }
            if (item.Pos.Count > 0)
            {
                Pos = string.Join(",", item.Pos);
            }
            List<decimal> ratelist = new List<decimal>();
            List<string> supplyTypes = new List<string>();
            List<string> pos = new List<string>();
            if (!string.IsNullOrEmpty(InvoiceIdString)) invids = new List<long>(Array.ConvertAll(InvoiceIdString.Split(','), new Converter<string, long>(Convert.ToInt64)));
            if (!string.IsNullOrEmpty(Rates)) ratelist = new List<decimal>(Array.ConvertAll(Rates.Split(','), new Converter<string, decimal>(Convert.ToDecimal)));
            // Supply types and places are split back into string lists. An empty string gives an
            // empty list instead of a list holding one empty entry.
            if (!string.IsNullOrEmpty(SupplyTypes)) supplyTypes = new List<string>(SupplyTypes.Split(','));
            if (!string.IsNullOrEmpty(Pos)) pos = new List<string>(Pos.Split(','));

            // The selected-invoices flag is passed along unchanged together with the filter lists.
            var invoices = await GetB2csInvoicesAsync(srequest, obj.FromDate, obj.ToDate, obj.InvoiceTypeId, obj.GstNo, invids, ratelist, supplyTypes, pos, item.isSelectedInvoicesChecked);
            // Result must be non-null here, because Count is read without a check.
            if (invoices.Result.Count > 0)
            {
                // Each query row gives at most one output row. Rows are not merged here, so any
                // grouping has to come from the query.
                for (int i = 0; i < invoices.Result.Count; i++)
                {
                    var invcdata = invoices.Result[i];
                    B2csInvoices B2cs = new B2csInvoices();
                    // A delete request that has a rate list emits only rows at a deleted rate,
                    // flagged "D" with no amounts. Rows at any other rate are skipped.
                    if (item.DeleteInvoices != null)
                    {
                        if (item.DeleteInvoices.DeletedRates != null)
                        {
                            // Rate matching uses List.Contains, so the row's decimal rate must
                            // equal a deleted rate exactly.
                            if (item.DeleteInvoices.DeletedRates.Contains(invcdata.Rate))
                            {
                                B2cs.sply_ty = invcdata.SupplyType;
                                B2cs.rt = invcdata.Rate;
                                B2cs.typ = invcdata.ModeOfSupply;
                                B2cs.pos = invcdata.POS.Substring(0, 2);
                                B2cs.flag = "D";
                            }
                            else
                                continue;
                        }
                        else
                        {
                            // A delete request without a rate list still emits full rows with
                            // amounts and no "D" flag. The e-commerce field etin takes ToGSTNo.
                            B2cs.sply_ty = invcdata.SupplyType;
                            B2cs.rt = invcdata.Rate;
                            B2cs.typ = invcdata.ModeOfSupply;
                            B2cs.etin = invcdata.ToGSTNo;
                            B2cs.pos = invcdata.POS.Substring(0, 2);
                            B2cs.txval = invcdata.TaxableValue;
                            B2cs.iamt = invcdata.IGST;
                            B2cs.camt = invcdata.CGST;
                            B2cs.samt = invcdata.SGST;
                            B2cs.csamt = 0;
                        }
                    }
                    else
                    {
                        // On the normal path every row gives a full entry. etin ends up holding
                        // ToGSTNo, and cess is set to zero.
                        B2cs.sply_ty = invcdata.SupplyType;
                        B2cs.rt = invcdata.Rate;
                        B2cs.typ = invcdata.ModeOfSupply;
                        B2cs.pos = invcdata.POS.Substring(0, 2);
                        B2cs.etin = invcdata.FromGSTNo; ;
                        B2cs.etin = invcdata.ToGSTNo;
                        B2cs.txval = invcdata.TaxableValue;
                        B2cs.iamt = invcdata.IGST;
                        B2cs.camt = invcdata.CGST;
                        B2cs.samt = invcdata.SGST;
                        B2cs.csamt = 0;
                    }
                    // Rows from either branch are added. Only the deleted-rate branch can skip a
                    // row, through continue.
                    b2csData.Add(B2cs);
                }

                // Returns Success with all the built rows. When the query finds nothing, the else
                // branch returns an error response with the message "No Data Found".
                return new SelectResponse<List<B2csInvoices>> { Result = b2csData, Status = ResponseStatus.Success };
            }
            else
                return SelectResponse<List<B2csInvoices>>.CreateErrorResponse("Error", "No Data Found");

        }
    }
}
