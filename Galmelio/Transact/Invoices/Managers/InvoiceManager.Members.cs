/*
 * Reads invoices, their lines, and tax and journal allocations by one key each; saves lines, terms
 * and tax allocations; confirms invoices, fills print templates and starts invoices from orders.
 * Most reads build a fresh request with SelectRequest.FromRequest, set a single equality filter on
 * it and pass it to GetSingleAsync or GetListAsync, while GetInvoiceItemsAsync and
 * GetInvoicesByRefInvoiceIdAsync add their condition to the caller's own request. Saves copy the
 * request object onto an entity with _CopyTo, set its key, write it through the shared _repository
 * and read the saved row back by the returned key. ConfirmInvoiceAsync leads on to
 * GenerateWalletfrominvoiceAsync, and PrintInvoiceAsync to GetVatInvoiceHtmlAsync.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Invoices.Entities;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Managers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Templates.Helpers;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Managers;

namespace Galmelio.Transact.Invoices.Managers
{
    /// <summary>
    /// The members of IInvoiceManager that no other file of the manager writes: reads of invoices,
    /// lines, tax allocations and allocations by one key; saves of a line, term and tax
    /// allocation; confirmation, printing and the invoice-from-order entry points.
    /// </summary>
    partial class InvoiceManager
    {
        /// <summary>
        /// Sets the id filter on a request made from the caller's, not on the caller's own. The
        /// lookups below that build srequest or request this way follow the same pattern and differ
        /// only in the column and in single versus list.
        /// </summary>
        public async Task<SelectResponse<Invoice>> GetInvoiceAsync(SelectRequest request, long Id)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(Invoice.Property.InvoiceId.ToString(), Id));
            return await GetSingleAsync<Invoice>(srequest);
        }

        public async Task<SelectResponse<Invoice>> GetInvoiceByInvoiceNoAsync(SelectRequest request, string No)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(Invoice.Property.InvoiceNo.ToString(), No));
            return await GetSingleAsync<Invoice>(srequest);
        }

        public async Task<SelectResponse<Invoice>> GetInvoiceByRefNoAsync(SelectRequest request, string RefNo)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(Invoice.Property.RefNo.ToString(), RefNo));
            return await GetSingleAsync<Invoice>(srequest);
        }

        public async Task<SelectResponse<List<Invoice>>> GetInvoicesByOrderIdAsync(SelectRequest request, long OrderId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(Invoice.Property.OrderId.ToString(), OrderId));
            return await GetListAsync<Invoice>(srequest);
        }

        public async Task<SelectResponse<List<Invoice>>> GetInvoicesBySalesPersonIdAsync(SelectRequest request, long SalesPersonId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(Invoice.Property.SalesPersonId.ToString(), SalesPersonId));
            return await GetListAsync<Invoice>(srequest);
        }

        /// <summary>
        /// The lines of the invoice, within the filter the request already carries.
        /// </summary>
        public async Task<SelectResponse<List<InvoiceItem>>> GetInvoiceItemsAsync(SelectRequest srequest, long InvoiceId)
        {
            // Reads the caller's filter and writes the AND of it and the invoice condition back
            // into the same request object, so the caller's request still carries the invoice
            // condition after the call.
            Exp filter = srequest.Filter();
            filter &= Exp.Eq(InvoiceItem.Property.InvoiceId.ToString(), InvoiceId);
            srequest.Filter(filter);
            return await GetListAsync<InvoiceItem>(srequest);
        }

        /// <summary>
        /// The lines of the invoice that still have a quantity to return (quantity above the
        /// returned quantity), within the filter the request already carries.
        /// </summary>
        public async Task<SelectResponse<List<InvoiceItem>>> GetReturnItemsAsync(SelectRequest srequest, long InvoiceId)
        {
            // Lines are read in full and filtered in memory: with Quantity 5, a line with 3
            // returned is kept and one with 5 returned is dropped. A null Result is passed through
            // as it is.
            var items = await GetInvoiceItemsAsync(srequest, InvoiceId);
            if (items.Result != null)
                items.Result = items.Result.Where(x => x.Quantity > x.ReturnedQty).ToList();
            return items;
        }

        public async Task<SelectResponse<InvoiceItem>> GetInvoiceItemAsync(SelectRequest request, long Id)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(InvoiceItem.Property.InvoiceItemId.ToString(), Id));
            return await GetSingleAsync<InvoiceItem>(srequest);
        }

        public async Task<SelectResponse<List<InvoiceItem>>> GetInvoiceItemsByDcItemAsync(SelectRequest request, long DcItemId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(InvoiceItem.Property.DcItemId.ToString(), DcItemId));
            return await GetListAsync<InvoiceItem>(srequest);
        }

        /// <summary>
        /// Unlike the list read above, this returns one line of the DC item through GetSingleAsync.
        /// </summary>
        public async Task<SelectResponse<InvoiceItem>> GetInvoiceItemByDcItemAsync(SelectRequest request, long DcItemId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(InvoiceItem.Property.DcItemId.ToString(), DcItemId));
            return await GetSingleAsync<InvoiceItem>(srequest);
        }

        public async Task<SelectResponse<List<InvoiceItem>>> GetInvoiceItemsByOrderItemIdAsync(SelectRequest request, long OrderItemId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(InvoiceItem.Property.OrderItemId.ToString(), OrderItemId));
            return await GetListAsync<InvoiceItem>(srequest);
        }

        public Task<SelectResponse<List<InvoiceItem>>> GetInvoiceItemsByOrderItemAsync(SelectRequest request, long OrderItemId)
        {
            // The same read as GetInvoiceItemsByOrderItemIdAsync under a second name.
            return GetInvoiceItemsByOrderItemIdAsync(request, OrderItemId);
        }

        public async Task<SelectResponse<InvoiceTaxAlloc>> GetInvoiceTaxAllocAsync(SelectRequest srequest, long Id)
        {
            SelectRequest request = SelectRequest.FromRequest(srequest);
            request.Filter(Exp.Eq(InvoiceTaxAlloc.Property.InvoiceTaxAllocId.ToString(), Id));
            return await GetSingleAsync<InvoiceTaxAlloc>(request);
        }

        public async Task<SelectResponse<List<InvoiceBatchAllocation>>> GetInvoiceBatchAllocationByBatchIdAsync(SelectRequest request, long BatchId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(InvoiceBatchAllocation.Property.BatchId.ToString(), BatchId));
            return await GetListAsync<InvoiceBatchAllocation>(srequest);
        }

        /// <summary>
        /// The allocations made against the invoice's journal (the invoice id is its journal id).
        /// </summary>
        public async Task<SelectResponse<List<JournalAlloc>>> GetJournalAllocsByInvoiceIdAsync(SelectRequest srequest, long InvoiceId)
        {
            SelectRequest request = SelectRequest.FromRequest(srequest);
            // An allocation made against the invoice points at it through RefJournalId, so the
            // invoice id is matched there rather than on JournalId.
            request.Filter(Exp.Eq(JournalAlloc.Property.RefJournalId.ToString(), InvoiceId));
            return await GetListAsync<JournalAlloc>(request);
        }

        /// <summary>
        /// The contact's allocations of the line of business dated on or before the invoice date
        /// that still hold an amount (total above adjusted), other than those of the invoice and of
        /// the invoice it refers to.
        /// </summary>
        public async Task<SelectResponse<List<JournalAlloc>>> GetJournalWalletsAsync(SelectRequest srequest, string InvoiceDate, long InvoiceId, long ContactId, int Invoicetype, long LobId, long Refinvoiceid)
        {
            SelectRequest request = SelectRequest.FromRequest(srequest);
            // Only the contact and, when LobId is not 0, the line of business go into the database
            // filter; LobId 0 takes every line of business.
            Exp filter = Exp.Eq(JournalAlloc.Property.ContactId.ToString(), ContactId);
            if (LobId != 0) filter &= Exp.Eq(JournalAlloc.Property.LobId.ToString(), LobId);
            request.Filter(filter);
            var allocs = await GetListAsync<JournalAlloc>(request);
            if (allocs.Result != null)
            {
                // An empty InvoiceDate becomes DateTime.MaxValue, so the date test drops nothing.
                // Otherwise the text is parsed by Convert.ToDateTime under the current culture,
                // and only the dates are compared, so a journal later on the invoice day still
                // passes.
                DateTime date = string.IsNullOrEmpty(InvoiceDate) ? DateTime.MaxValue : Convert.ToDateTime(InvoiceDate);
                // An allocation with total 100 and adjusted 100 is dropped as used up, while one
                // with 100 and 40 is kept. Refinvoiceid 0 skips the referred-invoice test
                // altogether.
                allocs.Result = allocs.Result.Where(x => x.JournalDate.Date <= date.Date && x.TotalAmount > x.AdjustedAmount
                    && x.JournalId != InvoiceId && (Refinvoiceid == 0 || x.JournalId != Refinvoiceid)).ToList();
            }
            return allocs;
        }

        /// <summary>
        /// The ledger whose default tax group is the given one (the first by id).
        /// </summary>
        public async Task<SelectResponse<Ledger>> GetLedgerByTaxGroupAsync(SelectRequest sRequest, Enums.InvoiceType InvoiceType, Enums.InvoiceMode InvoiceMode, long lobId, long TaxGroupId)
        {
            SelectRequest request = SelectRequest.FromRequest(sRequest);
            request.Filter(Exp.Eq("defaulttaxgroupid", TaxGroupId));
            return await GetSingleAsync<Ledger>(request);
        }

        /// <summary>
        /// Sets the invoice's paid amount to the allocations made against it plus AdjustedAmount,
        /// and returns that amount.
        /// </summary>
        public async Task<decimal> RefreshInvoicePaymentAsync(SelectRequest request, long invoiceId, decimal AdjustedAmount)
        {
            var allocs = await GetJournalAllocsByInvoiceIdAsync(request, invoiceId);
            // Paid is AdjustedAmount plus the adjusted amounts of all allocations against the
            // invoice: allocations of 300 and 200 with AdjustedAmount 50 give 550, and with none
            // found paid is AdjustedAmount alone.
            decimal paid = AdjustedAmount + (allocs.Result == null ? 0 : allocs.Result.Sum(x => x.AdjustedAmount));
            // Writes the total over paidamount rather than adding to it, so two calls with the
            // same values leave the same amount.
            var update = new Unibase.Data.Sql.Update("galmeliotransact_invoices").Value("paidamount", paid).Where(Exp.Eq("invoiceid", invoiceId));
            // The update runs on an action request made from the select request, as ExecuteAsync
            // takes an ActionRequest.
            await _repository.ExecuteAsync(ActionRequest.FromRequest(request), update);
            return paid;
        }

        /// <summary>
        /// Copies the public properties of source onto a new T by name (case-insensitive), then the
        /// values of extra (when given) the same way, for the properties source does not have.
        /// </summary>
        private static T _CopyTo<T>(object source, IDictionary<string, object> extra = null) where T : new()
        {
            T target = new T();
            // Every source property name, lower-cased, is kept so extra values never overwrite a
            // name the source has, even when the source's value is null or its type did not fit.
            var carried = source.GetType().GetProperties().Select(p => p.Name.ToLowerInvariant()).ToHashSet();
            // Target properties starting with __ are left out, so keys such as __Id and
            // __IsNewEntity are set by the callers after copying. Two target properties whose
            // names differ only in case make ToDictionary throw.
            var props = typeof(T).GetProperties().Where(p => p.CanWrite && !p.Name.StartsWith("__")).ToDictionary(p => p.Name.ToLowerInvariant());
            foreach (var sp in source.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
                if (props.TryGetValue(sp.Name.ToLowerInvariant(), out var tp) && tp.PropertyType.IsAssignableFrom(sp.PropertyType))
                    tp.SetValue(target, sp.GetValue(source));
            if (extra != null)
                foreach (var kv in extra)
                    if (kv.Value != null && props.TryGetValue(kv.Key.ToLowerInvariant(), out var tp) && !carried.Contains(kv.Key.ToLowerInvariant()))
                        tp.SetValue(target, Unibase.Data.Db.ConvertTo(kv.Value, Nullable.GetUnderlyingType(tp.PropertyType) ?? tp.PropertyType));
            return target;
        }

        /// <summary>
        /// Saves the line (a new one when InvoiceItemId is 0), its own values with those of dictObj where
        /// the request has no such property: its journal item under the line's term (journal entry), then the invoice
        /// item of the same key; returns it as read back.
        /// </summary>
        public async Task<ActionResponse<InvoiceItem>> SaveInvoiceItemAsync(ActionRequest request, Requests.InvoiceItem invItemRequest, ExpandoObject dictObj)
        {
            // dictObj, an ExpandoObject, serves as the dictionary of extra values, filling
            // journal-line properties the request type does not declare.
            var line = _CopyTo<Galmelio.Transact.Accounting.Entities.JournalItemEntity>(invItemRequest, dictObj);
            line.__Id = invItemRequest.InvoiceItemId;
            // The line is filed under its term: the term id becomes the journal entry id.
            line.JournalEntryId = invItemRequest.InvoiceTermId;
            var savedLine = await _repository.SaveAsync(request, line);
            // A failed journal-line save returns its code and message before the invoice item is
            // touched.
            if (savedLine.Status != ResponseStatus.Success)
                return ActionResponse<InvoiceItem>.CreateErrorResponse(savedLine.Code, savedLine.Message);
            InvoiceItemEntity entity = _CopyTo<InvoiceItemEntity>(invItemRequest, dictObj);
            // The invoice item takes the journal line's __Id as it stands after that save, so both
            // rows share one key.
            entity.__Id = line.__Id;
            // Insert or update is chosen by whether a row with that key already exists, not by the
            // key being 0.
            entity.__IsNewEntity = await _repository.GetAsync<InvoiceItemEntity>(SelectRequest.FromRequest(request), entity.__Id) == null;
            var saved = await _repository.SaveAsync(request, entity);
            if (saved.Status != ResponseStatus.Success)
                return ActionResponse<InvoiceItem>.CreateErrorResponse(saved.Code, saved.Message);
            // The key comes from the save's PkValue, or from the request's InvoiceItemId when the
            // save reports none.
            long id = Convert.ToInt64(saved.PkValue ?? invItemRequest.InvoiceItemId);
            var info = await GetInvoiceItemAsync(SelectRequest.FromRequest(request), id);
            return ActionResponse<InvoiceItem>.CreateSuccessResponse("Invoice Item Saved Successfully", info.Result);
        }

        public async Task<ActionResponse<InvoiceTerm>> SaveInvoiceTermAsync(ActionRequest request, Requests.InvoiceTerm obj)
        {
            // Terms go through the same copy, existence check and read-back as lines, with no
            // extra values.
            InvoiceTermEntity entity = _CopyTo<InvoiceTermEntity>(obj);
            entity.__Id = obj.InvoiceTermId;
            entity.__IsNewEntity = await _repository.GetAsync<InvoiceTermEntity>(SelectRequest.FromRequest(request), entity.__Id) == null;
            // A non-zero AccountId overrides whatever LedgerId the copy carried; 0 leaves the
            // copied LedgerId.
            if (obj.AccountId != 0) entity.LedgerId = obj.AccountId;
            var saved = await _repository.SaveAsync(request, entity);
            if (saved.Status != ResponseStatus.Success)
                return ActionResponse<InvoiceTerm>.CreateErrorResponse(saved.Code, saved.Message);
            SelectRequest srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(InvoiceTerm.Property.InvoiceTermId.ToString(), Convert.ToInt64(saved.PkValue ?? obj.InvoiceTermId)));
            var info = await GetSingleAsync<InvoiceTerm>(srequest);
            return ActionResponse<InvoiceTerm>.CreateSuccessResponse("Invoice Term Saved Successfully", info.Result);
        }

        public async Task<ActionResponse<InvoiceTaxAlloc>> SaveInvoiceTaxAllocAsync(ActionRequest request, Requests.InvoiceTaxAlloc obj)
        {
            InvoiceTaxAllocEntity entity = _CopyTo<InvoiceTaxAllocEntity>(obj);
            entity.__Id = obj.InvoiceTaxAllocId;
            var saved = await _repository.SaveAsync(request, entity);
            if (saved.Status != ResponseStatus.Success)
                return ActionResponse<InvoiceTaxAlloc>.CreateErrorResponse(saved.Code, saved.Message);
            // Read back by PkValue or, when that is absent, by the request's InvoiceTaxAllocId.
            var info = await GetInvoiceTaxAllocAsync(SelectRequest.FromRequest(request), Convert.ToInt64(saved.PkValue ?? obj.InvoiceTaxAllocId));
            return ActionResponse<InvoiceTaxAlloc>.CreateSuccessResponse("Invoice Tax Saved Successfully", info.Result);
        }

        /// <summary>
        /// The item's name, SKU, unit, tax group and description on the row.
        /// </summary>
        public async Task<ActionResponse<InvoiceRow>> GetItemRelatedDetailsAsync(ActionRequest request, Galmelio.Transact.Requests.Invoices.InvoiceRow obj)
        {
            // The row starts as a copy of the request's row, so values the caller sent that the
            // item does not supply are kept.
            InvoiceRow row = _CopyTo<InvoiceRow>(obj);
            var item = await DependencyConfig.Resolve<IItemManager>().GetItemAsync(SelectRequest.FromRequest(request), row.ItemId);
            if (item.Result == null)
                return ActionResponse<InvoiceRow>.CreateErrorResponse("404", "Item Not Found");
            row.ItemName = item.Result.ItemName;
            row.ItemSKU = item.Result.SKU;
            row.TaxGroupId = item.Result.TaxGroupId;
            row.TaxGroupName = item.Result.TaxGroupName;
            // Name, SKU and tax group always come from the item, but the description only when the
            // row has none, so a typed description is kept.
            if (string.IsNullOrEmpty(row.Description)) row.Description = item.Result.Description;
            return ActionResponse<InvoiceRow>.CreateSuccessResponse("Success", row);
        }

        /// <summary>
        /// Moves the invoice of the VersionGuid to the first confirmed stage of its app and, when
        /// asked, generates the wallets of its organization.
        /// </summary>
        public async Task<ActionResponse<Invoice>> ConfirmInvoiceAsync(ActionRequest request, string VersionGuid, bool IsGenerateWallet)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // The invoice is found by its VersionGuid, which is also what the stage change is
            // keyed on.
            srequest.Filter(Exp.Eq(Invoice.Property.VersionGuid.ToString(), VersionGuid));
            var invoice = await GetSingleAsync<Invoice>(srequest);
            if (invoice.Result == null)
                return ActionResponse<Invoice>.CreateErrorResponse("404", "Invoice Not Found");
            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            // The target is the first stage of the invoice's app with Confirmed status; OldStageId
            // tells the stage change where the invoice stands now.
            var stage = await stageManager.GetFirstStageAsync(SelectRequest.FromRequest(request), invoice.Result.InstalledAppId, (int)Unibase.Data.StageStatuses.Confirmed);
            if (stage.Result == null)
                return ActionResponse<Invoice>.CreateErrorResponse("404", "Stage Not Found");
            var changed = await stageManager.ChangeStageAsync(request, new ChangeStage { StageId = stage.Result.StageId, InstalledAppId = invoice.Result.InstalledAppId, OldStageId = invoice.Result.StageId, VersionGuid = VersionGuid });
            if (changed.Status != ResponseStatus.Success)
                return ActionResponse<Invoice>.CreateErrorResponse(changed.Code, changed.Message);
            // Wallets are generated for the invoice's OrganizationId, passed as the contact id,
            // and only after the stage change succeeded.
            if (IsGenerateWallet)
                await GenerateWalletfrominvoiceAsync(SelectRequest.FromRequest(request), invoice.Result.OrganizationId);
            // The invoice is read again so the response shows the new stage.
            var info = await GetInvoiceAsync(SelectRequest.FromRequest(request), invoice.Result.InvoiceId);
            return ActionResponse<Invoice>.CreateSuccessResponse("Invoice Confirmed Successfully", info.Result);
        }

        /// <summary>
        /// Generates the wallets of every offer the contact takes part in; the response carries the
        /// last of those offer contacts.
        /// </summary>
        public async Task<ActionResponse<OfferContact>> GenerateWalletfrominvoiceAsync(SelectRequest srequest, long ContactId)
        {
            SelectRequest request = SelectRequest.FromRequest(srequest);
            // Offer contacts are matched on OrganizationId, the value callers pass as ContactId.
            request.Filter(Exp.Eq(OfferContact.Property.OrganizationId.ToString(), ContactId));
            var offerContacts = await GetListAsync<OfferContact>(request);
            IOfferManager offerManager = DependencyConfig.Resolve<IOfferManager>();
            OfferContact last = null;
            // Offers are handled one by one: the first failure returns its code and message and
            // ends the loop. With no offer contacts, the success response carries null.
            foreach (var oc in offerContacts.Result ?? new List<OfferContact>())
            {
                var res = await offerManager.GenerateWalletsAsyncAsync(ActionRequest.FromRequest(srequest), oc.OfferId, ContactId);
                if (res.Status != ResponseStatus.Success)
                    return ActionResponse<OfferContact>.CreateErrorResponse(res.Code, res.Message);
                last = oc;
            }
            return ActionResponse<OfferContact>.CreateSuccessResponse("Wallets Generated Successfully", last);
        }

        /// <summary>
        /// Sets the invoice's series, number and template.
        /// </summary>
        public async Task<ActionResponse<Invoice>> UpdateInvoiceSeriesAsync(ActionRequest request, long invoiceId, long seriesId, string invoiceno, long templateid)
        {
            // The series and number are stored on the journal row, whose journalid equals the
            // invoice id, while the template is stored on the invoice row. The journal is updated
            // first, and a failure there returns before the invoice update.
            var journal = new Unibase.Data.Sql.Update("galmeliotransact_journals").Value("seriesid", seriesId).Value("journalno", invoiceno).Where(Exp.Eq("journalid", invoiceId));
            var res = await _repository.ExecuteAsync(request, journal);
            if (res.Status != ResponseStatus.Success)
                return ActionResponse<Invoice>.CreateErrorResponse(res.Code, res.Message);
            var invoice = new Unibase.Data.Sql.Update("galmeliotransact_invoices").Value("templateid", templateid).Where(Exp.Eq("invoiceid", invoiceId));
            res = await _repository.ExecuteAsync(request, invoice);
            if (res.Status != ResponseStatus.Success)
                return ActionResponse<Invoice>.CreateErrorResponse(res.Code, res.Message);
            var info = await GetInvoiceAsync(SelectRequest.FromRequest(request), invoiceId);
            return ActionResponse<Invoice>.CreateSuccessResponse("Invoice Series Updated Successfully", info.Result);
        }

        /// <summary>
        /// The number as the series would show it: the series code before the number.
        /// </summary>
        public async Task<SelectResponse<string>> GetSampleInvoiceNoAsync(SelectRequest request, string invoiceNo, string InvoiceDate, long seriesid)
        {
            var series = await DependencyConfig.Resolve<ISeriesManager>().GetSeriesAsync(SelectRequest.FromRequest(request), seriesid);
            // A missing series or null code adds nothing: series code INV/ with number 0042 gives
            // INV/0042, and no series gives 0042.
            string code = series.Result == null ? "" : series.Result.SeriesCode;
            return SelectResponse<string>.CreateSuccessResponse("Success", (code ?? "") + invoiceNo);
        }

        /// <summary>
        /// Creates the sales invoice of the order the request names.
        /// </summary>
        public Task<ActionResponse<Invoice>> CreateInvoiceFromOrderAsync(ActionRequest request, Requests.Invoice obj)
        {
            // Only OrderId, AutoAdjustment and SystemNotes are carried into the bill request;
            // other values of obj are not passed on.
            return CreateSalesInvoice(request, new Requests.BillInvoice { OrderId = obj.OrderId, AutoAdjustment = obj.AutoAdjustment, SystemNotes = obj.SystemNotes });
        }

        /// <summary>
        /// Creates one more sales invoice of the order the request names.
        /// </summary>
        public Task<ActionResponse<Invoice>> CreateDuplicateInvoiceForOrderAsync(ActionRequest request, Requests.Invoice obj)
        {
            // Goes through the same order path with the same values as
            // CreateInvoiceFromOrderAsync.
            return CreateInvoiceFromOrderAsync(request, obj);
        }

        /// <summary>
        /// The invoice's print: its own template (or the first invoice template when it has none).
        /// </summary>
        public async Task<SelectResponse<PrintTemplate>> PrintInvoiceAsync(SelectRequest srequest, long Id, bool isPrintPreview, bool ispos)
        {
            var invoice = await GetInvoiceAsync(srequest, Id);
            if (invoice.Result == null)
                return SelectResponse<PrintTemplate>.CreateErrorResponse("404", "Invoice Not Found");
            // Passes the invoice's own TemplateId, where 0 makes GetVatInvoiceHtmlAsync take the
            // first Invoice template; the invoice was found above, so a null result here means no
            // template.
            string html = await GetVatInvoiceHtmlAsync(srequest, Id, invoice.Result.TemplateId, isPrintPreview);
            if (html == null)
                return SelectResponse<PrintTemplate>.CreateErrorResponse("404", "Template Not Found");
            // The invoice number serves as the file name of the print.
            return SelectResponse<PrintTemplate>.CreateSuccessResponse("Success", new PrintTemplate { PrintHTML = html, FileName = invoice.Result.InvoiceNo, PkId = Id });
        }

        /// <summary>
        /// The template filled with the invoice's values (its columns as tokens), its item row once a
        /// line (the lines' print query columns as tokens), once per copy of the template; null when
        /// the template or the invoice is not found.
        /// </summary>
        public async Task<string> GetVatInvoiceHtmlAsync(SelectRequest srequest, long InvoiceId, long TemplateId, bool isPrintPreview = false)
        {
            ITemplateManager templateManager = DependencyConfig.Resolve<ITemplateManager>();
            // TemplateId 0 picks the first template listed under Invoice; an id that finds
            // nothing, or an empty list, leaves template null.
            Template template = TemplateId != 0 ? (await templateManager.GetTemplateAsync(SelectRequest.FromRequest(srequest), TemplateId)).Result
                : (await templateManager.GetTemplatesAsync(SelectRequest.FromRequest(srequest), "Invoice")).Result?.FirstOrDefault();
            var invoice = await GetInvoiceAsync(srequest, InvoiceId);
            if (template == null || invoice.Result == null)
                return null;
            DataTable dt = new DataTable();
            // Only readable, non-indexed properties of primitive, string, decimal or DateTime type
            // become tokens; nullable and enum properties are not primitive and so are left out.
            var props = typeof(Invoice).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && !p.Name.StartsWith("__")
                && (p.PropertyType.IsPrimitive || p.PropertyType == typeof(string) || p.PropertyType == typeof(decimal) || p.PropertyType == typeof(DateTime))).ToList();
            foreach (var p in props) dt.Columns.Add(p.Name.ToLowerInvariant(), typeof(string));
            DataRow row = dt.NewRow();
            // Values are written as invariant-culture text, so 1234.5m becomes 1234.5 whatever the
            // server's culture.
            foreach (var p in props) row[p.Name.ToLowerInvariant()] = Convert.ToString(p.GetValue(invoice.Result), System.Globalization.CultureInfo.InvariantCulture);
            dt.Rows.Add(row);
            var helper = new TemplateHelper(_dbContext);
            // Lines come from the InvoiceItem print query limited to this invoice, in ascending
            // invoiceitemid order, which sets the order of the printed rows.
            var lines = await GetDataTableAsync(srequest, new InvoiceItem().PrintQuery(srequest).Where("galmeliotransact_invoices.invoiceid", InvoiceId).OrderBy("galmeliotransact_invoiceitems.invoiceitemid"));
            // The stored template text is URL-decoded before use; item rows are filled first, then
            // the remaining tokens from the single invoice row, with no extra values.
            string text = await PrintItemRows.FillAsync(SelectRequest.FromRequest(srequest), helper, System.Web.HttpUtility.UrlDecode(template.TemplateText), lines);
            text = await helper.GetTemplatedTextAsync(SelectRequest.FromRequest(srequest), text, new Dictionary<string, string>(), row);
            var copies = await templateManager.GetCopyItemsAsync(SelectRequest.FromRequest(srequest), template.TemplateId);
            if (copies.Result == null || copies.Result.Count == 0)
                return text;
            // Each copy gets the filled text with {{CopyTitle}} replaced by its name, joined by an
            // empty appbreak paragraph, so copies Original and Duplicate give two blocks. With no
            // copies, the text is returned with {{CopyTitle}} as it stands.
            return string.Join("<p class='appbreak'></p>", copies.Result.Select(cp => text.Replace("{{CopyTitle}}", cp.CopyItemName)));
        }
            /// <summary>
        /// The invoices that refer to the invoice (its returns and notes), within the filter the
        /// request already carries.
        /// </summary>
        public async Task<SelectResponse<List<Invoice>>> GetInvoicesByRefInvoiceIdAsync(SelectRequest srequest, long RefInvoiceId)
        {
            // As in GetInvoiceItemsAsync, the condition is added to, and left in, the caller's own
            // request.
            Exp filter = srequest.Filter();
            filter &= Exp.Eq(Invoice.Property.RefInvoiceId.ToString(), RefInvoiceId);
            srequest.Filter(filter);
            return await GetListAsync<Invoice>(srequest);
        }

        /// <summary>
        /// Takes Quantity off the line's returned quantity (a return against it was voided).
        /// </summary>
        public async Task<ActionResponse> RefreshReturnQuantityAsync(SelectRequest srequest, long InvoiceItemId, decimal Quantity)
        {
            var item = await GetInvoiceItemAsync(srequest, InvoiceItemId);
            if (item.Result == null)
                return ActionResponse.CreateErrorResponse("404", "Invoice Item Not Found");
            // The new value is the stored returned quantity less Quantity: 5 returned and Quantity
            // 2 write 3.
            var update = new Unibase.Data.Sql.Update("galmeliotransact_invoiceitems").Value("returnedqty", item.Result.ReturnedQty - Quantity).Where(Exp.Eq("invoiceitemid", InvoiceItemId));
            // The update runs on an action request made from the select request.
            return await _repository.ExecuteAsync(ActionRequest.FromRequest(srequest), update);
        }
    }
}
