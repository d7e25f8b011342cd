/*
 * Serves invoice lookups, refreshes of invoice totals and journal allocations, tax-allocation and
 * sales-person updates, and autocomplete lists of items still to be invoiced from a dc or an
 * order. Most lookups take the caller's SelectRequest, AND an extra equality onto its existing
 * filter and write it back, so the request object itself is changed. Writes go through _repository
 * or raw SQL against the GalmelioTransact tables. RefreshInvoiceTotalsAsync reads terms through
 * GetInvoiceTermsByInvoiceAsync, updates the invoice row, then calls
 * RefreshTaxClassificationsByInvoiceIdAsync. Both autocomplete methods build Option lists whose
 * value joins a line id and an item id with a colon.
 */
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Data;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Data.Common;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Helpers;
using Unibase.Core.Helpers.AutoComplete;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Core.Helpers;
using Unibase.Dependency;



using Galmelio.Transact.Invoices.Entities;
using Galmelio.Transact.Orders.Constants;
using Galmelio.Transact.Payments.Entities;
using Galmelio.Transact.Orders.Entities;



using Unibase.Platform.Managers;

using Galmelio.Transact.Inventory.Constants;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Invoices.Constants;
using Galmelio.Transact.Orders.Infos;

namespace Galmelio.Transact.Invoices.Managers
{
    internal partial class InvoiceManager : BaseManager, IInvoiceManager
    {
        /// <summary>
        /// Reads the single invoice linked to the given DcId, combining that condition with
        /// whatever filter the request already carries.
        /// </summary>
        [SelectMethod(ApiName = "get Invoice by dc", AppName = "transact", Description = "get invoice by dc", UniqueName = "galmelio_transact_invoice_getinvoicebydcid", MethodName = "getinvoicebydc",
            ModuleName = "invoices", PackageName = "galmelio", ParamName1 = "dcid")]
        public async Task<SelectResponse<Galmelio.Transact.Invoices.Infos.Invoice>> GetInvoiceByDcAsync(SelectRequest request, long DcId)
        {
            // Filter() with no argument reads the current expression; the call below replaces it
            // with the combined one.
            var filter = request.Filter();
            request.Filter(filter & Exp.Eq(Galmelio.Transact.Invoices.Infos.Invoice.Property.DcId.ToString(), DcId));

            var info = await GetSingleAsync<Galmelio.Transact.Invoices.Infos.Invoice>(request);
            return info;
        }





        /// <summary>
        /// Finds one invoice line by invoice id and item id, ANDed onto the request's existing
        /// filter.
        /// </summary>
        public async Task<SelectResponse<Galmelio.Transact.Invoices.Infos.InvoiceItem>> GetInvoiceItemAsync(SelectRequest srequest, long InvoiceId, long ItemId)
        {
            var exp = srequest.Filter();

            exp &= Exp.Eq(Galmelio.Transact.Invoices.Infos.InvoiceItem.Property.InvoiceId.ToString(), InvoiceId);
            exp &= Exp.Eq(Galmelio.Transact.Invoices.Infos.InvoiceItem.Property.ItemId.ToString(), ItemId);

            srequest.Filter(exp);
            var infoList = await GetSingleAsync<Galmelio.Transact.Invoices.Infos.InvoiceItem>(srequest);

            return infoList;
        }

        /// <summary>
        /// Same lookup as the two-key overload, narrowed further by OrderItemId. An OrderItemId of
        /// 0 drops that condition. Example: (7, 40, 0) filters InvoiceId=7 and ItemId=40 only,
        /// while (7, 40, 15) also requires OrderItemId=15.
        /// </summary>
        public async Task<SelectResponse<Galmelio.Transact.Invoices.Infos.InvoiceItem>> GetInvoiceItemAsync(SelectRequest srequest, long InvoiceId, long ItemId, long OrderItemId)
        {
            var exp = srequest.Filter();

            exp &= Exp.Eq(Galmelio.Transact.Invoices.Infos.InvoiceItem.Property.InvoiceId.ToString(), InvoiceId);
            exp &= Exp.Eq(Galmelio.Transact.Invoices.Infos.InvoiceItem.Property.ItemId.ToString(), ItemId);
            if(OrderItemId!=0)
            exp &= Exp.Eq(Galmelio.Transact.Invoices.Infos.InvoiceItem.Property.OrderItemId.ToString(), OrderItemId);

            srequest.Filter(exp);
            var infoList = await GetSingleAsync<Galmelio.Transact.Invoices.Infos.InvoiceItem>(srequest);

            return infoList;
        }






        /// <summary>
        /// Applies tax and assessable adjustments to existing allocation rows inside one
        /// transaction. Each incoming allocation is first copied into a fresh request object that
        /// keeps only its id, both adjustments and InvoiceItemId. Each copy is then loaded by id,
        /// updated and saved.
        /// </summary>
        [ActionMethod(ApiName = "updateinvoiceitemtaxalloc", AppName = "transact", Description = "updateinvoiceitemtaxalloc",
           UniqueName = "galmelio_transact_invoices_updateinvoiceitemtaxalloc", MethodName = "updateinvoiceitemtaxallocs",
           ModuleName = "invoices", PackageName = "galmelio")]
        public async Task<ActionResponse<Galmelio.Transact.Invoices.Infos.InvoiceTaxAlloc>> UpdateInvoiceItemTaxAllocsAsync(ActionRequest request, Galmelio.Transact.Invoices.Requests.InvoiceTaxAlloc model)
        {
            // The transaction may belong to an outer caller. Commit and rollback below run only
            // when this call started it, so an inherited transaction is left for the caller to
            // finish.
            using (var requestTrans = await request.BeginTransactionAsync())
            {

                var sRequest = SelectRequest.FromRequest(request);
                var obje = new Galmelio.Transact.Invoices.Requests.InvoiceTaxAlloc();
                var objList = new List<Galmelio.Transact.Invoices.Requests.InvoiceTaxAlloc>();


                foreach (var data in model.InvItemTaxAllocs)
                {
                    obje = new Galmelio.Transact.Invoices.Requests.InvoiceTaxAlloc()
                    {
                        InvoiceTaxAllocId = data.InvoiceTaxAllocId,
                        Adjustment = data.Adjustment,
                        AssesableAdjustment = data.AssesableAdjustment,
                        InvoiceItemId = data.InvoiceItemId
                    };

                    objList.Add(obje);
                }
                decimal taxAdjustment = 0;
                decimal assesableAdjustment = 0;
                foreach (var obj in objList)
                {
                    // This method only updates existing rows, so a zero id aborts the whole batch.
                    // Example: ids [5, 0] save row 5, then reach 0 and return error "1". If the
                    // transaction was started here, row 5's save is rolled back too.
                    if (obj.InvoiceTaxAllocId != 0)
                    {
                        taxAdjustment += obj.Adjustment;
                        assesableAdjustment += obj.AssesableAdjustment;
                        // The entity is fetched by its id and only its two adjustment fields are
                        // overwritten; its other columns keep their stored values.
                        var entity = await _repository.GetAsync<InvoiceTaxAllocEntity>(sRequest, obj.InvoiceTaxAllocId);
                        
                        entity.Adjustment = obj.Adjustment;
                        entity.AssesableAdjustment = obj.AssesableAdjustment;

                        var result = await _repository.SaveAsync<InvoiceTaxAllocEntity>(request, entity);

                    }
                    else
                    {
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();

                        return ActionResponse<Galmelio.Transact.Invoices.Infos.InvoiceTaxAlloc>.CreateErrorResponse("1", "TaxAllocs updation failed.");
                    }

                }

                // Reached only when every allocation had a nonzero id. An empty InvItemTaxAllocs
                // list also lands here and reports success without writing anything.
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();

                return ActionResponse<Galmelio.Transact.Invoices.Infos.InvoiceTaxAlloc>.CreateSuccessResponse($"TaxAllocs updated successfully.", null);
            }
        }

        /// <summary>
        /// Lists every invoice raised against the given order id, on top of any filter already on
        /// the request.
        /// </summary>
        public async Task<SelectResponse<List<Galmelio.Transact.Invoices.Infos.Invoice>>> GetInvoicesAsync(SelectRequest srequest, long orderId)
        {
            var exp = srequest.Filter();

            exp &= Exp.Eq(Galmelio.Transact.Invoices.Infos.Invoice.Property.OrderId.ToString(), orderId);


            srequest.Filter(exp);

            var infoList = await GetListAsync<Galmelio.Transact.Invoices.Infos.Invoice>(srequest);

            return infoList;
        }


        /// <summary>
        /// Recomputes an invoice's header amounts from its terms and writes them straight to the
        /// invoice row. Example: terms (assessable 100, discount 10, tax 18) and (50, 0, 9) give
        /// AssessableAmount 140, TaxAmount 27 and additionaldiscountvalue 10.
        /// </summary>
        public async Task<ActionResponse<Galmelio.Transact.Invoices.Infos.Invoice>> RefreshInvoiceTotalsAsync(ActionRequest request, long InvoiceId)
        {

            var srequest = SelectRequest.FromRequest(request);
            var invoiceterms = await GetInvoiceTermsByInvoiceAsync(srequest, InvoiceId);


            decimal assessAmt = 0;
            decimal taxAmt = 0;
            decimal addlDiscount = 0;

            foreach (var invoiceterm in invoiceterms.Result)
            {
                // The assessable amount is summed net of each term's additional discount, while
                // the discount total is kept separately.
                assessAmt += invoiceterm.TermAssessableAmount - invoiceterm.AddlDiscountValue;
                taxAmt += invoiceterm.TaxAmount;
                addlDiscount += invoiceterm.AddlDiscountValue;
            }
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("TaxAmount", taxAmt);
            dict.Add("AssessableAmount", assessAmt);
            // Only the discount total is rounded here, away from zero by RoundHelper; the tax and
            // assessable totals are written as summed.
            dict.Add("additionaldiscountvalue", RoundHelper.AwayFromZero(srequest, addlDiscount));
            // The update targets the invoice row by id without loading an entity, so only these
            // three columns change.
            var p = new Unibase.Data.Sql.Update("GalmelioTransact_Invoices").Values(dict).Where(Exp.Eq("Invoiceid", InvoiceId));

            var res = await _repository.ExecuteAsync(request, p);

            // Runs after the header write, so the tax classifications for this invoice are
            // refreshed once its new totals are stored.
            await RefreshTaxClassificationsByInvoiceIdAsync(request, InvoiceId);


            return ActionResponse<Galmelio.Transact.Invoices.Infos.Invoice>.CreateSuccessResponse("Success", null);
        }

        /// <summary>
        /// Copies the invoice's Totalamount into its journal allocation rows, choosing the side by
        /// invoice type. Types 1, 4 and 6 write the Debit column, and types 2, 3 and 7 write
        /// Credit. Types 6 and 7 target allocations of alloc type 3, and all others target alloc
        /// type 1. Example: type 7 sets Credit on alloc type 3 rows; type 2 sets Credit on alloc
        /// type 1 rows.
        /// </summary>
        public async Task<ActionResponse<Galmelio.Transact.Invoices.Infos.Invoice>> RefreshJournalAllocAsync(SelectRequest srequest, long invoiceId,int invoiceTypeId)
        {
            try
            {
                var request = ActionRequest.FromRequest(srequest);
                string updatevalue = "";
                int alloctypeid = 1;
                if (invoiceTypeId == 1 || invoiceTypeId == 4 || invoiceTypeId==6)
                    updatevalue = "Debit";
                else if (invoiceTypeId == 2 || invoiceTypeId == 3 || invoiceTypeId == 7)
                    updatevalue = "Credit";
                if (invoiceTypeId == 7 || invoiceTypeId == 6)
                {
                    alloctypeid = 3;
                }
                var sql = "";
                // The journal shares its id with the invoice, since invoiceid is joined to
                // journalid. The subquery picks each allocation of that journal with the chosen
                // alloc type and invoice type, and the outer update writes the total back by
                // journal id and allocation id. The column name can only be one of the two fixed
                // words chosen above.
                sql = "update galmeliotransact_journalallocs set " + updatevalue + "=a.totalamount from (select Totalamount, invoiceid, journalallocid from galmeliotransact_invoices i inner join galmeliotransact_journals j on i.invoiceid = j.journalid inner join galmeliotransact_journalallocs ja on j.journalid = ja.journalid" +
                    " where ja.alloctypeid = "+ alloctypeid + " and invoicetypeid = "+ invoiceTypeId + "" +
                    " and invoiceid="+ invoiceId + ")a where galmeliotransact_journalallocs.journalid = a.invoiceid and galmeliotransact_journalallocs.journalallocid = a.journalallocid and galmeliotransact_journalallocs.journalid="+ invoiceId + "";

              
                var connection = GetConnectionAsync(request);

                // The statement runs as plain text with no parameters through _dbContext rather
                // than _repository.
                await _dbContext.ExecuteAsync(connection, sql, Unibase.Data.Enums.InstructionType.Text, null);
            }
            catch(Exception ex)
            {
                throw ex;
            }
            return ActionResponse<Galmelio.Transact.Invoices.Infos.Invoice>.CreateSuccessResponse("Success", null);
        }


        /// <summary>
        /// Returns all terms of one invoice; RefreshInvoiceTotalsAsync sums these to rebuild the
        /// header totals.
        /// </summary>
        public async Task<SelectResponse<List<Galmelio.Transact.Invoices.Infos.InvoiceTerm>>> GetInvoiceTermsByInvoiceAsync(SelectRequest request, long invId)
        {
            
            var exp = request.Filter();
            exp &= Exp.Eq(Galmelio.Transact.Invoices.Infos.InvoiceTerm.Property.InvoiceId.ToString(), invId);

            request.Filter(exp);
            var termList = await GetListAsync<Galmelio.Transact.Invoices.Infos.InvoiceTerm>(request);
            return termList;
        }




        /// <summary>
        /// Sets the sales person on an invoice. A zero invoice id, or an invoice that cannot be
        /// loaded, returns a success-type response reading "Invoice not valid". A zero sales person
        /// id returns error "1".
        /// </summary>
        [ActionMethod(ApiName = "UpdateInvoiceSalesPerson", AppName = "transact", Description = "UpdateInvoiceSalesPerson",
            UniqueName = "galmelio_transact_invoices_slesperson_update", MethodName = "updateinvoicesalesperson",
            ModuleName = "invoices", PackageName = "galmelio", ParamName1 = "invoiceid", ParamName2= "salespersonid")]
       
           
        public async Task<ActionResponse<Galmelio.Transact.Invoices.Infos.Invoice>> UpdateInvoiceSalesPersonAsync(ActionRequest request, long invoiceid, long salespersonid)
        {
            if(invoiceid == 0)
            {
                return ActionResponse<Galmelio.Transact.Invoices.Infos.Invoice>.CreateSuccessResponse($"Invoice not valid ", null);
            }

            if (salespersonid == 0)
                return ActionResponse<Galmelio.Transact.Invoices.Infos.Invoice>.CreateErrorResponse("1", $"Sales Person mandatory ");

            var sRequest = SelectRequest.FromRequest(request);
            var info = await GetInvoiceAsync(sRequest, invoiceid);
            if(info.Result==null)
            {
                return ActionResponse<Galmelio.Transact.Invoices.Infos.Invoice>.CreateSuccessResponse($"Invoice not valid ", null);
            }

            info.Result.SalesPersonId = salespersonid;
            info.Result.InvoiceModeId = 1;

            var req = info.Result.ToRequest(info);

            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("salespersonid", salespersonid);
            dict.Add("lastupdateddate", DateTime.UtcNow);

            // Only salespersonid and lastupdateddate change in the row, with the date taken in
            // UTC.
            var update = new Unibase.Data.Sql.Update("GalmelioTransact_Invoices").Values(dict).Where(Exp.Eq("Invoiceid", invoiceid));
            var res = await _repository.ExecuteAsync(request, update);
            // Any status other than EXECUTED returns an error reading "Not Updated"; an EXECUTED
            // status falls through to "Updated Successfully".
            if(res.Status != ResponseStatus.EXECUTED)
            {
                return ActionResponse<Galmelio.Transact.Invoices.Infos.Invoice>.CreateErrorResponse("1", $"Sales Person Not Updated ");
            }

            return ActionResponse<Galmelio.Transact.Invoices.Infos.Invoice>.CreateSuccessResponse($"Sales Person Updated Successfully", null);
        }



        /// <summary>
        /// Autocomplete of dc lines still to be invoiced when no order is involved. The term
        /// applies unless it is empty or the literal "undefined", and it must equal the SKU or the
        /// item name exactly. Each option shows "SKU - ItemName" and carries "DcItemId:ItemId", for
        /// example "12:40"; no match gives an empty list.
        /// </summary>
        [SelectMethod(ApiName = "AutoDcItemforInvoice", AppName = "transact", Description = "AutoDcItemforInvoice",
        UniqueName = "galmelio_transact_invoices_autodcitemforinvoicewithoutorder", MethodName = "autodcitemforinvoicewithoutorder",
        ModuleName = "invoices", PackageName = "galmelio", ParamName1 = "dcid", ParamName2 = "itemids", ParamName3 = "term", ParamName4 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> AutoPendingDcItemsForInvoiceWithOutOrderAsync(SelectRequest srequest, long dcid, string itemids, string term, string authtoken)
        {
            
            var filter = srequest.Filter();
            if (!string.IsNullOrEmpty(term) && term != "undefined")
                filter &= Exp.Or(Exp.Eq(DcItem.Property.SKU.ToString(), term),
                       Exp.Eq(DcItem.Property.ItemName.ToString(), term));

            // The term filter is stored back on srequest. GetNonInvoicedDcItemswithoutorderAsync
            // then uses it as the base of its item query and passes it to the dc lookups.
            srequest.Filter(filter);
            var dcItems = await GetNonInvoicedDcItemswithoutorderAsync(srequest, dcid, itemids);

            List<Option> options = new List<Option>();
            if (dcItems.Result.Count() > 0)

                options = dcItems.Result.Select(obj => new Option(obj.ItemName, obj.Sku + " - " + obj.ItemName, obj.DcItemId.ToString() + ":" + obj.ItemId.ToString())).ToList();

            SelectResponse<List<Option>> res = new SelectResponse<List<Option>>();
            res.Result = options;

            return res;



        }


        /// <summary>
        /// Merges the dc's lines that still have quantity left to invoice with the catalogue items
        /// of InventoryTypeId 2.
        /// </summary>
        public async Task<SelectResponse<List<DcItem>>> GetNonInvoicedDcItemswithoutorderAsync(SelectRequest srequest,  long DcId, string ItemIds)
        {
            var itmManager = DependencyConfig.Resolve<IItemManager>();
            var dcManager = DependencyConfig.Resolve<IDcManager>();
            var dcinfo = await dcManager.GetDcAsync(srequest, DcId);
            List<int> li = new List<int>();
            li.Add(2);

            var exp = srequest.Filter();
            // Items are limited to inventory type 2 and, when the dc is found, to the dc's LobId.
            exp &= Exp.In(Item.Property.InventoryTypeId.ToString(), li);
            if (dcinfo.Result != null)
                exp &= Exp.Eq(Item.Property.LobId.ToString(), dcinfo.Result.LobId);
            // The item query uses a fresh request that carries only the caller's Identity and this
            // filter.
            var request = new SelectRequest()
            {
                Identity = srequest.Identity
            };
            request.Filter(exp);
            var serviceitems = await itmManager.GetItemsAsync(request);


            var itemList = await dcManager.GetDcItemsbydcIdAsync(srequest, DcId);
            // ItemIds is a comma-separated list of item ids to leave out. Empty entries are
            // dropped, so "5,,9" excludes items 5 and 9.
            var arrayitems = ItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
            List<DcItem> DcItemList = new List<DcItem>();
            // Exclusion applies when one or more ids are given; with no ids every dc item stays
            // in the list.
            if (arrayitems.Count() > 0)
            {
                DcItemList = itemList.Result.Where(x =>! arrayitems.Contains(x.ItemId.ToString())).ToList();
            }
            else
            {
                DcItemList = itemList.Result;
            }
            List<DcItem> noninvoicedList = new List<DcItem>();
            if(dcinfo.Result!=null)
            {
                // Dc type 2 counts outgoing quantity and any other type counts incoming quantity;
                // a line stays while that quantity exceeds InvoicedQty. Example: Out_Quantity 10
                // with InvoicedQty 4 keeps the line on a type 2 dc. If the dc is not found, no dc
                // lines are kept at all.
                if(dcinfo.Result.DcTypeId==2)
                    noninvoicedList = DcItemList.Where(x => x.Out_Quantity  > x.InvoicedQty).ToList();
                else
                    noninvoicedList = DcItemList.Where(x => x.In_Quantity  > x.InvoicedQty).ToList();
            }
            // The type 2 items are appended after the dc lines and are not checked against
            // ItemIds. Their DcItemId is left unset, and their pack size and count pass through
            // Convert.ToInt32 before the decimal cast.
            if (serviceitems.Result.Count > 0)
            {
                foreach (var item in serviceitems.Result)
                {
                    noninvoicedList.Add(new DcItem { ItemId = item.ItemId , ItemName = item.ItemName, PackSize = (decimal)Convert.ToInt32(item.PackSize),  
                                                PackCount = (decimal)Convert.ToInt32(item.PackCount), LobId = item.LobId, Sku = item.SKU, TariffNo = item.TariffNo });
                }
            }

            SelectResponse<List<DcItem>> hxh = new SelectResponse<List<DcItem>>();
            hxh.Result = noninvoicedList;
            return hxh;
        }




        /// <summary>
        /// Autocomplete of order lines still to be invoiced, delegating the selection to
        /// IOrderManager.GetNonInvoicedOrderItemsAsync. Unlike the dc version, the term is matched
        /// with Like on the SKU or item name, and option values join OrderItemId and ItemId. An
        /// empty result yields one "No item found" option with value "0".
        /// </summary>
        [SelectMethod(ApiName = "AutoOrderItemforInvoice", AppName = "transact", Description = "AutoDcItemforInvoice",
        UniqueName = "galmelio_transact_invoices_autopendingorderitemforinvoice", MethodName = "autopendingorderitemforinvoice",
        ModuleName = "invoices", PackageName = "galmelio", ParamName1 = "orderid", ParamName2 = "itemids", ParamName3 = "term", ParamName4 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> AutoPendingOrderItemsForInvoiceAsync(SelectRequest srequest, long orderid, string itemids, string term, string authtoken)
        {
            var filter = srequest.Filter();
            if (!string.IsNullOrEmpty(term) && term != "undefined")
                filter &= Exp.Or(Exp.Like(OrderItem.Property.SKU.ToString(), term), Exp.Like(OrderItem.Property.ItemName.ToString(), term));
            srequest.Filter(filter);
            var manager = DependencyConfig.Resolve<IOrderManager>();
            var entities = await manager.GetNonInvoicedOrderItemsAsync(srequest, orderid, itemids);
            List<Option> options = new List<Option>();
            if (entities.Result.Count() > 0)

                 options = entities.Result.Select(obj => new Option( obj.ItemName, obj.SKU +" - "+ obj.ItemName, obj.OrderItemId.ToString() + ":" + obj.ItemId.ToString())).ToList();
            else
            {
                options.Add(new Option("No item found", "", "0"));
            }
            SelectResponse<List<Option>> res = new SelectResponse<List<Option>>();
            res.Result = options;

            return res;



        }
    }
}
