/*
 * Reads and writes GST return show-log rows, queries credit/debit note data for sales returns, and
 * builds B2B invoice payloads for GSTR1. The query methods add their conditions to the request's
 * existing filter with AND, then pass it to the base list or JSON helpers. Saving runs inside a
 * request transaction and commits or rolls back only when this call opened it. Deleting is a soft
 * update of the log row that the list query then filters out. The B2B builder merges selected and
 * deleted invoice ids and rates, fetches the invoices and their item summaries, and turns them
 * into B2bInvoice entries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Integrations.GST.Managers
{
    /// <summary>
    /// Represents the manager for GST managing store and retrieval of data.
    /// </summary>
    internal partial class GSTManager : BaseManager, IGSTManager
    {
        /// <summary>
        /// Returns active show-log rows for one integrator, tax classification and invoice type, on
        /// top of whatever filter the caller already set on the request.
        /// </summary>
        public async Task<SelectResponse<List<Galmelio.Integrations.GST.Infos.GSTRShowLog>>> GetGSTRShowLogListByIdAsync(SelectRequest request, long IntegratorId, long TaxclassificationId, int InvoiceTypeId)
        {
            // Starts from the caller's filter so that its conditions are kept and narrowed rather
            // than replaced.
            Exp exp = request.Filter();
            exp &= Exp.Eq(Galmelio.Integrations.GST.Infos.GSTRShowLog.Property.GSTIntegratorId.ToString(), IntegratorId);
            exp &= Exp.Eq(Galmelio.Integrations.GST.Infos.GSTRShowLog.Property.TaxclassificationId.ToString(), TaxclassificationId);
            exp &= Exp.Eq(Galmelio.Integrations.GST.Infos.GSTRShowLog.Property.InvoiceTypeId.ToString(), InvoiceTypeId);
            // Together these two conditions keep StatusId 1 and drop GSTStatusId 5, which are
            // exactly the values DeleteGSTRShowLogAsync writes (GSTStatusId 5, StatusId 3), so
            // soft-deleted rows disappear from this list.
            exp &= Exp.Eq(Galmelio.Integrations.GST.Infos.GSTRShowLog.Property.StatusId.ToString(), "1");
            exp &= !Exp.Eq(Galmelio.Integrations.GST.Infos.GSTRShowLog.Property.GSTStatusId.ToString(), "5");
            request.Filter(exp);

            return await GetListAsync<Galmelio.Integrations.GST.Infos.GSTRShowLog>(request);
        }
        /// <summary>
        /// Marks the matching show-log row as deleted by updating its status columns rather than
        /// removing it, and turns any exception into an error response with code "1".
        /// </summary>
        public async Task<ActionResponse> DeleteGSTRShowLogAsync(ActionRequest request, Galmelio.Integrations.GST.Requests.GSTRShowLog obj)
        {
            // The lookup request carries only the caller's identity, so no filters or sorting from
            // the action request affect which log row is found.
            SelectRequest srequest = new SelectRequest() { Identity = request.Identity };
            try
            {
                // The row is located by integrator, tax classification, GSTR1 type and POS; if
                // info.Result comes back null, reading GSTRLogId below throws and the catch
                // reports the exception message.
                var info = await GetGSTRLogByIdAsync(srequest, obj.GSTIntegratorId, obj.TaxclassificationId, obj.GSTR1Type, obj.POS);
                string Note = "Record has been deleted";
                // Only the row with the found GSTRLogId is updated, and no transaction is opened
                // here, so the update runs under whatever transaction the request already holds.
                Update sql = new Update("GalmelioTransact_GSTRShowLog").Value("Note", Note).Value("GSTStatusId", 5).Value("StatusId", 3).Where(Exp.Eq("GSTRLogId", info.Result.GSTRLogId));
                await _repository.ExecuteAsync(request, sql);
                return ActionResponse.CreateSuccessResponse("GSTRLog Updated Successfully");
            }
            catch (Exception ex)
            {
                return ActionResponse.CreateErrorResponse("1", ex.Message);
            }
        }
        /// <summary>
        /// Inserts or updates a show-log row: an existing row for the same integrator,
        /// classification, type and POS has its statuses and note overwritten, otherwise a new row
        /// is filled from the request object.
        /// </summary>
        public async Task<ActionResponse> SaveGSTRShowLogAsync(ActionRequest request, Galmelio.Integrations.GST.Requests.GSTRShowLog obj)
        {
            SelectRequest srequest = new SelectRequest() { Identity = request.Identity };
            // StartedLocal tells whether this call opened the transaction; commit and rollback are
            // guarded by it so that a transaction started by an outer caller is left for that
            // caller to finish.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync("SaveGSTRShowLogAsync"))
            {
                global::Integrations.GST.Entities.GSTRShowLogEntity entity = new global::Integrations.GST.Entities.GSTRShowLogEntity();
                try
                {
                    var info = await GetGSTRLogByIdAsync(srequest, obj.GSTIntegratorId, obj.TaxclassificationId, obj.GSTR1Type, obj.POS);
                    // An existing row is reused only when one was found and its GSTR1Type equals
                    // the requested one; otherwise a fresh entity is built.
                    if (info.Result != null && obj.GSTR1Type == info.Result.GSTR1Type)
                    {
                        // The stored entity is loaded first so that every column not set below
                        // keeps its saved value.
                        entity = await _repository.GetAsync<global::Integrations.GST.Entities.GSTRShowLogEntity>(srequest, info.Result.GSTRLogId);
                        // The id is set again from the lookup result so that SaveAsync targets
                        // that same row.
                        entity.__Id = info.Result.GSTRLogId;
                        entity.GSTStatusId = obj.GSTStatusId;
                        entity.SyncLogStatusId = obj.SyncLogStatusId;
                        entity.Note = obj.Note;
                    }
                    else
                    {
                        entity = new global::Integrations.GST.Entities.GSTRShowLogEntity();
                        entity.__IsNewEntity = true;
                        // The return-period condition is assigned, not ANDed, so the stage lookup
                        // filters on the return period alone and ignores the filter read on this
                        // line.
                        Exp exp = srequest.Filter();
                        exp = Exp.Eq(Galmelio.Integrations.GST.Infos.GSTIntegrator.Property.ReturnPeriod.ToString(), obj.ReturnPeriod);
                        srequest.Filter(exp);
                        var StageInfo = await GetGSTIntegratorStageByReturnPeriodAsync(srequest);
                        // StageId stays at its default when the stage lookup returns no response
                        // object.
                        if (StageInfo != null)
                        {
                            entity.StageId = StageInfo.Result.StageId;
                        }
                        entity.TaxclassificationId = obj.TaxclassificationId;
                        entity.ReturnPeriod = obj.ReturnPeriod;
                        entity.GSTStatusId = obj.GSTStatusId;
                        entity.GSTIntegratorId = obj.GSTIntegratorId;
                        entity.GSTR1Type = obj.GSTR1Type.ToString();
                        entity.InvoiceTypeId = obj.InvoiceTypeId;
                        entity.POS = obj.POS.ToString();
                        // Both branches leave SyncLogStatusId equal to the incoming value, so 0
                        // stays 0 and anything else is copied.
                        if (obj.SyncLogStatusId == 0)
                        {
                            entity.SyncLogStatusId = 0;
                        }
                        else
                            entity.SyncLogStatusId = obj.SyncLogStatusId;
                        // Only a GSTStatusId of 2 with a SyncLogStatusId other than 5 gets this
                        // note; for example 2 with 1 sets it, while 2 with 5 leaves Note at the
                        // new entity's default.
                        if (obj.GSTStatusId == 2 && obj.SyncLogStatusId != 5)
                            entity.Note = "Saved Successfully";

                    }
                    // The saved entity comes back in the result, and its GSTStatusId decides
                    // whether the work is committed.
                    var _result = await _repository.SaveAsync(request, entity);
                    // A saved GSTStatusId of 0 counts as failure, so the work is rolled back and
                    // an error response is returned.
                    if (_result.Result.GSTStatusId != 0)
                    {
                        if (requestTrans.StartedLocal)
                            await request.CommitTransactionAsync("SaveGSTRShowLogAsync");
                        return ActionResponse.CreateSuccessResponse("GSTR1ShowLog saved successfully");
                    }
                    else
                    {
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync("SaveGSTRShowLogAsync");
                        return ActionResponse.CreateErrorResponse("1", "GSTR1ShowLog saved with issue.");
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including a failed lookup or save, rolls back a locally
                    // started transaction before the message is returned.
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync("SaveGSTRShowLogAsync");
                    return ActionResponse.CreateErrorResponse("1", ex.Message);
                }
            }

        }

        /// <summary>
        /// Reads grouped credit/debit note lines for one supplier GSTIN, tax classification and
        /// return date range from a view, and deserializes the JSON result into SalesReturn
        /// objects.
        /// </summary>
        public async Task<SelectResponse<List<Galmelio.Integrations.GST.Infos.SalesReturn>>> GetSalesReturnAsync(SelectRequest request, DateTime fromdate, DateTime todate, int invoicetypeid, string GSTNo, List<long> Invoiceids, int TaxClassificationId)
        {
            Exp exp = request.Filter();
            // The invoice type condition is the fixed pair 7 and 3.
            int[] InvoiceTypeIds = new int[] { 7, 3 };
            exp &= Exp.In(Galmelio.Integrations.GST.Infos.SalesReturn.Property.InvoiceTypeId.ToString(), InvoiceTypeIds);

            // An empty id list adds no id condition, so every matching return in the date range is
            // included.
            if (Invoiceids.Count > 0)
                exp &= Exp.In(Galmelio.Integrations.GST.Infos.SalesReturn.Property.InvoiceId.ToString(), Invoiceids);
            exp &= Exp.Eq(Galmelio.Integrations.GST.Infos.SalesReturn.Property.FromGSTNo.ToString(), GSTNo);
            // Between is applied to ReturnDate using the two dates exactly as passed in.
            exp &= Exp.Between(Galmelio.Integrations.GST.Infos.SalesReturn.Property.ReturnDate.ToString(), fromdate, todate);
            exp &= !Exp.Like(Galmelio.Integrations.GST.Infos.SalesReturn.Property.InvoiceNo.ToString(), "#");
            exp &= Exp.Eq(Galmelio.Integrations.GST.Infos.SalesReturn.Property.TaxClassificationId.ToString(), TaxClassificationId);
            var SalesInfoList = new SelectResponse<List<Galmelio.Integrations.GST.Infos.SalesReturn>>();
            // Every selected column except the summed amount is listed here, so sum(totalamount)
            // is computed per distinct combination of these columns.
            string[] SalesGroupby = { "invoiceno", "POS", "ToGSTNo", "Invoiceid", "fromgstno", "invoicetypename", "creditnoteno", "creditnotedate", "reversecharge", "totalamount", "invoicedate" };
            // The aliases rename view columns to the names the SalesReturn objects are
            // deserialized from, for example SalesReturnNumber becomes creditnoteno; PreGSTRegime
            // is always the constant 'N'.
            string[] SalectedCols = { " 'N' as PreGSTRegime", "ToGSTNo", "PlaceOfSupply as POS", "Invoiceid", "fromgstno", "invoicetypename", "SalesReturnNumber as creditnoteno", "ReturnDate as creditnotedate", "reversecharge", "invoiceno", "invoicedate as invoicedate", "sum(totalamount) as invoicevalue " };
            var SelesSelect = new Unibase.Data.Sql.Select().From("vw_galmeliotransact_gstcrdrnotedetails").Where(exp).GroupBy(SalesGroupby).Columns(SalectedCols);

            var SalesSql = SelesSelect.ToString();
            var SalesParam = new List<Unibase.Data.Parameter>();

            // The built SQL text and its parameters are passed as a raw query, so an empty table
            // name is enough; the parameters come from the default SQL dialect.
            var SalesOptions = new SelectOptions()
            {
                DefaultSort = "creditnoteno",
                Parameters = SelesSelect.GetParameters(SqlDialect.Default()),
                Query = SalesSql.ToString(),
                __TableName = "",
            };
            // This replaces any sort the caller set, so results always come back ordered by credit
            // note number ascending.
            request.SortBy(new Unibase.Data.Sorting.SortList { new Unibase.Data.Sorting.Sort("creditnoteno", Unibase.Data.Enums.SortOrder.Ascending) });
            var SalesItemsList_json = await base.GetJsonAsync(request, "", SalesOptions);
            // When the JSON data is an empty string, Result is never assigned and the caller gets
            // the response with no list set.
            if (SalesItemsList_json.Result.Data != "")
            {
                var SalesinfoList = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Galmelio.Integrations.GST.Infos.SalesReturn>>(SalesItemsList_json.Result.Data);
                SalesInfoList.Result = new List<Galmelio.Integrations.GST.Infos.SalesReturn>();
                SalesInfoList.Result.AddRange(SalesinfoList);
            }
            return SalesInfoList;
        }
        /// <summary>
        /// Builds the GSTR1 B2B entries for one tax classification and invoice selection: each
        /// returned invoice becomes its own B2bInvoice holding a single invoice detail, either a
        /// full one with rate-wise items or a delete marker.
        /// </summary>
        public async Task<SelectResponse<List<Galmelio.Integrations.GST.Providers.B2bInvoice>>> BuildB2bDataAsync(SelectRequest request, Galmelio.Integrations.GST.Requests.GSTR1Data obj, Galmelio.Integrations.GST.Requests.TaxclassandInvoiceData item)
        {
            List<Galmelio.Integrations.GST.Providers.B2bInvoice> b2bData = new List<Galmelio.Integrations.GST.Providers.B2bInvoice>();
            List<Galmelio.Integrations.GST.Infos.B2BInvoices> b2binvoiceslist = new List<Galmelio.Integrations.GST.Infos.B2BInvoices>();
            var srequest = Unibase.Platform.Data.SelectRequest.FromRequest(request);
            var Error = string.Empty;
            string InvoiceIdString = string.Empty;
            string DeletedInvoice = string.Empty;
            string Rates = string.Empty;
            // Selected and deleted ids are joined into one comma list; for example selected
            // [10,11] and deleted [12] give "10,11,12", while no selection and deleted [12] give
            // ",12", which the Trim reduces to "12".
            if (item.InvoiceId != null)
            {
                if (item.InvoiceId.Count > 0)
                    InvoiceIdString = string.Join(",", item.InvoiceId);
            }
            if (item.DeleteInvoices != null && item.DeleteInvoices.DeletedInvoiceIds != null)
                DeletedInvoice = string.Join(",", item.DeleteInvoices.DeletedInvoiceIds);
            InvoiceIdString = InvoiceIdString + "," + DeletedInvoice;
            InvoiceIdString = InvoiceIdString.Trim(',');
            // Rates come from item.Rates when it has entries, otherwise from the deleted rates, so
            // the two sources are never combined.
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
            // Empty strings leave the lists empty, and the comma strings are parsed back into
            // longs and decimals for the invoice query.
            if (!string.IsNullOrEmpty(InvoiceIdString))
                invids = new List<long>((Array.ConvertAll(InvoiceIdString.Split(','), Convert.ToInt64)));
            if (!string.IsNullOrEmpty(Rates))
                ratelist = new List<decimal>((Array.ConvertAll(Rates.Split(','), Convert.ToDecimal)));
            // Invoices are fetched with the merged ids and rates plus the flag that says whether
            // the selected invoices were checked.
            var invoices = await GetB2bInvoicesAsync(srequest, obj.FromDate, obj.ToDate, obj.InvoiceTypeId, obj.GstNo, invids, ratelist, item.isSelectedInvoicesChecked);
            if (invoices.Result.Count > 0)
            {
                foreach (var inv in invoices.Result)
                {
                    List<Galmelio.Integrations.GST.Providers.Items> ListItemDetails = new List<Galmelio.Integrations.GST.Providers.Items>();
                    // Item summaries are fetched once per invoice, and each summary line becomes
                    // an item numbered from 1 in the order returned, with cess fixed at 0.
                    var Invoiceitemdetails = await GetInvoiceItemGSTSummaryAsync(srequest, inv.InvoiceId);
                    if (Invoiceitemdetails.Result.Count > 0)
                    {
                        int i = 1;
                        foreach (var intitem in Invoiceitemdetails.Result)
                        {
                            Galmelio.Integrations.GST.Providers.Items items = new Galmelio.Integrations.GST.Providers.Items();
                            Galmelio.Integrations.GST.Providers.ItemDetails itm_det = new Galmelio.Integrations.GST.Providers.ItemDetails();

                            items.num = i;
                            var itms = intitem;
                            itm_det.rt = itms.Rate;
                            itm_det.txval = itms.TaxableValue;
                            itm_det.iamt = itms.IGST;
                            itm_det.camt = itms.CGST;
                            itm_det.samt = itms.SGST;
                            itm_det.csamt = 0;

                            items.itm_det = itm_det;
                            ListItemDetails.Add(items);
                            i = i + 1;
                        }

                    }
                    // Only tax classification 1 produces entries; for any other classification the
                    // item summaries are still fetched but nothing is added, so the result can be
                    // a success with an empty list.
                    if (item.TaxclassificationId == 1)
                    {
                        if (!string.IsNullOrEmpty(inv.InvoiceNo))
                        {
                            Galmelio.Integrations.GST.Providers.B2bInvoice B2b = new Galmelio.Integrations.GST.Providers.B2bInvoice();
                            // Spaces are removed from the counterparty GSTIN; a missing GSTIN
                            // leaves ctin unset.
                            if (!string.IsNullOrEmpty(inv.GSTIN))
                                B2b.ctin = inv.GSTIN.Replace(" ", "");
                            List<Galmelio.Integrations.GST.Providers.InvoicesDetails> b2binvsDetails = new List<Galmelio.Integrations.GST.Providers.InvoicesDetails>();
                            // When DeleteInvoices is present, only invoices listed among the
                            // deleted ids are emitted, as entries with flag "D" and just the
                            // number and date, and the full-entry branch below is skipped for
                            // every invoice.
                            if (item.DeleteInvoices != null)
                            {
                                if (item.DeleteInvoices.DeletedInvoiceIds != null)
                                {
                                    if (item.DeleteInvoices.DeletedInvoiceIds.Count > 0)
                                    {
                                        if (item.DeleteInvoices.DeletedInvoiceIds.Contains(inv.InvoiceId))
                                        {
                                            Galmelio.Integrations.GST.Providers.InvoicesDetails b2binvs = new Galmelio.Integrations.GST.Providers.InvoicesDetails()
                                            {
                                                inum = inv.InvoiceNo,
                                                idt = inv.InvoiceDate.ToString("dd-MM-yyyy"),
                                                flag = "D",
                                            };
                                            b2binvsDetails.Add(b2binvs);
                                            B2b.inv = b2binvsDetails;
                                            b2bData.Add(B2b);
                                            // The "D_" prefix changes the invoice object itself
                                            // after its entry has already been built with the
                                            // plain number.
                                            inv.InvoiceNo = "D_" + inv.InvoiceNo;
                                        }
                                    }
                                }
                            }
                            else if (inv.InvoiceNo.Length <= 16)
                            {
                                // The invoice date is written as dd-MM-yyyy and pos takes the
                                // first two characters of POS, so a POS shorter than two
                                // characters throws here.
                                Galmelio.Integrations.GST.Providers.InvoicesDetails b2binvs = new Galmelio.Integrations.GST.Providers.InvoicesDetails()
                                {
                                    inum = inv.InvoiceNo,
                                    idt = inv.InvoiceDate.ToString("dd-MM-yyyy"),
                                    val = Convert.ToDecimal(inv.TotalAmount),
                                    pos = inv.POS.Substring(0, 2),
                                    rchrg = inv.ReverseCharge,
                                    inv_typ = inv.InvoiceTypeName,
                                    itms = ListItemDetails,
                                };
                                b2binvsDetails.Add(b2binvs);
                                B2b.inv = b2binvsDetails;
                                b2bData.Add(B2b);
                            }
                            else if (inv.InvoiceNo.Length > 16)
                            {
                                // The first invoice number longer than 16 characters stops the
                                // whole build and returns this error, discarding any entries
                                // already collected.
                                Error = "Some InvoiceNo's are greater than 16 digits </br> InvoiceNo Should not be greater than 16 characters </br> Remaining Invoice's";
                                return new SelectResponse<List<Galmelio.Integrations.GST.Providers.B2bInvoice>>() { Message = Error, Status = ResponseStatus.ERROR };
                            }
                        }

                    }
                }
                // Success is returned whenever the query found invoices, even if none of them
                // produced an entry.
                return new SelectResponse<List<Galmelio.Integrations.GST.Providers.B2bInvoice>>() { Result = b2bData, Status = ResponseStatus.SUCCESS };
            }
            else
            {
                // An empty invoice query result is reported as an error rather than as an empty
                // success.
                return new SelectResponse<List<Galmelio.Integrations.GST.Providers.B2bInvoice>>() { Message = "No Data Found", Status = ResponseStatus.ERROR };
            }

        }
    }
}
