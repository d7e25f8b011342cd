/*
 * Builds a GSTR-1 return from the request's tax classification items, sends it to the GST portal
 * through the integrator service, and records the outcome in the return's logs. A single pass over
 * the items fills payload lists for each section (B2B, B2CS, B2CL, nil rated, credit notes, HSN).
 * The same pass keeps the source rows and the section log entries behind them, in locals shared
 * across the whole method. Once the "gst_retsave" call accepts the serialized payload, the job's
 * stage moves to "Saved" and the section and invoice logs are written through the log methods. A
 * "gst_retstatus" call then fetches the portal's status, and its error report entries are written
 * back to the logs as failures.
 */
using Galmelio.Extensions.Transact.Dtos;
using Galmelio.Integrations.GST.Infos;
using Galmelio.Integrations.GST.Providers;
using Galmelio.Integrations.GST.Requests;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using Unibase.Platform.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using System.Collections;
using Integrations.GST.Requests;
using Unibase.Configurations;

namespace Galmelio.Integrations.GST.Managers
{

    internal partial class GSTManager : BaseManager, IGSTManager
    {

        /// <summary>
        /// Generate Return tax summary and it send to gst portal 
        /// </summary>
        /// <returns>ActionResponse</returns>
        [ActionMethod(ApiName = "SaveGSTRToGSTPortal", AppName = "integrations", Description = "get input settings", UniqueName = "galmelio_integrations_gst_savegstrtogstportal", MethodName = "savegstrtogstportal", ModuleName = "gst", PackageName = "galmelio")]
        public async Task<ActionResponse> SaveGSTRToGSTPortalAsync(ActionRequest request, GSTR1Data obj)
        {
            // HSN rows in payload form. They reach the payload only through hsndata.data, which is
            // assigned only when the HSN query returns rows.
            List<Providers.HsnSummary> hsninvoiceslist = new List<Providers.HsnSummary>();
            // The HSN section of the payload. Its data stays null unless HSN rows are found, and
            // its flag becomes "D" when the item asks for the HSN summary to be deleted.
            HsnData hsndata = new HsnData();
            // Nil-rated detail rows from every nil-rated row that passes the amount check. The
            // list becomes nillInv.inv once a nil-rated item has run.
            List<nilRatedDetails> Nil = new List<nilRatedDetails>();
            // One B2B payload entry per B2B invoice that passes the 16-character check, including
            // invoices sent only as deletions. It is attached to the payload only when non-empty.
            List<B2bInvoice> b2bData = new List<B2bInvoice>();
            // One B2CS payload entry per B2CS row that is not skipped. There is no grouping by
            // rate or place of supply at this point; each row is sent as it comes from the query.
            List<B2csInvoices> b2csData = new List<B2csInvoices>();
            // B2CL payload entries. Depending on the delete path, one invoice can add more than
            // one entry here.
            List<B2clInvoices> b2clData = new List<B2clInvoices>();
            // The nil-rated section object. Its flag becomes "D" when a nil-rated item carries
            // delete data, and that flag also prefixes the section log type.
            Providers.NilRatedInvoices nillInv = new Providers.NilRatedInvoices();
            // Registered credit-note payload entries. The whole list is replaced from the last
            // classification-4 item that has credit notes.
            List<Providers.SalesReturn> CDNR = new List<Providers.SalesReturn>();
            // Unregistered credit-note payload entries. The whole list is replaced from the last
            // classification-9 item that has credit notes.
            List<CreditNoteUnRegisteredData> CDNUR = new List<CreditNoteUnRegisteredData>();
            ActionResponse<GSTR1JsonData> gstr1jsondata = new ActionResponse<GSTR1JsonData>();

            // This group of lists keeps the source rows of each section. The log loops after the
            // portal save read them to write or delete invoice logs.
            List<GSTR1Invoices> invoice = new List<GSTR1Invoices>();
            List<B2CSInvoices> b2csinvoiceslist = new List<B2CSInvoices>();
            List<B2CLInvoices> b2clinvoiceslist = new List<B2CLInvoices>();
            // Section log entries, written in two passes after the save: one pass saves or
            // deletes, and the last pass sweeps emptied sections. The B2CS error handling also
            // reads this list by index.
            List<GSTR1ShowLog> GSTR1Log = new List<GSTR1ShowLog>();
            // B2B source rows kept for the invoice log. Rows marked for deletion carry Flag "D"
            // and a "D_" number prefix.
            List<B2BInvoices> b2binvoiceslist = new List<B2BInvoices>();
            // Every nil-rated row returned by the query. None is filtered out by the amount check
            // that decides the payload rows.
            List<Infos.NilRatedInvoices> nilratedinfoslist = new List<Infos.NilRatedInvoices>();
            // Credit notes of classification 4 that were sent, plus deleted notes of either
            // classification with their "D_" prefix. Classification-9 notes sent normally are not
            // added here.
            List<Infos.SalesReturn> salesreturninvoicelist = new List<Infos.SalesReturn>();
            // HSN source rows. Each one matches one payload row in hsninvoiceslist.
            List<Infos.HsnSummary> hsnsummaryinfolist = new List<Infos.HsnSummary>();
            // Also shared across all B2CS rows. GSTR1Log ends up holding the same object once per
            // row, carrying the values of the last row written.
            GSTR1ShowLog B2csTaxLog = new GSTR1ShowLog();
            // One shared instance for every classification item. Each GSTR1Log.Add below adds this
            // same object again, so a later change to Type, Flag or POS shows in every entry
            // already added.
            GSTR1ShowLog TaxLog = new GSTR1ShowLog();
            // Collects HTML-formatted notes joined with "</br>", for example about invoice numbers
            // that were too long. It is never part of the returned response.
            string Error = "";
            // A single select request carrying the caller's identity, reused for every lookup in
            // this method.
            var srequest = new SelectRequest(null) { Identity = request.Identity };
            // The payload object. Its header fields and sections are set only inside the obj check
            // below.
            GSTR1JsonData jsonObj = new GSTR1JsonData();
            // The payload is built only when a request object is given. Everything after the
            // payload build still reads obj.GstNo and obj.RtPeriod.
            if (!(obj is null))
            {
                if (!(obj.TaxClassificationData is null))
                {
                    // The branch is chosen by TaxclassificationId: 1 is B2B, 3 is B2CS, 2 is B2CL,
                    // 5 is nil rated, 4 or 9 with invoice type 1 are credit notes, and 10 is the
                    // HSN summary. Any other id only updates TaxLog and adds nothing.
                    foreach (var item in obj.TaxClassificationData)
                    {
                        // Flag is not reset for each item. A Flag set by an earlier item therefore
                        // stays on the shared log until a later branch sets it again.
                        TaxLog.TaxClassificationId = item.TaxclassificationId;
                        TaxLog.InvoiceTypeId = item.InvoiceTypeId;

                        if (item.TaxclassificationId == 1)
                        {
                            // Working text for the filters. The lists are joined into
                            // comma-separated strings and parsed back into typed lists before the
                            // query.
                            string InvoiceIdString = string.Empty;
                            string DeletedInvoice = string.Empty;
                            string Rates = string.Empty;

                            // In selected-invoice mode the chosen ids alone become the filter, and
                            // the delete data is not merged into it.
                            if (item.isSelectedInvoicesChecked && !(item.InvoiceId is null))
                            {
                                // The ids are joined into text here and split back into numbers
                                // below. The empty-string checks below stop Convert.ToInt64 from
                                // failing on "".
                                InvoiceIdString = string.Join(",", item.InvoiceId);
                            }
                            else
                            {
                                // Without selection, explicit ids win. Deleted ids are merged in
                                // only when no id list was given at all.
                                if (!(item.InvoiceId is null))
                                {
                                    // An empty id list leaves InvoiceIdString empty, so no id
                                    // filter is parsed from it.
                                    if (item.InvoiceId.Count > 0)
                                        InvoiceIdString = string.Join(",", item.InvoiceId);
                                }
                                else if (!(item.DeleteInvoices is null) && item.isSelectedInvoicesChecked)
                                {
                                    // string.Join throws ArgumentNullException when
                                    // DeletedInvoiceIds is null, so this path needs that list to
                                    // be set.
                                    DeletedInvoice = string.Join(",", item.DeleteInvoices.DeletedInvoiceIds);
                                    // When the id list is empty, this produces a leading comma,
                                    // for example ",12,15". The Trim on the next line turns it
                                    // into "12,15".
                                    InvoiceIdString = InvoiceIdString + ',' + DeletedInvoice;
                                    InvoiceIdString = InvoiceIdString.Trim(',');
                                    // Worked example: with deleted ids 12 and 15, the flag is
                                    // "Delete". With no deleted ids and IsDeleteAll false, it is
                                    // "Save".
                                    TaxLog.Flag = (item.DeleteInvoices.DeletedInvoiceIds.Count > 0 || item.DeleteInvoices.IsDeleteAll) ? "Delete" : "Save";
                                }
                                else
                                {
                                    // Reached when InvoiceId is null and either DeleteInvoices is
                                    // null or selection is off. It reads DeleteInvoices directly,
                                    // so in that case the caller must supply it.
                                    DeletedInvoice = string.Join(",", item.DeleteInvoices.DeletedInvoiceIds);
                                    InvoiceIdString = InvoiceIdString + ',' + DeletedInvoice;
                                    InvoiceIdString = InvoiceIdString.Trim(',');
                                    TaxLog.Flag = (item.DeleteInvoices.DeletedInvoiceIds.Count > 0 || item.DeleteInvoices.IsDeleteAll) ? "Delete" : "Save";
                                }
                            }
                            // Every B2B item stamps the shared log with "B2B". Later branches
                            // overwrite this same field.
                            TaxLog.Type = "B2B";
                            // For B2B, rates act as a filter only when delete data is present too.
                            // For example, Rates [18] with DeleteInvoices null leaves ratelist
                            // empty.
                            if (!(item.Rates is null) && !(item.DeleteInvoices is null))
                            {
                                // Explicit rates take precedence. DeletedRates is used only when
                                // the item's rate list is empty.
                                if (item.Rates.Count > 0)
                                    Rates = string.Join(",", item.Rates);
                                else if (!(item.DeleteInvoices is null))
                                {
                                    if (!(item.DeleteInvoices.DeletedRates is null))
                                        Rates = string.Join(",", item.DeleteInvoices.DeletedRates);
                                }
                            }

                            List<long> invids = new List<long>();
                            List<decimal> ratelist = new List<decimal>();
                            // This only runs when there is text to split. A value that is not a
                            // number throws FormatException here.
                            if (!string.IsNullOrEmpty(InvoiceIdString))
                                invids = new List<long>(Array.ConvertAll(InvoiceIdString.Split(','), Convert.ToInt64));
                            // Rates are parsed with Convert.ToDecimal under the current culture.
                            if (!string.IsNullOrEmpty(Rates))
                                ratelist = new List<decimal>(Array.ConvertAll(Rates.Split(','), Convert.ToDecimal));
                            // The query uses the request-level date range, invoice type and GSTIN,
                            // and this item's ids, rates and selection mode. Its Result must be
                            // non-null, because Count is read next.
                            var invoices = await GetB2bInvoicesAsync(srequest, obj.FromDate, obj.ToDate, obj.InvoiceTypeId, obj.GstNo, invids, ratelist, item.isSelectedInvoicesChecked);
                            if (invoices.Result.Count > 0)
                            {
                                // Each invoice is built in turn. Deleted invoices still take part,
                                // because the log loops need them.
                                foreach (var inv in invoices.Result)
                                {
                                    List<Items> ListItemDetails = new List<Items>();
                                    // One item-summary query per invoice. Its lines become the
                                    // invoice's numbered items in the payload.
                                    var Invoiceitemdetails = await GetInvoiceItemGSTSummaryAsync(srequest, inv.InvoiceId);
                                    if (Invoiceitemdetails.Result.Count > 0)
                                    {
                                        // The counter starts at 1 for every invoice. Two lines
                                        // give num 1 and 2.
                                        int i = 1;
                                        foreach (var intitem in Invoiceitemdetails.Result)
                                        {
                                            Items items = new Items();
                                            ItemDetails itm_det = new ItemDetails();
                                            // Item numbers start at 1 again for each invoice.
                                            items.num = i;
                                            var itms = intitem;
                                            // Item rate and tax values are copied from the summary
                                            // line. IGST, CGST and SGST map to iamt, camt and
                                            // samt.
                                            itm_det.rt = itms.Rate;
                                            itm_det.txval = itms.TaxableValue;
                                            itm_det.iamt = itms.IGST;
                                            itm_det.camt = itms.CGST;
                                            itm_det.samt = itms.SGST;
                                            // The cess amount is always sent as zero.
                                            itm_det.csamt = 0m;
                                            items.itm_det = itm_det;
                                            ListItemDetails.Add(items);
                                            i++;
                                        }
                                    }
                                    // Invoices whose number is null or empty add nothing to the
                                    // payload or to the invoice log.
                                    if (item.TaxclassificationId == 1 && !(string.IsNullOrEmpty(inv.InvoiceNo)))
                                    {
                                        // A new buyer entry is made for each invoice, so two
                                        // invoices to one buyer give two b2b entries with one inv
                                        // each.
                                        B2bInvoice B2b = new B2bInvoice();
                                        // Spaces are removed from the buyer GSTIN. For example,
                                        // "27 AB" becomes "27AB".
                                        if (!(string.IsNullOrEmpty(inv.GSTIN)))
                                            B2b.ctin = inv.GSTIN.Replace(" ", "");
                                        List<InvoicesDetails> b2binvsDetails = new List<InvoicesDetails>();
                                        // Delete-all path: an invoice is sent as a deletion only
                                        // when the show log already holds its number.
                                        if (!(item.DeleteInvoices is null) && item.DeleteInvoices.IsDeleteAll)
                                        {
                                            if (item.DeleteInvoices.IsDeleteAll)
                                            {
                                                // The log lookup matches on invoice number alone,
                                                // not on the job, so a number logged under any job
                                                // counts.
                                                var info = await GetGSTRShowLogByInvoiceNoAsync(srequest, inv.InvoiceNo);

                                                if (info != null)
                                                {
                                                    // A delete entry carries only the number, the
                                                    // day-month-year date and flag "D", with no amounts
                                                    // or items.
                                                    var b2binvs = new InvoicesDetails
                                                    {
                                                        inum = inv.InvoiceNo,
                                                        idt = inv.InvoiceDate.ToString("dd-MM-yyyy"),
                                                        flag = "D",

                                                    };
                                                    b2binvsDetails.Add(b2binvs);
                                                    B2b.inv = b2binvsDetails;
                                                    // Flag "D" sends this invoice down the delete path
                                                    // of the B2B log loop. The full entry below is also
                                                    // not added for it.
                                                    inv.Flag = "D";
                                                    // The "D_" prefix marks the invoice for deletion
                                                    // when the logs are written. It adds two characters,
                                                    // so it counts toward the 16-character check below;
                                                    // for example, a 15-character number becomes 17 and
                                                    // is skipped.
                                                    inv.InvoiceNo = "D_" + inv.InvoiceNo;
                                                }
                                            }
                                        }
                                        else if (!(item.DeleteInvoices is null))
                                        {
                                            // The specific-ids path runs only when delete-all is
                                            // off and delete data exists.
                                            if (!(item.DeleteInvoices.DeletedInvoiceIds is null))
                                            {
                                                if (item.DeleteInvoices.DeletedInvoiceIds.Count > 0)
                                                {
                                                    // The invoice is matched by its numeric id. Ids not
                                                    // in the list are built as ordinary invoices below.
                                                    if (item.DeleteInvoices.DeletedInvoiceIds.Contains(inv.InvoiceId))
                                                    {
                                                        var b2binvs = new InvoicesDetails
                                                        {
                                                            inum = inv.InvoiceNo,
                                                            idt = inv.InvoiceDate.ToString("dd-MM-yyyy"),
                                                            flag = "D",

                                                        };
                                                        b2binvsDetails.Add(b2binvs);
                                                        B2b.inv = b2binvsDetails;
                                                        inv.Flag = "D";
                                                        // Same marking as the select-all path: the flag and
                                                        // the "D_" prefix are what the log loops read later.
                                                        inv.InvoiceNo = "D_" + inv.InvoiceNo;
                                                    }
                                                }
                                            }
                                        }
                                        // Invoice numbers longer than 16 characters are left out
                                        // of the payload and out of the invoice log. Only the
                                        // Error text records them.
                                        if (!(inv.InvoiceNo.Length > 16))
                                        {
                                            // The full entry takes its value from TotalAmount, and
                                            // its place of supply from the first two characters of
                                            // POS. POS must be at least two characters, or
                                            // Substring throws.
                                            var b2binvs = new InvoicesDetails
                                            {

                                                inum = inv.InvoiceNo,
                                                idt = inv.InvoiceDate.ToString("dd-MM-yyyy"),
                                                val = Convert.ToDecimal(inv.TotalAmount),
                                                pos = inv.POS.Substring(0, 2),
                                                rchrg = inv.ReverseCharge,
                                                inv_typ = inv.InvoiceTypeName,
                                                itms = ListItemDetails
                                            };
                                            // For a deleted invoice the entry list keeps only its
                                            // delete entry. An ordinary invoice gets this full
                                            // entry instead.
                                            if (inv.Flag != "D")
                                                b2binvsDetails.Add(b2binvs);
                                            // The buyer entry and the source row are added for
                                            // deleted and ordinary invoices alike, as long as the
                                            // number passed the length check.
                                            B2b.inv = b2binvsDetails;
                                            b2bData.Add(B2b);
                                            b2binvoiceslist.Add(inv);
                                        }
                                        else { Error = "Some InvoiceNo's are greater than 16 digits </br> InvoiceNo Should not be greater than 16 characters </br> Remaining Invoice's"; };

                                    }
                                }
                                // The B2B section log entry is added once per B2B item, and only
                                // when its query returned invoices.
                                GSTR1Log.Add(TaxLog);
                            }
                        }
                        else if (item.TaxclassificationId == 3)
                        {
                            string InvoiceIdString = string.Empty;
                            string DeletedInvoice = string.Empty;
                            string Rates = string.Empty;
                            string SupplyTypes = string.Empty;
                            string Pos = string.Empty;
                            // B2CS follows the same id rules as B2B, but sets no flag here. The
                            // B2CS flag is computed per row in the loop below.
                            if (item.isSelectedInvoicesChecked && !(item.InvoiceId is null))
                            {
                                InvoiceIdString = string.Join(",", item.InvoiceId);
                            }
                            else
                            {
                                if (!(item.InvoiceId is null))
                                {
                                    if (item.InvoiceId.Count > 0)
                                        InvoiceIdString = string.Join(",", item.InvoiceId);
                                }
                                else if (!(item.DeleteInvoices is null) && item.isSelectedInvoicesChecked)
                                {
                                    // As with B2B, DeletedInvoiceIds must be non-null when this
                                    // path is taken.
                                    DeletedInvoice = string.Join(",", item.DeleteInvoices.DeletedInvoiceIds);
                                    InvoiceIdString = InvoiceIdString + ',' + DeletedInvoice;
                                    InvoiceIdString = InvoiceIdString.Trim(',');
                                }
                                else
                                {
                                    DeletedInvoice = string.Join(",", item.DeleteInvoices.DeletedInvoiceIds);
                                    InvoiceIdString = InvoiceIdString + ',' + DeletedInvoice;
                                    InvoiceIdString = InvoiceIdString.Trim(',');
                                }
                            }
                            // Unlike B2B, B2CS reads rates whether or not delete data is present.
                            if (!(item.Rates is null))
                            {
                                if (item.Rates.Count > 0)
                                    Rates = string.Join(",", item.Rates);
                                else if (!(item.DeleteInvoices is null))
                                {
                                    if (!(item.DeleteInvoices.DeletedRates is null))
                                        Rates = string.Join(",", item.DeleteInvoices.DeletedRates);
                                }
                            }
                            // SupplyType and Pos are read without a null check, so both lists must
                            // be present for this classification.
                            if (item.SupplyType.Count > 0)
                            {
                                // Supply types are upper-cased before they filter the B2CS query.
                                SupplyTypes = string.Join(",", item.SupplyType).ToUpper();
                            }
                            if (item.Pos.Count > 0)
                            {
                                Pos = string.Join(",", item.Pos);
                            }
                            // The joined strings are split back into lists. An empty string leaves
                            // its list empty, which means no filter on that field.
                            List<long> invids = new List<long>();
                            List<decimal> ratelist = new List<decimal>();
                            List<string> supplyTypes = new List<string>();
                            List<string> pos = new List<string>();
                            if (!string.IsNullOrEmpty(InvoiceIdString))
                                invids = new List<long>(Array.ConvertAll(InvoiceIdString.Split(','), Convert.ToInt64));
                            if (!string.IsNullOrEmpty(Rates))
                                ratelist = new List<decimal>(Array.ConvertAll(Rates.Split(','), Convert.ToDecimal));
                            if (!string.IsNullOrEmpty(SupplyTypes))
                                supplyTypes = new List<string>(Array.ConvertAll(SupplyTypes.Split(','), Convert.ToString));
                            if (!string.IsNullOrEmpty(Pos))
                                pos = new List<string>(Array.ConvertAll(Pos.Split(','), Convert.ToString));
                            // The B2CS query receives ids, rates, upper-cased supply types, places
                            // of supply and the selection mode, along with the request-level
                            // period, invoice type and GSTIN.
                            var invoices = await GetB2csInvoicesAsync(srequest, obj.FromDate, obj.ToDate, obj.InvoiceTypeId, obj.GstNo, invids, ratelist, supplyTypes, pos, item.isSelectedInvoicesChecked);
                            if (invoices.Result.Count > 0)
                            {
                                // An index loop, so that rows outside the deleted rates can be
                                // skipped with continue before anything is added.
                                for (int j = 0; j < invoices.Result.Count; j++)
                                {
                                    // Each row is turned into one payload entry, one section log
                                    // entry and one source row. Skipped rows produce none of
                                    // these.
                                    var invcdata = invoices.Result[j];
                                    B2csInvoices B2cs = new B2csInvoices();
                                    // When delete data is present, the flag is worked out for
                                    // every row. DeletedInvoiceIds must be non-null here, since
                                    // Count is read.
                                    if (!(item.DeleteInvoices is null))
                                    {
                                        TaxLog.Flag = (item.DeleteInvoices.DeletedInvoiceIds.Count > 0 || item.DeleteInvoices.IsDeleteAll) ? "Delete" : "Save";
                                        if (!(item.DeleteInvoices.DeletedRates is null))
                                        {
                                            // Worked example: with DeletedRates [5], a row at rate
                                            // 5 is sent as a delete entry and a row at rate 12 is
                                            // skipped entirely.
                                            if (item.DeleteInvoices.DeletedRates.Contains(invcdata.Rate))
                                            {
                                                // A delete entry carries the rate, supply type, mode
                                                // and place of supply, with no tax amounts.
                                                B2cs.sply_ty = invcdata.SupplyType;
                                                B2cs.rt = invcdata.Rate;
                                                B2cs.typ = invcdata.ModeOfSupply;
                                                // The same two-character state code is used for
                                                // B2CS, and it is also copied into the section log
                                                // below.
                                                B2cs.pos = invcdata.POS.Substring(0, 2);
                                                B2cs.flag = "D";
                                                // The section type includes the rate as a whole
                                                // number. A row at rate 18 gives "B2CS (18%) "
                                                // followed by the supply type.
                                                B2csTaxLog.Type = "B2CS (" + Convert.ToInt32(invcdata.Rate) + "%) " + invcdata.SupplyType;
                                                B2csTaxLog.TaxClassificationId = TaxLog.TaxClassificationId;
                                                B2csTaxLog.Flag = TaxLog.Flag;
                                                // The B2CS section log always records invoice type
                                                // 1.
                                                B2csTaxLog.InvoiceTypeId = 1;
                                                B2csTaxLog.POS = B2cs.pos;
                                                // The prefix and flag route this row to
                                                // DeleteGSTRInvoiceLogAsync in the B2CS log loop,
                                                // which strips the "D_" again.
                                                invcdata.InvoiceNo = "D_" + invcdata.InvoiceNo;
                                                invcdata.Flag = "D";
                                            }
                                            else
                                                continue;
                                        }
                                        else
                                        {
                                            // Delete data without deleted rates sends the row with
                                            // full amounts. Only this path also fills etin from
                                            // ToGSTNo.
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
                                            B2csTaxLog.Type = "B2CS (" + Convert.ToInt32(invcdata.Rate) + "%) " + invcdata.SupplyType;
                                            B2csTaxLog.TaxClassificationId = TaxLog.TaxClassificationId;
                                            B2csTaxLog.Flag = TaxLog.Flag;
                                            B2csTaxLog.InvoiceTypeId = 1;
                                            B2csTaxLog.POS = B2cs.pos;
                                        }
                                    }
                                    else
                                    {
                                        // Without delete data the row is sent in full without
                                        // etin. B2csTaxLog.Flag copies whatever TaxLog.Flag was
                                        // left by earlier items.
                                        B2cs.sply_ty = invcdata.SupplyType;
                                        B2cs.rt = invcdata.Rate;
                                        B2cs.typ = invcdata.ModeOfSupply;
                                        B2cs.pos = invcdata.POS.Substring(0, 2);
                                        B2cs.txval = invcdata.TaxableValue;
                                        B2cs.iamt = invcdata.IGST;
                                        B2cs.camt = invcdata.CGST;
                                        B2cs.samt = invcdata.SGST;
                                        B2cs.csamt = 0;
                                        B2csTaxLog.Type = "B2CS (" + Convert.ToInt32(invcdata.Rate) + "%) " + invcdata.SupplyType;
                                        B2csTaxLog.TaxClassificationId = TaxLog.TaxClassificationId;
                                        B2csTaxLog.Flag = TaxLog.Flag;
                                        B2csTaxLog.InvoiceTypeId = 1;
                                        B2csTaxLog.POS = B2cs.pos;
                                    }
                                    // All three lists grow together, so the payload entries, the
                                    // section log entries and the source rows line up by position.
                                    b2csData.Add(B2cs);
                                    GSTR1Log.Add(B2csTaxLog);
                                    b2csinvoiceslist.Add(invcdata);
                                }
                            }
                        }
                        else if (item.TaxclassificationId == 2)
                        {
                            // B2CL filters by rates, supply types and places of supply only. The
                            // ids collected below are never passed to its query.
                            string InvoiceIdString = string.Empty;
                            string DeletedInvoice = string.Empty;
                            string Rates = string.Empty;
                            string SupplyTypes = string.Empty;
                            string Pos = string.Empty;
                            List<decimal> ratelist = new List<decimal>();
                            List<string> supplyTypes = new List<string>();
                            List<string> pos = new List<string>();
                            if (!(item.Rates is null))
                            {
                                if (item.Rates.Count > 0)
                                    Rates = string.Join(",", item.Rates);
                                else if (!(item.DeleteInvoices is null))
                                {
                                    if (!(item.DeleteInvoices.DeletedRates is null))
                                        Rates = string.Join(",", item.DeleteInvoices.DeletedRates);
                                }
                            }

                            // SupplyType and Pos are read without a null check here as well, so
                            // both lists must be present.
                            if (item.SupplyType.Count > 0)
                            {
                                SupplyTypes = string.Join(",", item.SupplyType).ToUpper();
                            }
                            if (item.Pos.Count > 0)
                            {
                                Pos = string.Join(",", item.Pos);
                            }
                            if (!string.IsNullOrEmpty(Rates))
                                ratelist = new List<decimal>(Array.ConvertAll(Rates.Split(','), Convert.ToDecimal));
                            if (!string.IsNullOrEmpty(SupplyTypes))
                                supplyTypes = new List<string>(Array.ConvertAll(SupplyTypes.Split(','), Convert.ToString));
                            if (!string.IsNullOrEmpty(Pos))
                                pos = new List<string>(Array.ConvertAll(Pos.Split(','), Convert.ToString));
                            // The B2CL flag is set only in selected mode with delete data.
                            // Otherwise the shared log keeps its previous flag.
                            if (!(item.DeleteInvoices is null) && item.isSelectedInvoicesChecked)
                            {
                                DeletedInvoice = string.Join(",", item.DeleteInvoices.DeletedInvoiceIds);
                                InvoiceIdString = InvoiceIdString + ',' + DeletedInvoice;
                                InvoiceIdString = InvoiceIdString.Trim(',');
                                TaxLog.Flag = (item.DeleteInvoices.DeletedInvoiceIds.Count > 0 || item.DeleteInvoices.IsDeleteAll) ? "Delete" : "Save";
                            }
                            // The B2CL section log entry is added before the query runs, so it is
                            // logged even when no invoices are found.
                            TaxLog.Type = "B2CL";
                            GSTR1Log.Add(TaxLog);
                            if (!(item.Rates is null) && !(item.DeleteInvoices is null))
                            {
                                if (item.Rates.Count > 0)
                                    Rates = string.Join(",", item.Rates);
                                else if (!(item.DeleteInvoices is null))
                                {
                                    if (!(item.DeleteInvoices.DeletedRates is null))
                                        Rates = string.Join(",", item.DeleteInvoices.DeletedRates);
                                }
                            }
                            if (!string.IsNullOrEmpty(Rates))
                                ratelist = new List<decimal>(Array.ConvertAll(Rates.Split(','), Convert.ToDecimal));
                            if (!string.IsNullOrEmpty(SupplyTypes))
                                supplyTypes = new List<string>(Array.ConvertAll(SupplyTypes.Split(','), Convert.ToString));
                            if (!string.IsNullOrEmpty(Pos))
                                pos = new List<string>(Array.ConvertAll(Pos.Split(','), Convert.ToString));
                            // GetGSTInvoicesListAsync keeps large-B2C invoices of this GSTIN,
                            // invoice type and date range whose number is not like "#". Rates,
                            // supply types and places of supply narrow the result only when given.
                            var invoices = await GetGSTInvoicesListAsync(srequest, obj.FromDate, obj.ToDate, obj.InvoiceTypeId, obj.GstNo, ratelist, supplyTypes, pos);
                            if (invoices.Result.Count > 0)
                            {
                                var invdata = invoices.Result;
                                foreach (var inv in invoices.Result)
                                {
                                    // A fresh entry list and seller entry for each invoice. The
                                    // items of the invoice are fetched first, one query per
                                    // invoice.
                                    List<b2clInvoiceDetails> b2clinvsDetails = new List<b2clInvoiceDetails>();
                                    B2clInvoices B2cl = new B2clInvoices();
                                    var Invoiceitemdetails = await GetInvoiceItemGSTSummaryAsync(srequest, inv.InvoiceId);
                                    List<B2CLItems> B2clListItemDetails = new List<B2CLItems>();
                                    if (Invoiceitemdetails.Result.Count > 0)
                                    {
                                        // The item numbering restarts at 1 for each invoice, as in
                                        // B2B. No cess field is set for B2CL items.
                                        int i = 1;
                                        foreach (var intitem in Invoiceitemdetails.Result)
                                        {
                                            B2CLItems items = new B2CLItems();
                                            B2ClItemDetails itm_det = new B2ClItemDetails();
                                            items.num = i;
                                            var itms = intitem;
                                            itm_det.rt = itms.Rate;
                                            itm_det.txval = itms.TaxableValue;
                                            itm_det.iamt = itms.IGST;
                                            itm_det.camt = itms.CGST;
                                            itm_det.samt = itms.SGST;
                                            items.itm_det = itm_det;
                                            B2clListItemDetails.Add(items);
                                            i++;
                                        }
                                    }

                                    if (item.TaxclassificationId == 2 && !(string.IsNullOrEmpty(inv.InvoiceNo)))
                                    {
                                        B2clInvoices B2clinv = new B2clInvoices();
                                        // The B2CL ctin is taken from the invoice's FromGSTNo,
                                        // with spaces removed.
                                        if (!(string.IsNullOrEmpty(inv.FromGSTNo)))
                                            B2clinv.ctin = inv.FromGSTNo.Replace(" ", "");
                                        List<b2clInvoiceDetails> b2clinvoicesDetails = new List<b2clInvoiceDetails>();
                                        // With delete-all, an invoice already in the show log adds
                                        // its own separate delete entry to the payload. The
                                        // invoice is still built as a full entry below.
                                        if (!(item.DeleteInvoices is null) && item.DeleteInvoices.IsDeleteAll)
                                        {
                                            if (item.DeleteInvoices.IsDeleteAll)
                                            {
                                                // As in B2B, the lookup matches on the invoice
                                                // number alone.
                                                var info = await GetGSTRShowLogByInvoiceNoAsync(srequest, inv.InvoiceNo);
                                                if (info != null)
                                                {
                                                    var b2clinvs = new b2clInvoiceDetails
                                                    {
                                                        inum = inv.InvoiceNo,
                                                        idt = inv.InvoiceDate.ToString("dd-MM-yyyy"),
                                                        flag = "D",
                                                    };
                                                    b2clinvoicesDetails.Add(b2clinvs);
                                                    B2clinv.inv = b2clinvoicesDetails;
                                                    b2clData.Add(B2clinv);
                                                }
                                            }
                                        }
                                        else if (!(item.DeleteInvoices is null))
                                        {
                                            // For specific deleted ids, a matched invoice adds a
                                            // payload entry and a source row here. The number
                                            // checks below can add it again.
                                            if (!(item.DeleteInvoices.DeletedInvoiceIds is null))
                                            {
                                                if (item.DeleteInvoices.DeletedInvoiceIds.Count > 0)
                                                    if (item.DeleteInvoices.DeletedInvoiceIds.Contains(inv.InvoiceId))
                                                    {
                                                        var b2clinvs = new b2clInvoiceDetails
                                                        {
                                                            inum = inv.InvoiceNo,
                                                            idt = inv.InvoiceDate.ToString("dd-MM-yyyy"),
                                                            flag = "D",
                                                        };
                                                        b2clinvoicesDetails.Add(b2clinvs);
                                                        B2clinv.inv = b2clinvoicesDetails;
                                                        b2clData.Add(B2cl);
                                                        b2clinvoiceslist.Add(inv);
                                                    }
                                            }
                                        }
                                    }
                                    // An invoice with a number is sent and logged only when the
                                    // number has at most 16 characters. Longer numbers are skipped
                                    // without touching Error.
                                    if (!(inv.InvoiceNo is null))
                                    {
                                        if (!(inv.InvoiceNo.Length > 16))
                                        {
                                            var b2clinvs = new b2clInvoiceDetails
                                            {
                                                inum = inv.InvoiceNo,
                                                idt = inv.InvoiceDate.ToString("dd-MM-yyyy"),
                                                val = Convert.ToDecimal(inv.TotalAmount),
                                                itms = B2clListItemDetails,
                                            };
                                            b2clinvsDetails.Add(b2clinvs);
                                            // Only this path sets the entry's place of supply,
                                            // from the first two characters of POS.
                                            B2cl.pos = inv.POS.Substring(0, 2);
                                            B2cl.inv = b2clinvsDetails;
                                            b2clData.Add(B2cl);
                                            b2clinvoiceslist.Add(inv);
                                        }
                                    }
                                    else
                                    {
                                        // An invoice with a null number is still sent and logged,
                                        // without a place of supply.
                                        var b2clinvs = new b2clInvoiceDetails
                                        {
                                            inum = inv.InvoiceNo,
                                            idt = inv.InvoiceDate.ToString("dd-MM-yyyy"),
                                            val = Convert.ToDecimal(inv.TotalAmount),
                                            itms = B2clListItemDetails,
                                        };
                                        b2clinvsDetails.Add(b2clinvs);
                                        B2cl.inv = b2clinvsDetails;
                                        b2clData.Add(B2cl);
                                        b2clinvoiceslist.Add(inv);
                                    }
                                }
                            }
                        }

                        else if (item.TaxclassificationId == 5)
                        {
                            // Nil-rated ids come only from InvoiceId in the first pass. The second
                            // pass below can add deleted ids and replace invids.
                            List<long> invids = new List<long>();
                            string InvoiceIdString = string.Empty;
                            string DeletedInvoice = string.Empty;
                            string Rates = string.Empty;
                            string SupplyTypes = string.Empty;
                            if (item.isSelectedInvoicesChecked && !(item.InvoiceId is null))
                            {
                                InvoiceIdString = string.Join(",", item.InvoiceId);
                            }
                            else
                            {
                                if (!(item.InvoiceId is null))
                                {
                                    if (item.InvoiceId.Count > 0)
                                        InvoiceIdString = string.Join(",", item.InvoiceId);
                                }

                            }
                            // This first parse is overwritten when the second parse below has text
                            // to work with.
                            if (!string.IsNullOrEmpty(InvoiceIdString))
                                invids = new List<long>(Array.ConvertAll(InvoiceIdString.Split(','), Convert.ToInt64));
                            if (item.isSelectedInvoicesChecked && !(item.InvoiceId is null))
                            {
                                InvoiceIdString = string.Join(",", item.InvoiceId);
                            }
                            else
                            {
                                if (!(item.InvoiceId is null))
                                {
                                    if (item.InvoiceId.Count > 0)
                                        InvoiceIdString = string.Join(",", item.InvoiceId);
                                }
                                else if (!(item.DeleteInvoices is null) && item.isSelectedInvoicesChecked)
                                {
                                    DeletedInvoice = string.Join(",", item.DeleteInvoices.DeletedInvoiceIds);
                                    InvoiceIdString = InvoiceIdString + ',' + DeletedInvoice;
                                    InvoiceIdString = InvoiceIdString.Trim(',');
                                }
                                else
                                {
                                    DeletedInvoice = string.Join(",", item.DeleteInvoices.DeletedInvoiceIds);
                                    InvoiceIdString = InvoiceIdString + ',' + DeletedInvoice;
                                    InvoiceIdString = InvoiceIdString.Trim(',');
                                }
                            }
                            if (!(item.Rates is null))
                            {
                                if (item.Rates.Count > 0)
                                    Rates = string.Join(",", item.Rates);
                                else if (!(item.DeleteInvoices is null))
                                {
                                    if (!(item.DeleteInvoices.DeletedRates is null))
                                        Rates = string.Join(",", item.DeleteInvoices.DeletedRates);
                                }

                            }
                            // Nil-rated supply types may be null. Unlike B2CS and B2CL, they are
                            // not upper-cased before filtering.
                            if (!(item.SupplyType is null))
                            {
                                if (item.SupplyType.Count > 0)
                                    SupplyTypes = string.Join(",", item.SupplyType);
                            }
                            List<decimal> ratelist = new List<decimal>();
                            List<string> supplyType = new List<string>();
                            if (!string.IsNullOrEmpty(InvoiceIdString))
                                invids = new List<long>(Array.ConvertAll(InvoiceIdString.Split(','), Convert.ToInt64));
                            if (!string.IsNullOrEmpty(Rates))
                                ratelist = new List<decimal>(Array.ConvertAll(Rates.Split(','), Convert.ToDecimal));
                            if (!string.IsNullOrEmpty(SupplyTypes))
                                supplyType = new List<string>(SupplyTypes.Split(','));
                            // The nil-rated query takes the selection mode before the supply
                            // types, unlike the other section queries.
                            var invoices = await GetNillRatedInvoicesAsync(srequest, obj.FromDate, obj.ToDate, obj.InvoiceTypeId, obj.GstNo, invids, ratelist, item.isSelectedInvoicesChecked, supplyType);
                            for (int i = 0; i < invoices.Result.Count; i++)
                            {
                                var Invcdata = invoices.Result[i];
                                // The type and classification are stamped on each source row. The
                                // nil-rated invoice log loop reads both.
                                Invcdata.GSTR1Type = "NilRated";
                                NillInvoices nillInvoices = new NillInvoices();
                                Invcdata.TaxClassificationId = item.TaxclassificationId;
                                // With any delete data, each row sets DeletedNilRate and the
                                // section flag "D", and no detail row is added. The section is
                                // then sent with an empty or earlier detail list.
                                if (!(item.DeleteInvoices is null))
                                {
                                    item.DeleteInvoices.DeletedNilRate = true;
                                    if (item.DeleteInvoices.DeletedNilRate)
                                    {
                                        nillInv.flag = "D";
                                    }
                                }
                                else
                                {
                                    // The detail row upper-cases the supply type and converts the
                                    // three amounts to decimal.
                                    nilRatedDetails nilrateddetail = new nilRatedDetails
                                    {
                                        sply_ty = Invcdata.SupplyType.ToUpper(),
                                        expt_amt = Convert.ToDecimal(Invcdata.ExemptedAmount),
                                        nil_amt = Convert.ToDecimal(Invcdata.NilRatedSupplies),
                                        ngsup_amt = Convert.ToDecimal(Invcdata.NonGstSuppies)
                                    };
                                    // A row is kept if any of the three amounts is non-zero. For
                                    // example, exempt 0, nil 0, non-GST 50 is kept, while 0, 0, 0
                                    // is dropped.
                                    if (!(nilrateddetail.expt_amt is 0 && nilrateddetail.nil_amt is 0) || !(nilrateddetail.ngsup_amt is 0))
                                    {
                                        Nil.Add(nilrateddetail);
                                    }

                                }

                                // Every returned row goes to the invoice log, whether or not its
                                // amounts were sent.
                                nilratedinfoslist.Add(Invcdata);
                            }
                            // nil.inv is assigned whenever this classification runs, even as an
                            // empty list. That makes the nil section appear in the payload.
                            nillInv.inv = Nil;
                            // The flag prefixes the type text: it gives "DNilRated" when flagged,
                            // and "NilRated" when the flag is null because null concatenates as
                            // empty.
                            TaxLog.Type = nillInv.flag + "NilRated";
                            // One nil-rated section log entry per nil-rated item, added even when
                            // the query returned no rows.
                            GSTR1Log.Add(TaxLog);
                        }
                        else if ((item.TaxclassificationId == 4 || item.TaxclassificationId == 9) && item.InvoiceTypeId == 1)
                        {
                            // Per-item lists: registered notes collect in salesreturn and
                            // unregistered notes in cdnurDt. They replace CDNR or CDNUR at the end
                            // of the item.
                            List<Providers.SalesReturn> salesreturn = new List<Providers.SalesReturn>();
                            List<CreditNoteUnRegisteredData> cdnurDt = new List<CreditNoteUnRegisteredData>();
                            List<SalesReturnUnRegistered> salesreturnunregistered = new List<SalesReturnUnRegistered>();
                            string InvoiceIdString = string.Empty;
                            string DeletedInvoice = string.Empty;
                            string Rates = string.Empty;
                            // Unlike the other branches, credit notes always merge the given ids
                            // with the deleted ids, whatever the selection mode.
                            if (!(item.InvoiceId is null))
                            {
                                if (item.InvoiceId.Count > 0)
                                    InvoiceIdString = string.Join(",", item.InvoiceId);
                            }
                            if (!(item.DeleteInvoices is null))
                                DeletedInvoice = string.Join(",", item.DeleteInvoices.DeletedInvoiceIds);
                            // Selected ids and deleted ids are merged into one filter. For
                            // example, "4,9" and "12" give "4,9,12", and an empty deleted list
                            // leaves "4,9" once the trailing comma is trimmed.
                            InvoiceIdString = InvoiceIdString + ',' + DeletedInvoice;
                            InvoiceIdString = InvoiceIdString.Trim(',');
                            List<long> invids = new List<long>();
                            List<decimal> ratelist = new List<decimal>();
                            if (!string.IsNullOrEmpty(InvoiceIdString))
                                invids = new List<long>(Array.ConvertAll(InvoiceIdString.Split(','), Convert.ToInt64));
                            // Credit notes use the item's invoice type, not the request-level one.
                            var CdN = await GetSalesReturnAsync(srequest, obj.FromDate, obj.ToDate, item.InvoiceTypeId, obj.GstNo, invids, item.TaxclassificationId);
                            // The result is serialized with nulls omitted and read back as a
                            // dynamic object.
                            var cdnoptions = new System.Text.Json.JsonSerializerOptions { IgnoreNullValues = true };
                            string cdnresult = System.Text.Json.JsonSerializer.Serialize(CdN, cdnoptions);
                            dynamic cdnobj = Unibase.Core.Helpers.JsonHelper.DeserializeJson(cdnresult, typeof(ExpandoObject));
                            // Every credit-note item logs its section under the type
                            // "SalesReturn".
                            TaxLog.Type = "SalesReturn";
                            List<CreditNoteData> cdnrData = new List<CreditNoteData>();
                            int invno = 0;
                            // A null Result skips the whole credit-note build. The Count check
                            // then runs over the remaining cases.
                            if (!(CdN.Result is null))
                                if (CdN.Result.Count > 0 || (CdN.Result is null))
                                {
                                    foreach (var Cdnrdata in CdN.Result)
                                    {
                                        // A credit note whose item summary comes back null is
                                        // skipped and not counted.
                                        var itemdetails = await GetInvoiceItemGSTSummaryAsync(srequest, Cdnrdata.InvoiceId);
                                        if (!(itemdetails.Result is null))
                                        {
                                            Providers.SalesReturn slsrtn = new Providers.SalesReturn();
                                            // The credit note's ctin is the buyer GSTIN from
                                            // ToGSTNo, unchanged.
                                            slsrtn.ctin = Cdnrdata.ToGSTNo;
                                            List<Items> ListItemDetails = new List<Items>();
                                            List<CreditNoteData> cdnrDt = new List<CreditNoteData>();
                                            // The items are numbered from the loop index, so the
                                            // first line is 1.
                                            for (int i = 0; i < itemdetails.Result.Count; i++)
                                            {
                                                Items items = new Items();
                                                ItemDetails itm_det = new ItemDetails();
                                                // Item numbering here is also 1-based, taken from
                                                // the loop index.
                                                items.num = i + 1;
                                                var itms = itemdetails.Result[i];
                                                itm_det.rt = itms.Rate;
                                                itm_det.txval = itms.TaxableValue;
                                                itm_det.iamt = itms.IGST;
                                                itm_det.camt = itms.CGST;
                                                itm_det.samt = itms.SGST;
                                                itm_det.csamt = 0m;
                                                items.itm_det = itm_det;
                                                ListItemDetails.Add(items);
                                            }
                                            // With delete-all, every fetched credit note is sent
                                            // as a delete entry. The shared log is added twice for
                                            // each note.
                                            if (!(item.DeleteInvoices is null) && item.DeleteInvoices.IsDeleteAll)
                                            {
                                                TaxLog.Flag = "Delete";
                                                GSTR1Log.Add(TaxLog);
                                                if (item.DeleteInvoices.IsDeleteAll)
                                                {
                                                    // A delete note carries its number, date, place of
                                                    // supply, reverse charge, type and items, but no
                                                    // value.
                                                    var d_cdnr = new CreditNoteData
                                                    {
                                                        ntty = "C",
                                                        nt_num = Cdnrdata.CreditNoteNo,
                                                        nt_dt = Cdnrdata.CreditNoteDate.ToString("dd-MM-yyyy"),
                                                        pos = Cdnrdata.POS.Substring(0, 2),
                                                        rchrg = Cdnrdata.ReverseCharge,
                                                        inv_typ = Cdnrdata.InvoiceTypeName,
                                                        flag = "D",
                                                        itms = ListItemDetails
                                                    };
                                                    // This POS on the shared log is replaced with "20"
                                                    // in the first log loop before anything reads it.
                                                    TaxLog.POS = d_cdnr.pos;
                                                    GSTR1Log.Add(TaxLog);
                                                    cdnrDt.Add(d_cdnr);
                                                    slsrtn.nt = cdnrDt;
                                                    salesreturn.Add(slsrtn);
                                                    // The "D_" prefix sends this note down the delete
                                                    // path of the sales-return log loop.
                                                    Cdnrdata.InvoiceNo = "D_" + Cdnrdata.InvoiceNo;
                                                    salesreturninvoicelist.Add(Cdnrdata);
                                                }
                                            }
                                            else if (!(item.DeleteInvoices is null))
                                            {

                                                // With delete data present the flag is "Delete" for
                                                // every note. Notes not in the deleted ids are
                                                // neither sent nor logged.
                                                TaxLog.Flag = "Delete";
                                                if (!(item.DeleteInvoices.DeletedInvoiceIds is null))
                                                {
                                                    if (item.DeleteInvoices.DeletedInvoiceIds.Count > 0)
                                                    {
                                                        if (item.DeleteInvoices.DeletedInvoiceIds.Contains(Cdnrdata.InvoiceId))
                                                        {
                                                            var d_cdnr = new CreditNoteData
                                                            {
                                                                ntty = "C",
                                                                nt_num = Cdnrdata.CreditNoteNo,
                                                                nt_dt = Cdnrdata.CreditNoteDate.ToString("dd-MM-yyyy"),
                                                                pos = Cdnrdata.POS.Substring(0, 2),
                                                                rchrg = Cdnrdata.ReverseCharge,
                                                                inv_typ = Cdnrdata.InvoiceTypeName,
                                                                flag = "D",
                                                                itms = ListItemDetails,
                                                            };
                                                            TaxLog.POS = d_cdnr.pos;
                                                            GSTR1Log.Add(TaxLog);
                                                            cdnrDt.Add(d_cdnr);
                                                            slsrtn.nt = cdnrDt;
                                                            salesreturn.Add(slsrtn);
                                                            Cdnrdata.InvoiceNo = "D_" + Cdnrdata.InvoiceNo;
                                                            salesreturninvoicelist.Add(Cdnrdata);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Without delete data, a classification-4 note goes
                                                // to the registered list and a classification-9 note
                                                // to the unregistered one.
                                                if (item.TaxclassificationId == 4)
                                                {
                                                    CreditNoteData cdnr = new CreditNoteData
                                                    {
                                                        ntty = "C",
                                                        nt_num = Cdnrdata.CreditNoteNo,
                                                        nt_dt = Cdnrdata.CreditNoteDate.ToString("dd-MM-yyyy"),
                                                        pos = Cdnrdata.POS.Substring(0, 2),
                                                        rchrg = Cdnrdata.ReverseCharge,
                                                        inv_typ = Cdnrdata.InvoiceTypeName,
                                                        val = Convert.ToDecimal(Cdnrdata.TotalAmount),
                                                        itms = ListItemDetails
                                                    };
                                                    // Both the payload entry and the source row are
                                                    // kept, so the note is sent and also logged.
                                                    TaxLog.POS = cdnr.pos;
                                                    GSTR1Log.Add(TaxLog);
                                                    cdnrDt.Add(cdnr);
                                                    slsrtn.nt = cdnrDt;
                                                    salesreturn.Add(slsrtn);
                                                    salesreturninvoicelist.Add(Cdnrdata);
                                                }

                                                if (item.TaxclassificationId == 9)
                                                {
                                                    var cdnur = new CreditNoteUnRegisteredData
                                                    {
                                                        ntty = "C",
                                                        nt_num = Cdnrdata.CreditNoteNo,
                                                        nt_dt = Cdnrdata.CreditNoteDate.ToString("dd-MM-yyyy"),
                                                        pos = Cdnrdata.POS.Substring(0, 2),
                                                        rchrg = Cdnrdata.ReverseCharge,
                                                        inv_typ = Cdnrdata.InvoiceTypeName,
                                                        val = Convert.ToDecimal(Cdnrdata.TotalAmount),
                                                        itms = ListItemDetails,
                                                    };
                                                    // A classification-9 note is added to the payload
                                                    // list only. It is not added to the invoice log
                                                    // list.
                                                    TaxLog.POS = cdnur.pos;
                                                    GSTR1Log.Add(TaxLog);
                                                    cdnurDt.Add(cdnur);
                                                }
                                            }
                                            // invno counts the credit notes whose item summary was
                                            // found.
                                            invno++;
                                        }
                                    }
                                    // Each matching item replaces the CDNR list rather than adding
                                    // to it, so the last item with classification 4 wins.
                                    if (item.TaxclassificationId == 4)
                                    {
                                        CDNR = salesreturn;
                                    }
                                    // The same replacement rule applies to the unregistered
                                    // credit-note list and classification 9.
                                    if (item.TaxclassificationId == 9)
                                    {
                                        CDNUR = cdnurDt;
                                    }
                                }
                        }
                        //HSN Summary 
                        else if (item.TaxclassificationId == 10)
                        {
                            string transactiontype = "HSNSummary";
                            // A deleted HSN summary marks both the payload section and the shared
                            // section log for deletion.
                            if (!(item.DeleteInvoices is null))
                                if (item.DeleteInvoices.DeletedHSNSummary)
                                {
                                    hsndata.flag = "D";
                                    TaxLog.Flag = "Delete";
                                }
                            string InvoiceIdString = string.Empty;
                            if (!(item.InvoiceId is null))
                            {
                                if (item.InvoiceId.Count > 0)
                                    InvoiceIdString = string.Join(",", item.InvoiceId);
                            }
                            string DeletedInvoice = string.Empty;
                            string Rates = string.Empty;
                            List<decimal> ratelist = new List<decimal>();
                            string hsnCodes = string.Empty;
                            List<string> hsnCodesList = new List<string>();
                            if (!(item.Rates is null))
                            {
                                if (item.Rates.Count > 0)
                                    Rates = string.Join(",", item.Rates);
                                else if (!(item.DeleteInvoices is null))
                                {
                                    if (!(item.DeleteInvoices.DeletedRates is null))
                                        Rates = string.Join(",", item.DeleteInvoices.DeletedRates);
                                }
                            }
                            if (!(item.HSNCodes is null))
                            {
                                if (item.HSNCodes.Count > 0)
                                    hsnCodes = string.Join(",", item.HSNCodes);
                                else if (!(item.DeleteInvoices is null))
                                {
                                    if (!(item.DeleteInvoices.DeletedRates is null))
                                        hsnCodes = string.Join(",", item.DeleteInvoices.DeletedRates);
                                }
                            }
                            // HSN codes stay strings and filter the HSN query together with the
                            // rates.
                            if (!string.IsNullOrEmpty(hsnCodes))
                                hsnCodesList = new List<string>(Array.ConvertAll(hsnCodes.Split(','), Convert.ToString));
                            // DeletedInvoice is never filled in this branch, so only the selected
                            // ids reach the filter.
                            InvoiceIdString = InvoiceIdString + ',' + DeletedInvoice;
                            InvoiceIdString = InvoiceIdString.Trim(',');
                            List<long> invids = new List<long>();
                            if (!string.IsNullOrEmpty(InvoiceIdString))
                                invids = new List<long>(Array.ConvertAll(InvoiceIdString.Split(','), Convert.ToInt64));
                            if (!string.IsNullOrEmpty(Rates))
                                ratelist = new List<decimal>(Array.ConvertAll(Rates.Split(','), Convert.ToDecimal));
                            // GSTHsnInvoicesAsync keeps HSN rows of this GSTIN, invoice type and
                            // date range whose invoice number is not like "#". Rates and HSN codes
                            // narrow the result only when given.
                            var invoices = await GSTHsnInvoicesAsync(srequest, obj.FromDate, obj.ToDate, obj.InvoiceTypeId, obj.GstNo, ratelist, hsnCodesList);

                            if (invoices.Result.Count > 0)
                            {
                                // HSN rows are numbered from 1 in one run across the whole
                                // summary.
                                int number = 0;
                                foreach (var invoicesitem in invoices.Result)
                                {
                                    // HSN, SupplyType and UOM are turned into text with ToString,
                                    // so each of them must be non-null. The description is taken
                                    // from the supply type.
                                    Providers.HsnSummary hsninvoices = new Providers.HsnSummary()
                                    {
                                        num = ++number,
                                        hsn_sc = invoicesitem.HSN.ToString(),
                                        desc = invoicesitem.SupplyType.ToString(),
                                        uqc = invoicesitem.UOM.ToString(),
                                        qty = invoicesitem.Quantity,
                                        txval = invoicesitem.AssessableAmt,
                                        rt = invoicesitem.Rate,
                                        camt = invoicesitem.CentralTaxAmount,
                                        samt = invoicesitem.stateTaxAmount,
                                        iamt = invoicesitem.IntegratedTaxAmount
                                    };
                                    hsninvoiceslist.Add(hsninvoices);
                                    // Payload rows and source rows are added in step, one each per
                                    // returned row.
                                    hsnsummaryinfolist.Add(invoicesitem);
                                }
                                hsndata.data = hsninvoiceslist;
                                // The HSN log becomes "Save" only when rows were found. Otherwise
                                // it keeps whatever flag the shared log already had, or "Delete"
                                // from above.
                                TaxLog.Flag = "Save";
                            }
                            TaxLog.Type = transactiontype;
                            // The HSN section log entry is added once per HSN item, whether or not
                            // rows were found.
                            GSTR1Log.Add(TaxLog);
                        }
                    }
                    // Return header: GSTIN and return period from the request. Both turnover
                    // totals are sent as zero.
                    jsonObj.gstin = obj.GstNo;
                    jsonObj.fp = obj.RtPeriod;
                    jsonObj.gt = 0;
                    jsonObj.cur_gt = 0m;
                    // Each list section is attached only when it holds entries. A section that is
                    // never attached stays null.
                    if (!(b2bData is null))
                    {
                        if (b2bData.Count != 0)
                        {
                            jsonObj.b2b = b2bData;
                        }
                    }
                    if (!(b2csData is null))
                    {
                        if (b2csData.Count != 0)
                        {
                            jsonObj.b2cs = b2csData;
                        }
                    }
                    if (!(b2clData is null))
                    {
                        if (b2clData.Count != 0)
                        {
                            jsonObj.b2cl = b2clData;
                        }
                    }
                    if (!(nillInv.inv is null))
                    {
                        jsonObj.nil = nillInv;
                    }
                    // The HSN section is sent only when rows were found. A delete flag on its own
                    // does not attach it.
                    if (!(hsndata.data is null))
                    {
                        jsonObj.hsn = hsndata;
                    }
                    if (!(CDNR is null))
                    {
                        if (CDNR.Count != 0)
                        {
                            jsonObj.cdnr = CDNR;
                        }
                    }
                    if (!(CDNUR is null))
                    {
                        if (CDNUR.Count != 0)
                        {
                            jsonObj.cdnur = CDNUR;
                        }
                    }
                }
            }
            //Transfer GSTR1 json to portal
            var jsonOptions = new JsonSerializerOptions();
            // With nulls ignored, any section left unassigned above is left out of the payload
            // entirely, rather than sent as null.
            jsonOptions.IgnoreNullValues = true;
            // The payload is serialized with System.Text.Json and then read back below into a
            // dynamic object for the service call.
            string jsonResult = System.Text.Json.JsonSerializer.Serialize(jsonObj, jsonOptions);
            // The payload travels as an ExpandoObject built from the serialized JSON.
            ExpandoObject expObj = Unibase.Core.Helpers.JsonHelper.DeserializeJson(jsonResult, typeof(ExpandoObject)) as ExpandoObject;
            // The integrator manager resolved here sends both the save request and the later
            // status request.
            var _integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();
            //get gst user details
            dynamic gstDetails = await GetGstDetailsByGstnoAsync(srequest, obj.GstNo);
            // Header values for the save call. The configured environment decides whether they
            // come from fixed values or from the request.
            Dictionary<string, object> headers = new Dictionary<string, object>();
            // One request id serves both the save call and the status call that follows.
            string requestId = "Biz-" + Guid.NewGuid().ToString();
            // When Environment is "testing", fixed header values are sent instead of the request's
            // GSTIN, period and OTP.
            var environment = ConfigurationRegistry.Configuration["Environment"];
            if (environment == "testing")
            {
                headers.Add("username", "test_user.0001");
                headers.Add("requestid", requestId);
                headers.Add("gstin", "27AAAAA0000A1Z5");
                headers.Add("ret_period", "072017");
                // Here the state code is an integer. The other branch sends it as a two-character
                // string.
                headers.Add("state-cd", 27);
                headers.Add("otp", "575757");
            }
            else
            {
                // The GSTIN must have a row in the details table. Otherwise the dictionary is
                // empty and reading "gstusername" throws KeyNotFoundException.
                headers.Add("username", gstDetails["gstusername"]);
                headers.Add("requestid", requestId);
                headers.Add("gstin", obj.GstNo);
                headers.Add("ret_period", obj.RtPeriod);
                // The state code header is the first two characters of the GSTIN.
                headers.Add("state-cd", obj.GstNo.Substring(0, 2));
                headers.Add("otp", obj.Otp);
            }
            // The service call gets the dynamic payload and the header dictionary together.
            ExecuteService reqObj = new ExecuteService
            {
                PayLoad = expObj,
                Headers = headers,
            };
            // A failed transport response is returned as it is, before any log is written.
            var RetSave = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request, "gst_retsave", reqObj);
            if (RetSave.Status == ResponseStatus.Failed)
            {
                return RetSave;
            }
            // The save response must contain success, status, errorCode and message. A missing key
            // throws.
            var responseSaveObj = (IDictionary<string, object>)Unibase.Core.Helpers.JsonHelper.DeserializeJson(RetSave.Result.ToString(), typeof(ExpandoObject));
            // Each of the four values is turned into text with ToString, so a null value under any
            // of these keys throws.
            var succsess = responseSaveObj["success"].ToString();
            var Status = responseSaveObj["status"].ToString();
            var errorcode = responseSaveObj["errorCode"].ToString();
            var RetMessage = responseSaveObj["message"].ToString();
            // This is treated as a failure only when both hold: success is "False" and status is
            // not "200".
            if ((succsess.Equals("False") && Status != "200"))
            {
                return ActionResponse.CreateErrorResponse(errorcode, RetMessage);
            }

            //Change the status to saved of GSTR1 in Administration
            var Obj = new GSTRIntegrator();
            Obj.GSTStatusId = 2;
            Obj.ReturnPeriod = obj.RtPeriod;
            var _stageManager = DependencyConfig.Resolve<IStageManager>();
            // The job is loaded by its id, and its Result must be non-null, because its app,
            // version and stage feed the stage change.
            var getgstintegrators = await GSTIntegratorAsync(srequest, obj.GSTIntegratorId);
            // The return moves to the "Saved" stage before the logs are written. A failure later
            // on does not undo the stage change.
            var stageres = await _stageManager.ChangeStageThroughApiAsync(request, getgstintegrators.Result.InstalledAppId, "Saved", getgstintegrators.Result.VersionGuid, getgstintegrators.Result.StageId);

            // First log pass. It saves or deletes section logs in order, from the entries gathered
            // while building the payload.
            for (int i = 0; i < GSTR1Log.Count; i++)
            {
                // Every section log is recorded with invoice type 1 before it is saved.
                GSTR1Log[i].InvoiceTypeId = 1;
                // Every section log is given POS "20" here. Because entries share objects, this
                // also changes the POS that the last pass reads.
                GSTR1Log[i].POS = 20.ToString();
                var gstrshowlogobj = new Requests.GSTRShowLog
                {
                    GSTStatusId = 2,
                    SyncLogStatusId = 0,
                    ReturnPeriod = obj.RtPeriod,
                    GSTIntegratorId = obj.GSTIntegratorId,
                    GSTR1Type = GSTR1Log[i].Type,
                    TaxclassificationId = GSTR1Log[i].TaxClassificationId,
                    Flag = GSTR1Log[i].Flag,
                    InvoiceTypeId = GSTR1Log[i].InvoiceTypeId,
                    POS = GSTR1Log[i].POS.ToString(),
                };
                // Section deletes for B2B and B2CL are not done here. They are done in the last
                // loop, once the invoice logs have been updated.
                if (GSTR1Log[i].Flag == "Delete" && GSTR1Log[i].TaxClassificationId != 1 && GSTR1Log[i].TaxClassificationId != 2)
                {
                    // The results of the log writes are not checked, so a failed write does not
                    // stop the method.
                    var DeleteData = await DeleteGSTRShowLogAsync(request, gstrshowlogobj);
                }
                else if (GSTR1Log[i].Flag != "Delete")
                {
                    var insertdata = await SaveGSTRShowLogAsync(request, gstrshowlogobj);
                }
            }

            //Save B2B Invoices
            for (int i = 0; i < b2binvoiceslist.Count; i++)
            {
                var InvData = b2binvoiceslist[i];
                // The type is set to "B2B" so that SaveGSTRInvoiceLogAsync finds the live B2B
                // section log for this job and classification.
                InvData.GSTR1Type = "B2B";
                // The invoice log entry takes its classification from the source row. Its place of
                // supply is the first two characters of the invoice's POS.
                var gstshowlogobj = new Requests.GSTRShowLog
                {
                    InvoiceId = InvData.InvoiceId,
                    InvoiceNo = InvData.InvoiceNo,
                    Flag = InvData.Flag,
                    ReturnPeriod = obj.RtPeriod,
                    POS = InvData.POS.Substring(0, 2),
                    GSTStatusId = 2,
                    GSTIntegratorId = obj.GSTIntegratorId,
                    TaxclassificationId = InvData.TaxClassificationId,
                    GSTR1Type = InvData.GSTR1Type,
                    FromGSTNo = obj.GstNo,
                    ToGSTNo = InvData.GSTIN
                };
               
                // B2B rows marked for deletion carry Flag "D", set where their number got the "D_"
                // prefix. All other B2B rows are saved.
                if (gstshowlogobj.Flag == "D")
                {
                    // DeleteGSTRInvoiceLogAsync strips the "D_" prefix. It then marks the job's
                    // rows for that number with GSTStatusId 5, StatusId 3 and a deletion note.
                    var DeleteData = await DeleteGSTRInvoiceLogAsync(request, gstshowlogobj);
                }
                else
                {
                    // SaveGSTRInvoiceLogAsync updates the job's existing row for this number, or
                    // else inserts a new one. An empty note with status 2 becomes "Saved
                    // Successfully".
                    var insertdata = await SaveGSTRInvoiceLogAsync(request, gstshowlogobj);
                }
            }

            //Save B2CL
            for (int i = 0; i < b2clinvoiceslist.Count; i++)
            {
                var invdata = b2clinvoiceslist[i];
                // The B2CL classification is forced to 2, and the sales-return classification to 1
                // further down, whatever the source row held.
                invdata.TaxClassificationId = 2;
                // The B2CL log entry sets no Flag, and its ToGSTNo is the invoice's FromGSTNo.
                var GSTB2cLShowLogObj = new Requests.GSTRShowLog
                {
                    InvoiceId = invdata.InvoiceId,
                    InvoiceNo = invdata.InvoiceNo,
                    ReturnPeriod = obj.RtPeriod,
                    GSTStatusId = 2,
                    GSTIntegratorId = obj.GSTIntegratorId,
                    GSTR1Type = "B2CL",
                    TaxclassificationId = invdata.TaxClassificationId,
                    FromGSTNo = obj.GstNo,
                    ToGSTNo = invdata.FromGSTNo
                };

                // Any B2CL invoice number that starts with "D" after trimming takes the delete
                // path. This branch checks the number itself, not a flag.
                if (GSTB2cLShowLogObj.InvoiceNo.Trim().StartsWith("D"))
                {
                    var DeleteData = await DeleteGSTRInvoiceLogAsync(request, GSTB2cLShowLogObj);
                }
                else
                {
                    var insertdata = await SaveGSTRInvoiceLogAsync(request, GSTB2cLShowLogObj);
                }
            }

            //Save B2CS
            for (int i = 0; i < b2csinvoiceslist.Count; i++)
            {
                // B2CS rows are logged with classification 3 and with their own GSTR1Type and
                // flag.
                var InvData = b2csinvoiceslist[i];
                InvData.TaxClassificationId = 3;
                var GSTB2csShowLogObj = new Requests.GSTRShowLog
                {
                    InvoiceId = InvData.InvoiceId,
                    InvoiceNo = InvData.InvoiceNo,
                    ReturnPeriod = obj.RtPeriod,
                    Flag = InvData.Flag,
                    GSTStatusId = 2,
                    GSTIntegratorId = obj.GSTIntegratorId,
                    GSTR1Type = InvData.GSTR1Type,
                    TaxclassificationId = InvData.TaxClassificationId,
                    FromGSTNo = obj.GstNo,
                    ToGSTNo = InvData.ToGSTNo
                };
                if (GSTB2csShowLogObj.Flag == "D")
                {
                    var DeleteData = await DeleteGSTRInvoiceLogAsync(request, GSTB2csShowLogObj);
                }
                else
                {
                    var insertdata = await SaveGSTRInvoiceLogAsync(request, GSTB2csShowLogObj);
                }
            }

            //Save Nil Rated Supply Invoices
            for (int i = 0; i < nilratedinfoslist.Count; i++)
            {
                var invoicedata = nilratedinfoslist[i];
                // The nil-rated entry takes its GSTINs from the source row rather than from the
                // request. Its Flag is not set in the initializer.
                var NilShowLogData = new Requests.GSTRShowLog
                {
                    ReturnPeriod = obj.RtPeriod,
                    InvoiceId = invoicedata.InvoiceId,
                    InvoiceNo = invoicedata.InvoiceNo,
                    GSTStatusId = 2,
                    GSTIntegratorId = obj.GSTIntegratorId,
                    GSTR1Type = invoicedata.GSTR1Type,
                    TaxclassificationId = invoicedata.TaxClassificationId,
                    FromGSTNo = invoicedata.FromGSTNo,
                    ToGSTNo = invoicedata.ToGSTNo
                };
                // The choice depends only on the Flag property of the entry built above.
                if (!(NilShowLogData.Flag is null))
                {
                    var DeleteData = await DeleteGSTRInvoiceLogAsync(request, NilShowLogData);
                }
                else
                {
                    var insertdata = await SaveGSTRInvoiceLogAsync(request, NilShowLogData);
                }

            }

            //save HSN Summary info
            for (int i = 0; i < hsnsummaryinfolist.Count; i++)
            {
                var invoicedata = hsnsummaryinfolist[i];
                // The HSN log entry takes its classification and type from the source row. Its
                // Flag is not set in the initializer.
                var hsnshowlogdata = new Requests.GSTRShowLog
                {
                    ReturnPeriod = obj.RtPeriod,
                    InvoiceNo = invoicedata.InvoiceNo,
                    GSTStatusId = 2,
                    GSTIntegratorId = obj.GSTIntegratorId,
                    TaxclassificationId = invoicedata.TaxClassificationId,
                    GSTR1Type = invoicedata.GSTR1Type,
                    FromGSTNo = invoicedata.FromGSTNo,
                    ToGSTNo = invoicedata.ToGSTNo,
                    InvoiceId = invoicedata.InvoiceId,
                };
                if (!(hsnshowlogdata.Flag is null))
                {
                    var DeleteData = await DeleteGSTRInvoiceLogAsync(request, hsnshowlogdata);
                }
                else
                {
                    var insertdata = await SaveGSTRInvoiceLogAsync(request, hsnshowlogdata);
                }
            }

            //Save sales return Invoices
            for (int i = 0; i < salesreturninvoicelist.Count; i++)
            {
                // Credit notes are logged under type "SalesReturn" with the request GSTIN as
                // FromGSTNo.
                var Invoicedata = salesreturninvoicelist[i];
                Invoicedata.GSTR1Type = "SalesReturn";
                Invoicedata.TaxClassificationId = 1;
                var gstsalesobj = new Requests.GSTRShowLog
                {
                    ReturnPeriod = obj.RtPeriod,
                    GSTStatusId = 2,
                    GSTIntegratorId = obj.GSTIntegratorId,
                    GSTR1Type = Invoicedata.GSTR1Type,
                    TaxclassificationId = Invoicedata.TaxClassificationId,
                    ToGSTNo = Invoicedata.ToGSTNo,
                    InvoiceId = Invoicedata.InvoiceId,
                    InvoiceNo = Invoicedata.InvoiceNo,
                    FromGSTNo = obj.GstNo,
                };
                // Credit notes marked for deletion were prefixed with "D_" above, so a leading "D"
                // sends the row to the delete path. Any other number that happens to begin with
                // "D" is treated the same way.
                if (gstsalesobj.InvoiceNo.Trim().StartsWith("D"))
                {
                    var DeleteData = await DeleteGSTRInvoiceLogAsync(request, gstsalesobj);
                }
                else
                {
                    var insertdata = await SaveGSTRInvoiceLogAsync(request, gstsalesobj);
                }
            }

            // Last pass. It runs after all invoice logs are written, so the row count below
            // reflects this run's deletions.
            for (int i = 0; i < GSTR1Log.Count; i++)
            {
                var gstr1logobj = new Requests.GSTRShowLog
                {
                    GSTStatusId = 2,
                    SyncLogStatusId = 0,
                    ReturnPeriod = obj.RtPeriod,
                    GSTIntegratorId = obj.GSTIntegratorId,
                    GSTR1Type = GSTR1Log[i].Type,
                    TaxclassificationId = GSTR1Log[i].TaxClassificationId,
                    Flag = GSTR1Log[i].Flag,
                    InvoiceTypeId = GSTR1Log[i].InvoiceTypeId,
                    POS = GSTR1Log[i].POS
                };
                // A B2B delete, or any B2CL entry, removes the section log only when no invoice
                // rows remain for that integrator, classification and invoice type.
                if ((GSTR1Log[i].Flag == "Delete" && GSTR1Log[i].TaxClassificationId == 1) || GSTR1Log[i].TaxClassificationId == 2)
                {
                    // The count is checked per job, classification and invoice type. A section is
                    // deleted only when it returns no rows.
                    var gstshowlogresult = await GetGSTRShowLogListByIdAsync(srequest, obj.GSTIntegratorId, GSTR1Log[i].TaxClassificationId, GSTR1Log[i].InvoiceTypeId);
                    if (gstshowlogresult.Result.Count == 0)
                    {
                        var DeleteData = await DeleteGSTRShowLogAsync(request, gstr1logobj);
                    }
                }
            }
            // This second resolve is not what the status call uses. That call goes through
            // _integrationmgr.
            var RETStatus = DependencyConfig.Resolve<IIntegratorManager>();
            var headers1 = new Dictionary<string, object>();
            // Payload for the status call: the GSTIN and return period, as a dynamic dictionary.
            var gstNoData = new ExpandoObject() as IDictionary<string, Object>;
            // The environment is read again, and the same testing rule applies to the status
            // headers.
            environment = ConfigurationRegistry.Configuration["Environment"];
            if (environment == "testing")
            {
                headers1.Add("username", "test_user.0001");
                headers1.Add("requestid", requestId);
                headers1.Add("gstin", "27AAAAA0000A1Z5");
                headers1.Add("ret_period", "072017");
                headers1.Add("otp", "575757");
                headers1.Add("state-cd", 27);
                gstNoData["gstno"] = "27AAAAA0000A1Z5";
                gstNoData["returnperiod"] = "575757";
            }
            else
            {
                headers1.Add("username", gstDetails["gstusername"]);
                headers1.Add("requestid", requestId);
                headers1.Add("gstin", obj.GstNo);
                headers1.Add("ret_period", obj.RtPeriod);
                headers1.Add("otp", obj.Otp);
                headers1.Add("state-cd", obj.GstNo.Substring(0, 2));
                gstNoData["gstno"] = obj.GstNo;
                gstNoData["returnperiod"] = obj.RtPeriod;
            }
            reqObj = new ExecuteService
            {
                PayLoad = gstNoData as ExpandoObject,
                Headers = headers1
            };
            // The status call reuses the request id of the save call.
            var Retresult = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request, "gst_retstatus", reqObj);
            // The status result is parsed with no check of its response status, so Result must
            // hold JSON.
            var responseStatusObj = (IDictionary<string, object>)Unibase.Core.Helpers.JsonHelper.DeserializeJson(Retresult.Result.ToString(), typeof(ExpandoObject));
            // The status response must contain "success" and "status_cd". A missing key throws
            // before any check.
            var Retsuccsess = responseStatusObj["success"].ToString();
            var RetStatus = responseStatusObj["status_cd"].ToString();
            // Status failure follows the same both-conditions rule. A "500" passes the portal
            // message through; anything else returns a generic error.
            if ((Retsuccsess.Equals("False") && RetStatus != "200"))
            {
                // "status" and "message" are read only on failure, and both must then be present.
                var Ret_Status = responseStatusObj["status"].ToString();
                var Ret_Message = responseStatusObj["message"].ToString();
                if (Ret_Status == "500")
                {
                    return ActionResponse.CreateErrorResponse("", Ret_Message);
                }
                return ActionResponse.CreateErrorResponse("", "error");
            }
            // The same status result is read again as a typed error object. Its error_report is
            // null when the portal reported no errors.
            GSTR1Error Errorobj = Unibase.Core.Helpers.JsonHelper.DeserializeJson<GSTR1Error>(Retresult.Result.ToString());
            Requests.ErrorReport Errordata = Errorobj.error_report;
            try
            {
                // Without an error report the method falls through to success. With one, the
                // errors are logged and the portal's error code and message are returned.
                if (!(Errordata is null))
                {
                    int errorCount = 0;
                    // Only the first non-null section of the error report is logged, in this
                    // order: b2b, then b2cl, then b2cs.
                    if (!(Errordata.b2b is null))
                    {
                        // Each B2B error entry is counted and logged against the first invoice
                        // number it lists.
                        for (int i = 0; i < Errordata.b2b.Count; i++)
                        {
                            errorCount++;
                            string errormessage = Errordata.b2b[i].error_msg;
                            // Only the first invoice of each error entry is logged.
                            var invoicenumber = Errordata.b2b[i].inv[0].inum;
                            // The error entry sets no job or classification.
                            // SaveGSTRInvoiceLogAsync therefore matches rows using those
                            // properties' default values and writes status 4 with the portal
                            // message.
                            var Data = new Requests.GSTRShowLog
                            {
                                InvoiceNo = invoicenumber,
                                Note = errormessage.ToString(),
                                GSTStatusId = 4,
                                SyncLogStatusId = 2
                            };
                            var insertdata = await SaveGSTRInvoiceLogAsync(request, Data);
                        }
                    }
                    else if (!(Errordata.b2cl is null))
                    {
                        // B2CL errors are logged the same way, using the first invoice number of
                        // each entry.
                        for (int i = 0; i < Errordata.b2cl.Count; i++)
                        {
                            errorCount++;
                            string errormsg = Errordata.b2cl[i].error_msg;
                            var InvoiceNumber = Errordata.b2cl[i].inv[0].inum;
                            var Data = new Requests.GSTRShowLog
                            {
                                InvoiceNo = InvoiceNumber,
                                Note = errormsg.ToString(),
                                GSTStatusId = 4,
                                SyncLogStatusId = 2

                            };
                            var insertdata = await SaveGSTRInvoiceLogAsync(request, Data);
                        }
                    }                
                    else if (!(Errordata.b2cs is null))
                    {
                        for (int i = 0; i < Errordata.b2cs.Count; i++)
                        {
                            errorCount++;
                            string errormsg = Errordata.b2cs[i].error_msg;
                            // B2CS errors go to the section logs through SaveGSTRShowLogAsync, not
                            // to invoice logs.
                            var rtperiod = obj.RtPeriod.ToString();
                            // B2CS errors are matched to section logs by position, so this needs
                            // at least as many log entries as errors. Otherwise the index throws
                            // and the catch below handles it.
                            var Data = new Requests.GSTRShowLog
                            {
                                ReturnPeriod = rtperiod,
                                Note = errormsg.ToString(),
                                GSTIntegratorId = obj.GSTIntegratorId,
                                GSTR1Type = GSTR1Log[i].Type,
                                TaxclassificationId = GSTR1Log[i].TaxClassificationId,
                                GSTStatusId = 4,
                                SyncLogStatusId = 2
                            };
                            var insertdata = await SaveGSTRShowLogAsync(request, Data);
                        }
                    }

                    // The count of logged errors is appended to Error. The returned response
                    // carries only the portal's error code and message.
                    Error = Error + "Data Saved and " + errorCount.ToString() + " errors occured </br>";
                    // Once an error report exists, the portal error code and message are returned
                    // after the errors have been logged.
                    return ActionResponse.CreateErrorResponse(Errordata.error_cd, Errordata.error_msg);
                }
                // Reached only when the status result has no error report.
                Error += "The Data Format you are try to push is Incorrect..!" + "</br>";
            }
            catch (System.Exception)
            {
                Error += "The Data you are try to push has Some Errors..!" + "</br>";
            }
            // Success is returned both after a clean status and after a caught exception while
            // logging the errors.
            return ActionResponse.CreateSuccessResponse("Success");
        }
    }
}
