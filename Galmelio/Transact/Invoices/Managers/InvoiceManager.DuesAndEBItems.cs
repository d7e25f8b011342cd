/*
 * Builds the invoice-side queries for contact balances, next-number previews, print lists and the
 * EB item pickers, as part of the invoice manager. Most methods start from the request's own
 * filter, add their conditions with &=, write the combined filter back into the request and then
 * pass that same request to a list, single or scalar fetch. That way the caller's conditions and
 * the added ones apply together. The two balance methods instead build raw SQL joins over the
 * journal tables and return one summed decimal. The three picker methods turn item rows into
 * Option entries, with a placeholder entry when nothing matches.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Requests;
using Galmelio.Transact.Inventory.Constants;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Invoices.Constants;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Orders.Constants;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Opportunities.Managers;
using Galmelio.Transact.Opportunities.Infos;
using Galmelio.Transact.Taxes.Infos;
using Galmelio.Transact.Taxes.Managers;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Constants;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using System;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using System.Collections.Generic;
using Unibase.Data.Enums;
using Unibase.Dependency;
using Unibase.Platform.Series.Infos;
using Galmelio.Transact.Payments.Managers;


namespace Galmelio.Transact.Invoices.Managers
{
    internal partial class InvoiceManager : BaseManager, IInvoiceManager
    {
        /// <summary>
        /// Sums the open amount of one contact's invoices, leaving out debit notes, and returns it
        /// as a single decimal from a scalar SQL query.
        /// </summary>
        public async Task<decimal> GetOverDueAmountAsync(SelectRequest request, long ContactId, DateTime DueDate)
        {
            int[] RefStatusIds = { 3, 4, 5 };
            Exp filter = Exp.NotEq(Invoice.Property.InvoiceTypeId, (int)Enums.InvoiceType.DebitNote);
            filter &= Exp.NotLike(Invoice.Property.StageStatusDescription, "#");
            filter &= Exp.In(Invoice.Property.RefStatusId, RefStatusIds);
            filter &= Exp.Eq(Invoice.Property.ContactId, ContactId);
            // DateTime.MinValue means no cutoff, so every matching invoice counts. Otherwise Lt is
            // strict, so an invoice due exactly on DueDate is not included.
            if (DueDate != DateTime.MinValue)
                filter &= Exp.Lt(Invoice.Property.DueDate, DueDate);

            // Each invoice row joins its journal (same id) and its stage status, and adds
            // ABS(TotalAmount - PaidAmount) rounded to two places. For example, a total of 1000
            // with 400 paid adds 600, and a total of 1000 with 1200 paid adds 200, because ABS
            // drops the sign.
            Select select = new Select()
             .From("GalmelioTransact_Invoices i")
             .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("j.journalid", "i.invoiceid"))
             .InnerJoin("unibase_stages s", Exp.EqColumns("i.stageid", "s.stageid"))
             .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("s.stagestatusid", "ss.stagestatusid"))
             .Where(filter)
             .SelectSum("coalesce(ABS(j.TotalAmount - PaidAmount)::numeric(18,2), 0.00)", "OverDue");
            string sql = select.ToString();

            // The parameters come from the same Select that produced the SQL text, so the filter
            // values are bound rather than written into the string. The two must stay paired.
            decimal OverDueAmount = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(request), sql,
               InstructionType.Sql, select.GetParameters(SqlDialect.Default()));

            return OverDueAmount;
        }

        /// <summary>
        /// Sums the unallocated balance of a contact's credit and debit notes from their journals,
        /// skipping rows whose import ended in error.
        /// </summary>
        public async Task<decimal> GetCreditAmountAsync(SelectRequest request, long ContactId)
        {
            int[] InvoiceTypeIds = { (int)Enums.InvoiceType.CreditNote, (int)Enums.InvoiceType.DebitNote };
            Exp filter = Exp.In(Invoice.Property.InvoiceTypeId, InvoiceTypeIds);
            filter &= Exp.Eq(Invoice.Property.ContactId, ContactId);
            filter &= Exp.NotEq(Invoice.Property.ImportStatus, (int)Unibase.Platform.Portability.Enums.ImportStatus.Error);

            Select select = new Select()
             .From("GalmelioTransact_Invoices i")
             .InnerJoin("galmeliotransact_journals j", Exp.EqColumns("j.journalid", "i.invoiceid"))
             .LeftOuterJoin("galmeliotransact_journalallocs ja", Exp.EqColumns("j.journalid", "ja.journalid") & Exp.Eq("ja.alloctypeid", 1))
             .Where(filter)
             .SelectSum("coalesce(ABS(j.totalamount - coalesce(ja.AdjustedAmount, 0))::numeric(18,2), 0.00)", "CreditAmount");
            string sql = select.ToString();

            decimal CreditAmount = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(request), sql,
               InstructionType.Sql, select.GetParameters(SqlDialect.Default()));

            return CreditAmount;
        }

        /// <summary>
        /// Previews the next series code for an invoice date and returns it inside an otherwise
        /// empty Invoice as SeriesName.
        /// </summary>
        [SelectMethod(ApiName = "get Invoice next Number", AppName = AppConstants.transact, Description = "get invoice next number", UniqueName = UniqueNames.galmelio_transact_invoice_getinvoicenextnumber, MethodName = InvoiceAction.Misc.getinvoicenextnumber, ModuleName = ModuleConstants.Misc.Invoices, PackageName = PackageConstants.core, ParamName1 = SeriesConstants.Property.SeriesId, ParamName2 = InvoiceConstants.Property.InvoiceDate)]
        public async Task<SelectResponse<Invoice>> GetInvoiceNextNumberAsync(SelectRequest request, long SeriesId, string InvoiceDate)
        {
            ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();

            ActionRequest arequest = ActionRequest.FromRequest(request);

            string dateFormat = "yyyy-MM-dd"; // yyyy - year, dd - day,MM - month
            // InvoiceDate must match yyyy-MM-dd exactly, for example 2-digit month and day. Any
            // other shape makes ParseExact throw a FormatException before the series is consulted.
            DateTime TransactionDate = DateTime.ParseExact(InvoiceDate, dateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);

            SelectResponse<Unibase.Platform.Series.Infos.Series> SeriesCodeInfo = await _seriesManager.GetTempNextNumberAsync(request, SeriesId, TransactionDate);

            // A series error is passed on as an error response with code "1" and the series
            // manager's message, so the caller sees why no number came back.
            if (SeriesCodeInfo.Status == ResponseStatus.Error)
                return SelectResponse<Invoice>.CreateErrorResponse("1", SeriesCodeInfo.Message);

            string SeriesCode = SeriesCodeInfo.Result.SeriesCode;

            // Only SeriesName is filled; every other Invoice field keeps its default.
            Invoice info = new Invoice
            {
                SeriesName = SeriesCode
            };

            return new SelectResponse<Invoice>
            {
                Result = info
            };
        }

        /// <summary>
        /// Lists approved invoices of one type whose invoice date lies between FromDate and ToDate,
        /// optionally narrowed to given ids, for printing.
        /// </summary>
        public async Task<SelectResponse<List<InvoicePrint>>> GetInvoicesListAsync(SelectRequest srequest, DateTime FromDate, DateTime ToDate, int InvoiceTypeId, string GSTNo, List<long> Invoiceids, List<decimal> Rates)
        {

            // The caller's filter is extended, not replaced, and then stored back on srequest,
            // which GetListAsync reads.
            Exp filter = srequest.Filter();
            filter &= Exp.Eq(InvoicePrint.Property.InvoiceTypeId, InvoiceTypeId);
            // An empty id list adds no id condition, so every invoice that passes the other
            // conditions is returned.
            if (Invoiceids.Count > 0) filter &= Exp.In(InvoicePrint.Property.InvoiceId, Invoiceids);
            if (Rates.Count > 0) filter &= Exp.Eq(InvoicePrint.Property.Contact_Gstno, GSTNo);
            filter &= Exp.Eq(InvoicePrint.Property.InvoiceStatusId, (int)Enums.InvoiceStatus.Approved);
            filter &= Exp.Between(InvoicePrint.Property.InvoiceDate, FromDate, ToDate);
            filter &= Exp.NotLike(InvoicePrint.Property.StageStatusDescription, "#");
            srequest.Filter(filter);
            return await GetListAsync<InvoicePrint>(srequest);
        }


        #region New Methods

        /// <summary>
        /// Fetches the print view of one invoice, keeping any filter already on the request.
        /// </summary>
        public async Task<SelectResponse<InvoicePrint>> GetInvoicePrintAsync(SelectRequest request, long InvoiceId)
        {
            Exp filter = request.Filter();

            filter &= Exp.Eq(InvoicePrint.Property.InvoiceId, InvoiceId);

            request.Filter(filter);

            return await GetSingleAsync<InvoicePrint>(request);
        }

        #endregion

        /// <summary>
        /// Feeds an autocomplete with items of one order, searched by name or SKU and excluding
        /// items already chosen.
        /// </summary>
        [SelectMethod (ApiName = "AutoPendingEBItemsForInvoice", AppName = AppConstants.transact, Description = "AutoPendingEBItemsForInvoice", UniqueName = UniqueNames.galmelio_transact_invoices_autopendingebitemsforinvoice, MethodName = InvoiceAction.Misc.autopendingebitemsforinvoice, ModuleName = ModuleConstants.Misc.Invoices, PackageName = PackageConstants.core, ParamName1 = OrderConstants.Property.OrderId, ParamName2 = Orders.Constants.OrderItemConstants.Property.ItemIds, ParamName3 = EBConstants.Property.Term, ParamName4 = EBConstants.Property.AuthToken)]
        public async Task<SelectResponse<List<Option>>> AutoPendingEBItemsForInvoiceAsync(SelectRequest srequest, long OrderId, string ItemIds, string term, string authToken)
        {

            Exp filter = srequest.Filter();

            // "undefined" is treated like an empty term because clients can send that literal
            // text. The match is Like on name or SKU, so part of either finds the item.
            if (!string.IsNullOrEmpty(term) && term != "undefined")
                filter &= (Exp.Like(Orders.Infos.OrderItem.Property.ItemName, term) |
                      Exp.Like(Orders.Infos.OrderItem.Property.SKU, term));

            if (!string.IsNullOrEmpty(ItemIds))
            {
                // Empty pieces are dropped so trailing or doubled commas are harmless. For
                // example, "4,,7," becomes 4 and 7, and both are then excluded. A piece that is
                // not a number makes long.Parse throw.
                string[] strings = ItemIds.Split(',').Where(x => !String.IsNullOrEmpty(x)).ToArray();

                long[] itemIds = strings.Select(long.Parse).ToArray();
                filter &= Exp.NotIn(Orders.Infos.OrderItem.Property.ItemId, itemIds);
            }

            // The filter must be stored on srequest before the order manager call, because that
            // call receives only the request and the order id.
            srequest.Filter(filter);

            IOrderManager manager = DependencyConfig.Resolve<IOrderManager>();
            var entities = await manager._GetOrderItemsAsync(srequest, OrderId);

            List<Option> options = new List<Option>();
            // Each option shows "SKU - name" and carries the item id as text. An empty result
            // gives one "No item found" option with value "0", so the picker is never empty.
            if (entities.Result.Count() > 0)
                options = entities.Result.Select(obj => new Option(obj.ItemName, obj.SKU + " - " + obj.ItemName, obj.ItemId.ToString())).ToList();
            else {

                options.Add(new Option("No item found", "", "0"));
            }

            var ol = new SelectResponse<List<Option>>()
            {
                Result = options
            };
            return ol;
        }

        /// <summary>
        /// Same picker as the order-based one, but searches the items of one invoice through this
        /// manager's GetInvoiceItemsAsync.
        /// </summary>
        [SelectMethod(ApiName = "AutoPendingEBItemsForInvoicebyInvoiceId", AppName = AppConstants.transact, Description = "AutoPendingEBItemsForInvoicebyInvoiceId", UniqueName = UniqueNames.galmelio_transact_invoices_AutoPendingEBItemsForInvoicebyInvoiceId, MethodName = InvoiceAction.Misc.AutoPendingEBItemsForInvoicebyInvoiceId, ModuleName = ModuleConstants.Misc.Invoices, PackageName = PackageConstants.core, ParamName1 = nameof(Invoices.Infos.InvoiceItem.Property.InvoiceId), ParamName2 = Orders.Constants.OrderItemConstants.Property.ItemIds, ParamName3 = EBConstants.Property.Term, ParamName4 = EBConstants.Property.AuthToken)]
        public async Task<SelectResponse<List<Option>>> AutoPendingEBItemsForInvoicebyInvoiceIdAsync(SelectRequest srequest, long InvoiceId, string ItemIds, string term, string authToken)
        {

            Exp filter = srequest.Filter();

            // As in the order picker, an empty or "undefined" term adds no search condition and
            // Like matches part of the name or SKU.
            if (!string.IsNullOrEmpty(term) && term != "undefined")
                filter &= (Exp.Like(Invoices.Infos.InvoiceItem.Property.ItemName, term) |
                      Exp.Like(Invoices.Infos.InvoiceItem.Property.SKU, term));

            if (!string.IsNullOrEmpty(ItemIds))
            {
                string[] strings = ItemIds.Split(',').Where(x => !String.IsNullOrEmpty(x)).ToArray();

                long[] itemIds = strings.Select(long.Parse).ToArray();
                filter &= Exp.NotIn(Invoices.Infos.InvoiceItem.Property.ItemId, itemIds);
            }

            srequest.Filter(filter);

            IInvoiceManager manager = DependencyConfig.Resolve<IInvoiceManager>();
            var entities = await GetInvoiceItemsAsync(srequest, InvoiceId);

            List<Option> options = new List<Option>();
            if (entities.Result.Count() > 0)
                options = entities.Result.Select(obj => new Option(obj.ItemName, obj.SKU + " - " + obj.ItemName, obj.ItemId.ToString())).ToList();
            else
            {

                options.Add(new Option("No item found", "", "0"));
            }

            var ol = new SelectResponse<List<Option>>()
            {
                Result = options
            };
            return ol;
        }

        /// <summary>
        /// Picker over the items of one delivery challan. Unlike the other pickers, the term must
        /// equal the item name or SKU exactly, because Eq is used instead of Like.
        /// </summary>
        [SelectMethod(ApiName = "AutoPendingEBDcItemsForInvoice", AppName = AppConstants.transact, Description = "AutoPendingEBDcItemsForInvoice", UniqueName = UniqueNames.galmelio_transact_invoices_AutoPendingEBDcItemsForInvoice, MethodName = InvoiceAction.Misc.AutoPendingEBDcItemsForInvoice, ModuleName = ModuleConstants.Misc.Invoices, PackageName = PackageConstants.core, ParamName1 = Inventory.Constants.DCConstants.Property.DcId, ParamName2 = Orders.Constants.OrderItemConstants.Property.ItemIds, ParamName3 = EBConstants.Property.Term, ParamName4 = EBConstants.Property.AuthToken)]
        public async Task<SelectResponse<List<Option>>> AutoPendingEBDcItemsForInvoiceAsync(SelectRequest srequest, long DcId, string ItemIds, string term, string authToken)
        {

            Exp filter = srequest.Filter();

            if (!string.IsNullOrEmpty(term) && term != "undefined")
                filter &= (Exp.Eq(Inventory.Infos.DcItem.Property.ItemName, term) |
                      Exp.Eq(Inventory.Infos.DcItem.Property.SKU, term));

            srequest.Filter(filter);

            IDcManager manager = DependencyConfig.Resolve<IDcManager>();
            // The DC manager receives the request with the term condition already stored on it.
            var entities = await manager.GetDcItemsbydcIdAsync(srequest, DcId);

            List<Option> options = new List<Option>();
            if (entities.Result.Count() > 0)
                options = entities.Result.Select(obj => new Option(obj.ItemName, obj.Sku + " - " + obj.ItemName, obj.ItemId.ToString())).ToList();
            else
            {

                options.Add(new Option("No item found", "", "0"));
            }

            var ol = new SelectResponse<List<Option>>()
            {
                Result = options
            };
            return ol;
        }

        /// <summary>
        /// Lists the EB rows linked to one invoice, combined with the request's existing filter.
        /// </summary>
        [SelectMethod(ApiName = "GetOpportunityEBsByInvoiceId", ParamName1 = "InvoiceId", AppName = AppConstants.transact, Description = "GetOpportunityEBsByInvoiceId", UniqueName = UniqueNames.galmelio_transact_orders_GetOpportunityEBsByInvoiceId, MethodName = OrderAction.Misc.GetOpportunityEBsByInvoiceId, ModuleName = "invoices", PackageName = PackageConstants.core)]
        public async Task<SelectResponse<List<OpportunityEB>>> GetOpportunityEBsByInvoiceIdAsync(SelectRequest request, long InvoiceId)
        {
            Exp filter = request.Filter();

            filter &= Exp.Eq(OpportunityEB.Property.InvoiceId, InvoiceId);

            request.Filter(filter);
            return await GetListAsync<OpportunityEB>(request);
        }

         /// <summary>
         /// Finds the opportunity behind an order and returns that opportunity's EB rows.
         /// </summary>
         [SelectMethod(ApiName = "GetEBsDetailsByOrderId", ParamName1 = "OrderId", AppName = AppConstants.transact, Description = "GetEBsDetailsByOrderId", UniqueName = UniqueNames.galmelio_transact_orders_GetEBsDetailsByOrderId, MethodName = OrderAction.Misc.GetEBsDetailsByOrderId, ModuleName = "invoices", PackageName = PackageConstants.core)]
        public async Task<SelectResponse<List<OpportunityEB>>> GetEBsDetailsByOrderIdAsync(SelectRequest srequest, long OrderId)
        {
            var Ebinfo = new SelectResponse<List<OpportunityEB>>();
            IOrderManager manager = DependencyConfig.Resolve<IOrderManager>();
            IOpportunityManager oppmanager = DependencyConfig.Resolve<IOpportunityManager>();

            var OrderInfo = await manager.GetOrderAsync(srequest, OrderId);
            // A missing order or a RefOpportunityId of 0 skips both lookups, so the caller gets an
            // empty response with no result set.
            if (OrderInfo.Result != null && OrderInfo.Result.RefOpportunityId != 0)
            {

                var OpportunityDetails = await oppmanager.GetOpportunityAsync(srequest, OrderInfo.Result.RefOpportunityId);
                // The EB query is given the OpportunityId read from the fetched opportunity, not
                // the order id.
                Ebinfo = await GetOpportunityEBsByOrderIdAsync(srequest, OpportunityDetails.Result.OpportunityId);
            }


            return Ebinfo;
        }
    }
}
