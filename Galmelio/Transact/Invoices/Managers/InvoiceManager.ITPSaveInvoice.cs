/*
 * Builds one invoice record for an external integration from a stored invoice and its items. It
 * sends the record through the integrator under the code itp_saveinvoice and returns that
 * response. The header is read first, then may be patched with segment names from a tag query and
 * with the tenant's DIN. The item list is then loaded and filtered by two SKUs. Each item of
 * inventory type 1 becomes up to two output lines, one for whole packs and one for leftover
 * pieces, each with its own discount share and tax. The result is wrapped in a one-element list,
 * round-tripped through JSON into an ExpandoObject and passed to the integrator as the payload.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Dynamic;
using System.Threading.Tasks;

using Unibase.Dependency;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Helpers;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Infos;
using Unibase.Platform.Integrations.Requests;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Taxes.Managers;
using Galmelio.Transact.Taxes.Infos;




namespace Galmelio.Transact.Invoices.Managers
{
    internal partial class InvoiceManager : BaseManager, IInvoiceManager
    {
        /// <summary>
        /// Returns an error with code 417 when the invoice cannot be loaded. When loading its items
        /// fails, it returns that failure's code and message. Otherwise it returns the integrator's
        /// response. request supplies the transaction and identity for every lookup and is also
        /// passed on to the integrator.
        /// </summary>
        public async Task<ActionResponse> ITP_SaveInvoice(ActionRequest request, long InvoiceId)
        {
            // This one select request, built from the caller's transaction and identity, is reused
            // by every read below, including the segment query and the tax lookups.
            var sRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            var invoiceresult = await GetInvoiceAsync(sRequest, InvoiceId);
            if (invoiceresult.Result == null)
                return ActionResponse.CreateErrorResponse("417", "Invoice Not fouund");

            var tenantmanager = DependencyConfig.Resolve<ITenancyManager>();
            var taxmanager = DependencyConfig.Resolve<ITaxManager>();


            var invoiceinfo = invoiceresult.Result;
            // Outer wrapper that gets serialized; it carries the invoice list in data and the
            // invoice number beside it.
            var Invoicepayload = new InvoiceData();

            var Invoiceobj = new ITP_Invoice();
            // These fixed values are sent as they stand; distributorCode and PONumber are
            // overwritten further down when the tenant is found.
            Invoiceobj.source = "India DMS";
            Invoiceobj.distributorName = invoiceinfo.TenantName;
            Invoiceobj.distributorCode = "DMS001";
            Invoiceobj.endCustCode = invoiceinfo.Organizationglobalcin;
            Invoiceobj.endCustBillToCode = "0";
            Invoiceobj.endCustBillToName = invoiceinfo.OrganizationName;
            Invoiceobj.endCustBillToAddress = invoiceinfo.BillTo_AddressLine1 ;
            Invoiceobj.endCustBillToCity = invoiceinfo.BillTo_CityName;
            Invoiceobj.endCustBillToPostalCode = invoiceinfo.BillToZipCode;
            Invoiceobj.endCustBillToState = invoiceinfo.BillTo_StateName;
            Invoiceobj.endCustBillToCountryCode = "IN";
            Invoiceobj.endCustPaymentTerms = invoiceinfo.PaymentTermName;
            Invoiceobj.distSalesOrganisation = "";
            Invoiceobj.endCustSegmentation = "";
            Invoiceobj.endCustSegmentation3 = "";
            Invoiceobj.endCustSegmentation4 = "";
            Invoiceobj.endCustSegmentation5 = "";
            // The invoice's VersionGuid, not its InvoiceNo, is sent as the invoice number;
            // InvoiceNo goes out as distRelatedInvoiceNumber below.
            Invoiceobj.invoiceNum = invoiceinfo.VersionGuid;
            // In this custom format T and Z are literal characters, so the stored clock time is
            // written unchanged with a Z appended.
            Invoiceobj.invoiceDate = invoiceinfo.InvoiceDate.ToString("yyyy-MM-ddTHH:mm:ssZ");
            Invoiceobj.invoiceType = "ORIGINAL_INVOICE";
            Invoiceobj.invoiceDocCurrencyCode = "INR";
            Invoiceobj.invoiceLocalCurrencyCode = "INR";
            Invoiceobj.totalInvoiceTaxesAmount = 0;
            Invoiceobj.totalInvoiceOtherAmount = 0;
            Invoiceobj.totalInvoiceDiscountAmount = 0;
            // Adds the pre-tax and after-tax discounts, subtracts redemption points and rounds
            // half away from zero to two places; for example 50 + 10 - 5 gives 55.00. The
            // redemption points are reported on their own as the other amount two lines down.
            Invoiceobj.totalInvoiceDiscountLocalAmount = RoundHelper.AwayFromZero(invoiceinfo.DiscountAmount + invoiceinfo.AfterTaxDiscount - invoiceinfo.RedemptionPoints,2);
            Invoiceobj.totalInvoiceTaxesLocalAmount = RoundHelper.AwayFromZero(invoiceinfo.TaxAmount,2);
            Invoiceobj.totalInvoiceOtherLocalAmount = RoundHelper.AwayFromZero(invoiceinfo.RedemptionPoints,2);
            Invoiceobj.totalInvoiceAmount = 0;
            // Only the local-currency totals carry values; the document-currency totals above are
            // sent as zero.
            Invoiceobj.totalInvoiceLocalAmount = RoundHelper.AwayFromZero(invoiceinfo.TotalAmount,2);
            // LastUpdatedDate is nullable, so the modified date is null when it has no value.
            Invoiceobj.lastInvoiceModifiedDate = invoiceinfo.LastUpdatedDate?.ToString("yyyy-MM-ddTHH:mm:ssZ");
            Invoiceobj.paymentDueDate = invoiceinfo.DueDate.ToString("yyyy-MM-ddTHH:mm:ssZ");
            Invoiceobj.distExchangeRate = 0;
            Invoiceobj.distRelatedInvoiceNumber = invoiceinfo.InvoiceNo;
            Invoiceobj.distInvoiceType = "Sales";
            Invoiceobj.distInvoiceTypeDescription = "";
            Invoiceobj.PONumber = invoiceinfo.OrderNo;
            Invoiceobj.PODate = invoiceinfo.OrderDate.ToString("yyyy-MM-ddTHH:mm:ssZ");
            Invoiceobj.RedemptionPercentage = invoiceinfo.RedemptionPercentage;
            Invoiceobj.endCustSegmentation1 = invoiceinfo.Segment;
            Invoiceobj.endCustSegmentation2 = invoiceinfo.SubSegment;
            // When either segment id is zero, the names copied just above are replaced from a tag
            // lookup keyed by the organization; if the query returns no rows they stay as copied.
            if (invoiceinfo.SegmentId == 0 || invoiceinfo.SubSegmentId == 0)
            {                
                // Walks from a tag on the organization to its parent tag, keeping only tags under
                // a root named segment in the given category and group. It returns the parent's
                // name as segment and the tag's own name as subsegment. The organization id is
                // joined into the text, so the parameter list below is empty.
                string sql = @"select ptg.tagname as segment,tg.tagname as subsegment from unibasecmn_tagitems ti " +
" inner join unibasecmn_tags tg on ti.tagid=tg.tagid " +
"inner join unibasecmn_tags ptg on tg.parentid=ptg.tagid " +
"inner join unibasecmn_tags grp on ptg.parentid=grp.tagid " +
"inner join unibasecmn_tags prtg on tg.parentrootid=prtg.tagid " +
"inner join unibasecmn_tagcategories tc on tg.tagcategoryid=tc.tagcategoryid " +
" inner join  unibasecmn_taggroups tgr on tgr.taggroupid=tg.taggroupid " +
" where lower(prtg.tagname)='segment' and tc.uniquekey ='Galmelio_Platform_Crm_Crm_TagCategory_Organizations'" +
"  and lower(tgr.groupname) = 'mobil' and" +
" ti.refid=" + invoiceinfo.OrganizationId.ToString();

                List<Parameter> parameters = new List<Parameter>();
                var segment = await base.GetDataTableAsync(sRequest, sql, parameters);
                if (segment != null && segment.Rows.Count > 0)
                {
                    // Only the first row is used when the organization has several matching tags.
                    Invoiceobj.endCustSegmentation1 = segment.Rows[0]["segment"].ToString();
                    Invoiceobj.endCustSegmentation2 = segment.Rows[0]["subsegment"].ToString();

                }

            }

            // When the tenant is found, its DIN replaces the fixed distributor code and prefixes
            // the order number; for example DIN D12 and order SO5 give D12-SO5. Otherwise the
            // fixed code and the plain order number remain.
            var tenant = await tenantmanager.GetTenantAsync(sRequest, invoiceinfo.TenantId);
            if (tenant.Result != null)
            {
                Invoiceobj.distributorCode = tenant.Result.DIN;
                Invoiceobj.PONumber = tenant.Result.DIN + "-" + invoiceinfo.OrderNo;
            }
            var invoiceitemslist = await GetInvoiceItemsAsync(sRequest, invoiceinfo.InvoiceId);

           
            // A failed item load ends the call with the item response's code and message, before
            // any line is built.
            if(invoiceitemslist.Status == ResponseStatus.Failure)
            {
                return ActionResponse.CreateErrorResponse(invoiceitemslist.Code, invoiceitemslist.Message.ToString());
            }

            var itemmanagr = DependencyConfig.Resolve<IItemManager>();
            // Items whose id matches the SKU ITPLoyaltyPoints, or ITP_Item below, are removed from
            // the list, so they never produce output lines; a SKU that is not found leaves the
            // list unchanged.
            var iteminfo  =await itemmanagr.GetItemBySKUAsync(sRequest, "ITPLoyaltyPoints");
            if (iteminfo.Result != null)
            {
                var re = invoiceitemslist.Result.Where(x => x.ItemId != iteminfo.Result.ItemId).ToList();
                invoiceitemslist.Result = re;
            }
            var iteminfobysku = await itemmanagr.GetItemBySKUAsync(sRequest, "ITP_Item");
            if (iteminfobysku.Result != null)
            {
                var re = invoiceitemslist.Result.Where(x => x.ItemId != iteminfobysku.Result.ItemId).ToList();
                invoiceitemslist.Result = re;
            }

            List<InvoiceLineItem> invoiceitemsobj = new List<InvoiceLineItem>();
            // Running line number shared by all items and by both pack and piece lines. Numbers
            // therefore run 1, 2, 3 across the whole invoice and double as the delivery and order
            // item numbers.
            int index = 0;
            foreach (var item in invoiceitemslist.Result)
            {
                // Only items with InventoryTypeId 1 become lines; every other item is left out of
                // the payload.
                if (item.InventoryTypeId == 1)
                {
                    // Packs are truncated to a whole number, and only the remainder
                    // becomes loose pieces. For example, Quantity 25 with PackCount 4 and PackSize
                    // 1 gives 25 / 4 = 6.25, which truncates to 6 packs, leaving (25 - 24) / 1 = 1
                    // piece.
                    int packs = (int)(item.Quantity / (item.PackCount * item.PackSize));
                    // The remainder is rounded to two places and then truncated by the cast, so a
                    // fractional remainder such as 1.5 becomes 1 piece.
                    int Pieces = (int)RoundHelper.AwayFromZero((item.Quantity - packs * item.PackCount * item.PackSize) / item.PackSize,2);
                    //if pack is 0 then skip pack
                    if(packs > 0)
                    {
                        index++;
                        var invoiceitem = new InvoiceLineItem();
                        // Qty is the quantity the whole packs cover, in the same unit as
                        // item.Quantity; in the example above 4 * 1 * 6 gives 24.
                        decimal Qty = Convert.ToDecimal(item.PackCount) * Convert.ToDecimal(item.PackSize) * Convert.ToInt32(packs);
                        var rowtotal = RoundHelper.AwayFromZero(Qty * item.UnitPrice);
                        // Discount is the percentage of the row total plus a per-unit amount times
                        // Qty; for example Qty 24, price 10, 5 percent and 0.5 per unit give 12 +
                        // 12 = 24.
                        var rowdiscount = RoundHelper.AwayFromZero(Convert.ToDecimal(Qty * item.UnitPrice * item.DiscountPercent / 100 + item.DiscountAmount * Qty));
                        var assblamt = rowtotal - rowdiscount;
                        // Spreads the invoice-level additional discount over lines in proportion
                        // to each line's net value, using AssessableAmount plus AddlDiscountValue
                        // as the base. For example, a net of 900 with AssessableAmount 1800 and
                        // AddlDiscountValue 200 gets 900 / 2000 * 200 = 90, leaving an assessable
                        // amount of 810.
                        decimal itemAddlDiscountAmount = RoundHelper.AwayFromZero(sRequest, ((rowtotal - rowdiscount) / (invoiceinfo.AssessableAmount + invoiceinfo.AddlDiscountValue) * invoiceinfo.AddlDiscountValue));
                        assblamt = RoundHelper.AwayFromZero(sRequest, rowtotal - rowdiscount - itemAddlDiscountAmount);
                        // Tax is requested only for a positive assessable amount; otherwise the
                        // line's tax is set to zero.
                        if (assblamt > 0)
                        {
                            // Passes the line's tax group, assessable amount and quantity, plus
                            // the invoice's tax-inclusive flag, date and branch; the returned list
                            // holds one entry per tax component.
                            var amountTaxList = await taxmanager.GetTaxAmountAsync(sRequest, item.TaxGroupId, assblamt, Qty, invoiceinfo.IsTaxInclusive, false, invoiceinfo.InvoiceDate, invoiceinfo.BranchId);

                            if (amountTaxList.Result != null && amountTaxList.Result.Count > 0)
                            {
                                // All components are summed into one tax figure for the line; if
                                // the list is empty or missing, the tax keeps the line object's
                                // default.
                                var tamt = amountTaxList.Result.Select(x => x.TaxAmount).Sum();
                                invoiceitem.taxLocalAmount = RoundHelper.AwayFromZero(tamt, 2);
                            }
                        }
                        else {
                            invoiceitem.taxLocalAmount = 0;
                        }
                        
                        invoiceitem.invoiceLineItemNum = index.ToString();
                        invoiceitem.custProdCode = item.SKU;
                        // Both product codes carry the plain SKU on pack lines, while piece lines
                        // add a suffix.
                        invoiceitem.EMProductNumber = item.SKU;
                        invoiceitem.custProdDesc = item.ItemName;
                        invoiceitem.unitPrice = 0;
                        invoiceitem.unitLocalPrice = RoundHelper.AwayFromZero(item.UnitPrice,2);
                        invoiceitem.amount = 0;
                        invoiceitem.taxAmount = 0;
                        invoiceitem.discountAmount = 0;
                        invoiceitem.otherAmount = 0;
                        // localAmount is the assessable amount after both discounts, not the gross
                        // row total.
                        invoiceitem.localAmount = RoundHelper.AwayFromZero(assblamt, 2);
                        invoiceitem.discountLocalAmount = RoundHelper.AwayFromZero(rowdiscount, 2);
                        invoiceitem.otherLocalAmount = 0;
                        invoiceitem.rejectReason = "";
                        invoiceitem.internalCost = 0;
                        invoiceitem.internalLocalCost = 0;
                        invoiceitem.lastModifiedDate = invoiceinfo.LastUpdatedDate?.ToString("yyyy-MM-ddTHH:mm:ssZ");

                        // Each line gets one delivery entry that points at the invoice's delivery
                        // challan and order, keyed by the same running line number.
                        var deliveriesAndOrders = new List<Delivery>();
                        var deliveriesAndOrder = new Delivery();
                        deliveriesAndOrder.deliveryNum = invoiceinfo.DcNo;
                        deliveriesAndOrder.deliveryDate = invoiceinfo.DeliveryChallanDate.ToString("yyyy-MM-ddTHH:mm:ssZ");
                        deliveriesAndOrder.deliveryLineItemNum = index.ToString();
                        deliveriesAndOrder.orderNum = invoiceinfo.OrderNo;
                        deliveriesAndOrder.orderDate = invoiceinfo.OrderDate.ToString("yyyy-MM-ddTHH:mm:ssZ");
                        deliveriesAndOrder.orderItemNum = index.ToString();
                        deliveriesAndOrders.Add(deliveriesAndOrder);
                        invoiceitem.deliveriesAndOrders = deliveriesAndOrders;

                        var invoicedProduct = new InvoicedProduct();
                        // The product quantity counts packs, while the volume below carries Qty
                        // labelled in litres.
                        invoicedProduct.quantity = RoundHelper.AwayFromZero(packs, 2);
                        invoicedProduct.uom = "Pack";
                        invoiceitem.invoicedProduct = invoicedProduct;

                        var invoicedVolume = new InvoicedVolume();
                        invoicedVolume.quantity = RoundHelper.AwayFromZero(Qty, 2);
                        invoicedVolume.uom = "L";
                        invoiceitem.invoicedVolume = invoicedVolume;

                        // Net and gross weights reuse the volume type and are sent with zero
                        // quantity and an empty unit.
                        var invoicedNetWeight = new InvoicedVolume();
                        invoicedNetWeight.quantity = 0;
                        invoicedNetWeight.uom = "";
                        invoiceitem.invoicedNetWeight = invoicedNetWeight;

                        var invoicedGrossWeight = new InvoicedVolume();
                        invoicedGrossWeight.quantity = 0;
                        invoicedGrossWeight.uom = "";
                        invoiceitem.invoicedGrossWeight = invoicedGrossWeight;

                        invoiceitemsobj.Add(invoiceitem);
                    }
                    // Repeats the pack line's steps for the remainder, with Qty taken as pieces
                    // times PackSize. Here the row total and discount are not rounded before the
                    // additional discount share is taken, and tax is requested whatever the
                    // assessable amount.
                    if (Pieces > 0)
                    {
                        index++;
                        var invoiceitem = new InvoiceLineItem();
                        // In the earlier example, 1 piece with PackSize 1 gives Qty 1.
                        decimal Qty = Convert.ToDecimal(Pieces * item.PackSize);
                        var rowtotal = Qty * item.UnitPrice;
                        var rowdiscount = Convert.ToDecimal(Qty * item.UnitPrice * item.DiscountPercent / 100 + item.DiscountAmount * Qty);
                        var assblamt = rowtotal - rowdiscount;
                        decimal itemAddlDiscountAmount = RoundHelper.AwayFromZero(sRequest, ((rowtotal - rowdiscount) / (invoiceinfo.AssessableAmount + invoiceinfo.AddlDiscountValue) * invoiceinfo.AddlDiscountValue));
                        assblamt = RoundHelper.AwayFromZero(sRequest, rowtotal - rowdiscount - itemAddlDiscountAmount);
                        var amountTaxList = await taxmanager.GetTaxAmountAsync(sRequest, item.TaxGroupId, assblamt, Qty, invoiceinfo.IsTaxInclusive, false, invoiceinfo.InvoiceDate, invoiceinfo.BranchId);
                        if (amountTaxList.Result != null && amountTaxList.Result.Count > 0)
                        {
                            var tamt = amountTaxList.Result.Select(x => x.TaxAmount).Sum();
                            invoiceitem.taxLocalAmount = RoundHelper.AwayFromZero(tamt, 2);
                        }
                        invoiceitem.invoiceLineItemNum = index.ToString();
                        // The .1 suffix gives the piece line a product code distinct from the pack
                        // line of the same item.
                        invoiceitem.custProdCode = item.SKU + ".1";
                        invoiceitem.EMProductNumber = item.SKU + ".1";
                        invoiceitem.custProdDesc = item.ItemName;
                        invoiceitem.unitPrice = 0;
                        invoiceitem.unitLocalPrice = RoundHelper.AwayFromZero(item.UnitPrice,2);
                        invoiceitem.amount = 0;
                        invoiceitem.taxAmount = 0;
                        invoiceitem.discountAmount = 0;
                        invoiceitem.otherAmount = 0;
                        invoiceitem.localAmount = RoundHelper.AwayFromZero(assblamt,2);
                        invoiceitem.discountLocalAmount = RoundHelper.AwayFromZero(rowdiscount, 2);
                        invoiceitem.otherLocalAmount = 0;
                        invoiceitem.rejectReason = "";
                        invoiceitem.rejectReason = "";
                        invoiceitem.internalCost = 0;
                        invoiceitem.internalLocalCost = 0;
                        invoiceitem.lastModifiedDate = invoiceinfo.LastUpdatedDate?.ToString("yyyy-MM-ddTHH:mm:ssZ");

                        var deliveriesAndOrders = new List<Delivery>();
                        var deliveriesAndOrder = new Delivery();
                        deliveriesAndOrder.deliveryNum = invoiceinfo.DcNo;
                        deliveriesAndOrder.deliveryDate = invoiceinfo.DeliveryChallanDate.ToString("yyyy-MM-ddTHH:mm:ssZ");
                        deliveriesAndOrder.deliveryLineItemNum = index.ToString();
                        deliveriesAndOrder.orderNum = invoiceinfo.OrderNo;
                        deliveriesAndOrder.orderDate = invoiceinfo.OrderDate.ToString("yyyy-MM-ddTHH:mm:ssZ");
                        deliveriesAndOrder.orderItemNum = index.ToString();
                        deliveriesAndOrders.Add(deliveriesAndOrder);
                        invoiceitem.deliveriesAndOrders = deliveriesAndOrders;

                        var invoicedProduct = new InvoicedProduct();
                        // The piece count is sent as a whole number labelled Piece.
                        invoicedProduct.quantity = Convert.ToDecimal(Pieces);
                        invoicedProduct.uom = "Piece";
                        invoiceitem.invoicedProduct = invoicedProduct;

                        var invoicedVolume = new InvoicedVolume();
                        invoicedVolume.quantity = RoundHelper.AwayFromZero(Qty, 2);
                        invoicedVolume.uom = "L";
                        invoiceitem.invoicedVolume = invoicedVolume;

                        var invoicedNetWeight = new InvoicedVolume();
                        invoicedNetWeight.quantity = 0;
                        invoicedNetWeight.uom = "";
                        invoiceitem.invoicedNetWeight = invoicedNetWeight;

                        var invoicedGrossWeight = new InvoicedVolume();
                        invoicedGrossWeight.quantity = 0;
                        invoicedGrossWeight.uom = "";
                        invoiceitem.invoicedGrossWeight = invoicedGrossWeight;
                        invoiceitemsobj.Add(invoiceitem);
                    }

                }
            }
            
            // Items that produced no lines make this list shorter than the item list, and it can
            // be empty.
            Invoiceobj.invoiceLineItems = invoiceitemsobj;

            var invoicelist = new List<ITP_Invoice>();
            invoicelist.Add(Invoiceobj);
            // The record is sent inside a one-element list, with the invoice number also set on
            // the wrapper.
            Invoicepayload.data = invoicelist;
            Invoicepayload.InvoiceNo = invoiceinfo.InvoiceNo;


        ExecuteService executeService = new ExecuteService();
        // Serializes with default options, so property names go out exactly as declared on the
        // payload types.
        var _serializedOrderObject = JsonSerializer.Serialize(Invoicepayload, (JsonSerializerOptions)null);
        // Deserializing the JSON back into an ExpandoObject turns the typed payload into a dynamic
        // object of the same shape for ExecuteService.PayLoad.
        var _expandedOrderObject = Unibase.Core.Helpers.JsonHelper.DeserializeJson(_serializedOrderObject, typeof(ExpandoObject), null) as ExpandoObject;
        executeService.PayLoad = _expandedOrderObject;

        var _integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();
        // The service code itp_saveinvoice selects what the integrator runs, and its response is
        // returned to the caller unchanged.
        var result = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request, "itp_saveinvoice", executeService);
        return result;
        
        }



    }
}
