/*
 * Splits each order line into a packs row and a loose-pieces row, and prices the split order. It
 * also renders a purchase indent as printable HTML. GetSplitOrderItemsByOrderIdAsync reads each
 * order item's delivered and invoiced quantities with two SQL queries and attaches them to the
 * split rows. GetSplitOrderByOrderIdAsync sends those rows through GetTotalsAsync and matches the
 * per-row totals back by SKU. GetPurchaseIndentHtmlAsync fills a stored template from the indent's
 * header row, repeats a marked item row for each item, and then repeats the whole page once per
 * copy item.
 */
using Galmelio.Paybacks.Managers;
using Galmelio.Transact.Inventory.Constants;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Orders.Infos;
using Microsoft.CSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Dynamic;
using System.Linq;
using System.Net.Http.Headers;
using System.Reflection.PortableExecutable;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Transactions;
using System.Web;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Constants;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Helpers;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Managers;

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : Unibase.Platform.Managers.BaseManager_Ext, IOrderManager
    {
        /// <summary>
        /// For every item returned by _GetAllOrderItemsAsync, this runs two queries, so an order
        /// with N items costs 2N database round trips. It emits a packs row when Packs &gt; 0 and a
        /// pieces row when Pieces &gt; 0, so an item with neither produces no rows at all.
        /// </summary>
        public async Task<List<Requests.OrderItem>> GetSplitOrderItemsByOrderIdAsync(SelectRequest srequest, long OrderId)
        {
            var _orderItemsInfo = await _GetAllOrderItemsAsync(srequest, OrderId);
            var orderItems = new List<Requests.OrderItem>();
            foreach (var orditem in _orderItemsInfo.Result)
            {
                var orderItem = new Requests.OrderItem();
                // These start at zero, so an item with no matching delivery or invoice rows
                // reports zero delivered and invoiced packs and pieces.
                decimal DcPacks = 0, DcPieces = 0, InvoicePacks = 0, InvoicePieces = 0, InvoiceQty = 0;
                #region DC TOTALQTY
                // Nets outbound minus inbound delivered quantity over this order's DCs for the one
                // order item. It skips rows whose refstatusid equals the Reject stage type and DC
                // items whose status is Closed. Grouping by orderitemid yields at most one row.
                var dcitems = new Select()
                    .From(new string[] { "galmeliotransact_dcs d" })
                    .InnerJoin("galmeliotransact_dcitems dci", Exp.EqColumns("d.dcid", "dci.dcid"))
                    .InnerJoin("unibase_stages s", Exp.EqColumns("d.stageid", "s.stageid"))
                    .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("s.stagestatusid", "ss.stagestatusid"))
                    .Where(Exp.Not(Exp.Eq("refstatusid", (int)Unibase.Platform.Constants.Stages.StageType.Reject)))
                    .Where(Exp.Not(Exp.Eq("dci.dcitemstatusid", (int)DcItemStatus.Closed)))
                    .Where("dci.orderitemid", orditem.OrderItemId)
                    .Where("d.orderid", OrderId)
                    .Columns("sum(out_deliveredqty - in_deliveredqty) as dc_qty", "dci.orderitemid")
                    .GroupBy("dci.orderitemid");
                var dc_result = await _dbContext.GetTableAsync(
                    GetConnectionAsync(srequest),
                    dcitems.ToString(),
                    InstructionType.Text,
                    dcitems.GetParameters(SqlDialect.Default()));

                // A null table, no rows or a net quantity of zero or less leaves DcPacks and
                // DcPieces at zero.
                if (dc_result is not null)
                {
                    if (dc_result.Rows.Count > 0)
                    {
                        decimal DcQty = System.Convert.ToDecimal(dc_result.Rows[0][0]);
                        if (DcQty > 0)
                        {
                            // Packs are the whole packs that fit in the quantity, and
                            // the loose pieces are whatever is left after those packs. For
                            // example, with PackCount 2, PackSize 5 and DcQty 23, one pack holds 2
                            // × 5 = 10, so Packs = 2, the leftover is 3 and the pieces are 3 / 5 =
                            // 0.6 before rounding. If PackCount or PackSize is zero, the decimal
                            // division throws DivideByZeroException.
                            var onlyPacks = (int)Math.Floor((DcQty / (orditem.PackCount * orditem.PackSize)));
                            // The packs are rounded down, so the leftover is never negative.
                            var remainingQty = DcQty - (onlyPacks * orditem.PackCount * orditem.PackSize);
                            // The leftover is expressed in PackSize units, so it can be fractional
                            // until the rounding below.
                            var onlyPieces = remainingQty / orditem.PackSize;
                            DcPacks = onlyPacks;
                            // Only the pieces are rounded, away from zero, by RoundHelper. The
                            // packs are already whole because of the floor.
                            DcPieces = RoundHelper.AwayFromZero(srequest, onlyPieces);
                        }
                    }
                }
                #endregion

                #region INVOICED TOTALQTY
                // Nets journal quantities for this order item on this order's invoices: the
                // invoicetypeid 1 sum minus the invoicetypeid 3 sum, which falls back to 0 when
                // there are none. Invoice items are joined to journal items by id equality, and
                // the stage joins only require that a stage record exists.
                var Items = new Select()
                    .From(new string[] { "galmeliotransact_invoiceitems ii" })
                    .InnerJoin("galmeliotransact_journalitems ji", Exp.EqColumns("ji.journalitemid", "ii.invoiceitemid"))
                    .InnerJoin("galmeliotransact_journalentries je", Exp.EqColumns("ji.journalentryid", "je.journalentryid"))
                    .InnerJoin("galmeliotransact_invoices i", Exp.EqColumns("i.invoiceid", "je.journalid"))
                    .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "i.stageid"))
                    .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
                    .Where("ji.orderitemid", orditem.OrderItemId)
                    .Where("i.orderid", OrderId)
                    .Columns("(sum(ji.quantity) FILTER (WHERE invoicetypeid = 1) - coalesce(sum(coalesce(ji.quantity, 0)) FILTER (WHERE invoicetypeid = 3), 0)) as invoice_qty", "ji.orderitemid")
                    .GroupBy("ji.orderitemid");

                var invoice_result = await _dbContext.GetTableAsync(
                    GetConnectionAsync(srequest),
                    Items.ToString(),
                    InstructionType.Text,
                    Items.GetParameters(SqlDialect.Default()));

                if (invoice_result is not null)
                {
                    if (invoice_result.Rows.Count > 0)
                    {
                        // InvoiceQty is kept even when it is not positive, and it is copied onto
                        // both split rows. Only the packs and pieces breakdown depends on it being
                        // greater than zero.
                        InvoiceQty = System.Convert.ToDecimal(invoice_result.Rows[0][0]);
                        if (InvoiceQty > 0)
                        {
                            // The packs and pieces split is the same as for delivered quantity.
                            // For example, InvoiceQty 12 with PackCount 2 and PackSize 5 gives 1
                            // pack, a leftover of 2, and 2 / 5 = 0.4 before rounding.
                            var onlyPacks = (int)Math.Floor((InvoiceQty / (orditem.PackCount * orditem.PackSize)));
                            var remainingQty = InvoiceQty - (onlyPacks * orditem.PackCount * orditem.PackSize);
                            var onlyPieces = remainingQty / orditem.PackSize;
                            InvoicePacks = onlyPacks;
                            InvoicePieces = RoundHelper.AwayFromZero(srequest, onlyPieces);
                        }
                    }
                }
                #endregion

                // The packs row carries the whole-pack quantity: PackCount 2, PackSize 5 and Packs
                // 3 give Quantity 30. Convert.ToInt32 rounds Packs to the nearest integer, with
                // ties to even, before multiplying.
                if (orditem.Packs > 0)
                {
                    decimal Qty = System.Convert.ToDecimal(orditem.PackCount) * System.Convert.ToDecimal(orditem.PackSize) * System.Convert.ToInt32(orditem.Packs);
                    Qty = RoundHelper.AwayFromZero(srequest, Qty);
                    // The pieces fields on this row are zero. DcQty comes from the stored order
                    // item, not from the DC query above.
                    orderItem = new()
                    {
                        OrderItemIndex = orditem.OrderItemIndex,
                        OrderItemStatusId = orditem.OrderItemStatusId,
                        OrderItemId = orditem.OrderItemId,
                        ItemId = orditem.ItemId,
                        SKU = orditem.SKU,
                        ItemName = orditem.ItemName,
                        LastUpdatedDate = orditem.LastUpdatedDate.GetValueOrDefault(),
                        Packs = orditem.Packs,
                        Pieces = 0,
                        Quantity = Qty,
                        UnitPrice = orditem.UnitPrice,
                        DiscountValue = orditem.DiscountValue,
                        DiscountPercent = orditem.DiscountPercent,
                        PackSize = orditem.PackSize,
                        PackCount = orditem.PackCount,
                        DcPacks = DcPacks,
                        DcPieces = 0,
                        DcQty = orditem.DcQty,
                        InvoicedPacks = InvoicePacks,
                        InvoicedPieces = 0,
                        InvoicedQty = InvoiceQty
                    };
                    orderItems.Add(orderItem);
                }
                // The pieces row has Quantity = Pieces × PackSize, so 4 pieces of PackSize 5 give
                // 20, and this value is not rounded. The ".1" SKU suffix keeps it distinct from
                // the packs row, which GetSplitOrderByOrderIdAsync relies on when it matches
                // totals by SKU.
                if (orditem.Pieces > 0)
                {
                    decimal Qty = orditem.Pieces * orditem.PackSize;
                    orderItem = new()
                    {
                        OrderItemIndex = orditem.OrderItemIndex,
                        OrderItemStatusId = orditem.OrderItemStatusId,
                        OrderItemId = orditem.OrderItemId,
                        ItemId = orditem.ItemId,
                        SKU = orditem.SKU + ".1",
                        ItemName = orditem.ItemName,
                        LastUpdatedDate = orditem.LastUpdatedDate.GetValueOrDefault(),
                        Packs = 0,
                        Pieces = orditem.Pieces,
                        Quantity = Qty,
                        UnitPrice = orditem.UnitPrice,
                        DiscountValue = orditem.DiscountValue,
                        DiscountPercent = orditem.DiscountPercent,
                        PackSize = orditem.PackSize,
                        PackCount = orditem.PackCount,
                        DcPacks = 0,
                        DcPieces = DcPieces,
                        DcQty = orditem.DcQty,
                        InvoicedPacks = 0,
                        InvoicedPieces = InvoicePieces,
                        InvoicedQty = InvoiceQty
                    };
                    orderItems.Add(orderItem);
                }
            }
            return orderItems;
        }

        /// <summary>
        /// The split items are queried before the order's existence is checked, so those queries
        /// run even when the call ends with the "Order not found" error response. Tax calculation
        /// defaults to true when the order has no settings record.
        /// </summary>
        public async Task<SelectResponse<Infos.Order>> GetSplitOrderByOrderIdAsync(SelectRequest srequest,long OrderId)
        {
            var arequest = ActionRequest.FromRequest(srequest);
            var orderItems = new List<Infos.OrderItem>();
            bool CalculateTax = true;
            var orderInfo = await GetOrderAsync(srequest, OrderId);
            var _splitorderItemsInfo = await GetSplitOrderItemsByOrderIdAsync(srequest, OrderId);
            var orderSettingInfo = await GetOrderSettingsAsync(srequest, OrderId);
            if (orderInfo.Result == null)
            {
                return SelectResponse<Infos.Order>.CreateErrorResponse("1", "Order not found");
            }
            if (orderSettingInfo.Result != null)
            {
                CalculateTax = orderSettingInfo.Result.CalculateTax;
            }
            // The order type is parsed from the numeric id's string form, and the inventory apply
            // type is resolved from the order's lob, type and branch.
            var InventoryApplyType = await GetInventoryApplyTypeAsync(srequest, orderInfo.Result.LobId, Enum.Parse<Orders.Enums.OrderType>(orderInfo.Result.OrderTypeId.ToString()), orderInfo.Result.BranchId);
            // Only split rows with OrderItemStatusId 1 are priced. Rows in any other status are
            // still returned below, but with zero totals.
            var OrderReq = new Requests.Order { IsCompositePrice = false, IsPiecePrice = false, IsTaxInclusive = orderInfo.Result.IsTaxInclusive, IsCalculateTax = CalculateTax, OrderTypeId = orderInfo.Result.OrderTypeId, BranchId = orderInfo.Result.BranchId, BillingAddressId = orderInfo.Result.BillingAddressId, InventoryApplyType = (int)InventoryApplyType.Result, OrderItems = _splitorderItemsInfo.FindAll(x => x.OrderItemStatusId == 1) };
            var Totals = await GetTotalsAsync(arequest, OrderReq);
            // The total is the gross amount minus the scrap discount, rounded away from zero. For
            // example, gross 1000 and scrap discount 50 give 950.
            var totalAmount = RoundHelper.AwayFromZero(srequest, Totals.Result.GrossAmount - Totals.Result.TotalScrapDiscountAmount);
            orderInfo.Result.TotalAmount = totalAmount;
            orderInfo.Result.TaxAmount = RoundHelper.AwayFromZero(srequest, Totals.Result.TotalTax);
            // DiscountAmount is the order's own stored value, rounded, and is not taken from the
            // computed totals.
            orderInfo.Result.DiscountAmount = RoundHelper.AwayFromZero(srequest, orderInfo.Result.DiscountAmount);
            orderInfo.Result.ScrapDiscountAmount = RoundHelper.AwayFromZero(srequest, Totals.Result.TotalScrapDiscountAmount);
            // Each split row is mapped to an Infos.OrderItem. InvoiceQty stays 0, so every
            // returned row has InvoicedQty 0, while the invoiced packs and pieces are copied from
            // the split row.
            foreach (var orditem in _splitorderItemsInfo)
            {
                #region INVOICED TOTALQTY
                decimal InvoiceQty = 0;
                #endregion TOTAL QTY
                #region TOTALCALC
                decimal RowTotal = 0;
                decimal RowDiscount = 0;
                decimal RowTax = 0;

                var mobilOrderItem = new Infos.OrderItem();
                // Find returns the first totals row with the same SKU. The ".1" suffix separates a
                // line's pieces row from its packs row, and a row with no match keeps zero totals.
                var totals = Totals.Result.OrderItems.Find(x => x.SKU == orditem.SKU);
                if (totals != null)
                {
                    RowTotal = totals.RowTotal;
                    RowDiscount = totals.RowDiscount;
                    RowTax = totals.TaxTotal;
                }
                mobilOrderItem = new Infos.OrderItem()
                {
                    OrderItemIndex = orditem.OrderItemIndex,
                    OrderItemStatusId = orditem.OrderItemStatusId,
                    OrderItemId = orditem.OrderItemId,
                    SKU = orditem.SKU,
                    ItemName = orditem.ItemName,
                    LastUpdatedDate = orditem.LastUpdatedDate,
                    RowTotal = RowTotal,
                    RowDiscount = RowDiscount,
                    TaxTotal = RowTax,
                    Packs = orditem.Packs,
                    Pieces = orditem.Pieces,
                    Quantity = orditem.Quantity,
                    DcPacks = orditem.DcPacks,
                    DcPieces = orditem.DcPieces,
                    DcQty = orditem.DcQty,
                    InvoicedPacks = orditem.InvoicedPacks,
                    InvoicedPieces = orditem.InvoicedPieces,
                    InvoicedQty = InvoiceQty
                };
                #endregion TOTALCALC

                orderItems.Add(mobilOrderItem);
            }

            // The loaded order object is returned with its amounts and item list replaced by the
            // split values.
            orderInfo.Result.OrderItems = orderItems;
            return SelectResponse<Infos.Order>.CreateSuccessResponse("success", orderInfo.Result, 0);
        }
        /// <summary>
        /// ANDs the id equality onto whatever filter the request already has. The combined filter
        /// is stored back on the request, so it stays on that request after this call.
        /// </summary>
        public async Task<SelectResponse<PurchaseIndent>> GetPurchaseIndentAsync(SelectRequest request, long purchaseIndentId)
        {
            var filterExpression = request.Filter();
            filterExpression &= Exp.Eq(PurchaseIndent.Property.PurchaseIndentId.ToString(), purchaseIndentId);
            request.Filter(filterExpression);
            return await this.GetSingleAsync<PurchaseIndent>(request);
        }

        /// <summary>
        /// Exposes the HTML render as the "getpurchaseindenthtml" select API, which takes
        /// purchaseindentid and templateid.
        /// </summary>
        [SelectMethod(ApiName = "getpurchaseindenthtml", ParamName1 = "purchaseindentid", ParamName2 = "templateid", AppName = "transact", Description = "getpurchaseindenthtml", UniqueName = "galmelio_transact_orders_getpurchaseindenthtml", MethodName = "getpurchaseindenthtml", ModuleName = "orders", PackageName = "galmelio")]
        public async Task<SelectResponse<PrintTemplate>> GetPurchaseIndentHtmlAsync(SelectRequest srequest, long PurchaseIndentId, long TemplateId)
        {
            var _templateManager = DependencyConfig.Resolve<ITemplateManager>();
            var Printobj = new PrintTemplate();
            var TemplateManager = DependencyConfig.Resolve<ITemplateManager>();
            var filter = Exp.Eq(nameof(PurchaseIndent.PurchaseIndentId), PurchaseIndentId);
            PurchaseIndent pInfoObj = new PurchaseIndent();
            // The header print query runs before the indent's existence check. Its first row
            // supplies the header tokens at the template fill below.
            var Select = pInfoObj.PrintQuery().Where(nameof(PurchaseIndent.PurchaseIndentId), PurchaseIndentId);
            System.Data.DataTable dt = await GetDataTableAsync(srequest, Select, Select.GetParameters(SqlDialect.Default()));

            #region UPDATETEMPLATEID
            var purchaseIndentInfo = await GetPurchaseIndentAsync(srequest, PurchaseIndentId);
            if (purchaseIndentInfo.Result == null)
            {
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Purchase Indent Not Found");
            }
            // A TemplateId of 0 falls back to the template stored on the indent.
            if (TemplateId == 0)
            {
                TemplateId = purchaseIndentInfo.Result.TemplateId;
            }
            // srequest still carries the purchase indent id filter added by GetPurchaseIndentAsync
            // when it is passed on here.
            var TemplateInfo = await TemplateManager.GetTemplateAsync(srequest, TemplateId);
            if (TemplateInfo.Result == null)
            {
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Template not Found");
            }
            #endregion

            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            var helper = new TemplateHelper(_dbContext);
            var DefaultTokens = new Dictionary<string, string>();

            // The stored template text is URL-decoded first, and the header tokens are then filled
            // from the first print row.
            string templateText = HttpUtility.UrlDecode(TemplateInfo.Result.TemplateText);
            string template = await helper.GetTemplatedTextAsync(srequest, templateText, DefaultTokens, dt.Rows[0]);

            #region ITEMS
            if (!System.String.IsNullOrEmpty(template))
            {
                // The item row is found by the literal `<tr id="item-row"` marker. Without it, the
                // items section is skipped and the {{totalitems...}} tokens are left in place.
                int trStartIndex = template.IndexOf("<tr id=\"item-row\"");
                if (trStartIndex != -1)
                {
                    string itemRowTemplateText = "";

                    if (template.IndexOf("<tr id=\"item-row\"") != -1)
                        itemRowTemplateText = template.Substring(template.IndexOf("<tr id=\"item-row\""));
                    // The row template runs from the marker through the first "</tr>" after it;
                    // the + 5 is the length of "</tr>".
                    itemRowTemplateText = itemRowTemplateText.Substring(0, itemRowTemplateText.IndexOf("</tr>") + 5);
                    var purchaseIndentItemsInfo = new Infos.Rfq();
                    // The Rfq query is wrapped as a subquery and filtered by the same
                    // PurchaseIndentId equality built at the start.
                    Select = new Unibase.Data.Sql.Select().FromQuery(purchaseIndentItemsInfo.GetQuery().ToString()).AllColumns().Where(filter);
                    System.Data.DataTable itemDt = await GetDataTableAsync(srequest, Select, Select.GetParameters(SqlDialect.Default()));
                    string itemsText = "";
                    if (itemDt.Rows.Count == 0)
                    {
                        // With no items, the "itemtableclass" text is replaced by "hide", and the
                        // unfilled row template stays in the output.
                        template = template.Replace("itemtableclass", "hide");
                    }
                    else
                    {
                        decimal totalItemsQty = 0;
                        decimal totalItemsPacks = 0;
                        decimal totalItemsPieces = 0;

                        int SNo = 0;
                        foreach (DataRow row in itemDt.Rows)
                        {
                            string HSNCode = row["hsncode"].ToString();
                            string ItemName = row["itemname"].ToString();

                            string SKU = row["sku"].ToString();
                            string UnitName = row["unitname"].ToString();

                            SNo += 1;
                            // The fixed placeholders are substituted first, and the template
                            // helper then fills the remaining tokens from the same data row.
                            string tempItemTemplateText = itemRowTemplateText.Replace("{{sno}}", SNo.ToString());
                            tempItemTemplateText = tempItemTemplateText.Replace("{{hsncode}}", HSNCode);
                            tempItemTemplateText = tempItemTemplateText.Replace("{{itemname}}", ItemName);
                            tempItemTemplateText = tempItemTemplateText.Replace("{{sku}}", SKU);
                            tempItemTemplateText = tempItemTemplateText.Replace("{{unitname}}", UnitName);

                            string message = await helper.GetTemplatedTextAsync(srequest, tempItemTemplateText, DefaultTokens, row);
                            itemsText += message;
                            #region ITEM QTY CALC
                            //Packs, Pieces, Qty Calculation
                            decimal PackSize = decimal.Parse(row["packsize"].ToString());
                            // These values are parsed from the row's string form. A PackCount or
                            // PackSize of zero makes the divisions below throw
                            // DivideByZeroException.
                            decimal PackCount = decimal.Parse(row["packcount"].ToString());
                            decimal ItemQty = decimal.Parse(row["quantity"].ToString());
                            totalItemsQty += ItemQty;
                            // Packs are the whole packs that fit in the quantity, while pieces are rounded to
                            // whole numbers. For example, quantity 23 with PackCount 2 and
                            // PackSize 5 gives 2 packs and 3 / 5 = 0.6, which rounds to 1 piece.
                            decimal Packs = Math.Floor(ItemQty / (PackCount * PackSize));
                            decimal Pieces = RoundHelper.AwayFromZero((ItemQty - (Packs * PackCount * PackSize)) / PackSize, 0);

                            // The string round-trip keeps the same value, so each total is a plain
                            // sum over the item rows.
                            totalItemsPacks += decimal.Parse(Packs.ToString());
                            totalItemsPieces += decimal.Parse(Pieces.ToString());

                            #endregion
                        }
                        // The single row template is replaced by all the filled rows joined
                        // together, in the order of the query result.
                        template = template.Replace(itemRowTemplateText, itemsText);

                        // The totals are written with two decimals, so a quantity of 30 appears as
                        // "30.00".
                        template = template.Replace("{{totalitemsquantity}}", totalItemsQty.ToString("0.00"));
                        template = template.Replace("{{totalitemspacks}}", totalItemsPacks.ToString("0.00"));
                        template = template.Replace("{{totalitemspieces}}", totalItemsPieces.ToString("0.00"));

                    }
                }
                #endregion

                #region COPIES
                // The filled page is repeated once per copy item, with {{copytitle}} set to that
                // copy's name. An appbreak paragraph goes between copies but not after the last,
                // so 3 copies give 3 pages and 2 breaks.
                var cpList = await TemplateManager.GetCopyItemsAsync(srequest, TemplateId);
                string multiTemplateText = "";
                string tempTemplateText = "";
                if (cpList.Result.Count > 0)
                {
                    int cpcount = cpList.Result.Count;
                    int curr_count = 0;

                    foreach (var cp in cpList.Result)
                    {
                        curr_count += 1;
                        tempTemplateText = template;
                        tempTemplateText = tempTemplateText.Replace("{{copytitle}}", cp.CopyItemName);
                        multiTemplateText += tempTemplateText;
                        if (curr_count != cpcount)
                            multiTemplateText += "<p class='appbreak'></p>";
                    }
                }
                else
                {
                    // Without copy items, the title token is blanked and the page is output once.
                    template = template.Replace("{{copytitle}}", "");
                    multiTemplateText = template;
                }
                #endregion

                var TemplateText = new SelectResponse<string> { Result = multiTemplateText };
                // The file name is the indent number with these characters removed and then all
                // spaces removed. For example, "IND/A 7#" becomes "INDA7".
                Regex reg = new Regex("[*'/\",_&#^@]");
                var FileName = reg.Replace(purchaseIndentInfo.Result.IndentNo, string.Empty).Replace(" ", "");
                Printobj.FileName = FileName;
                Printobj.PrintHTML = multiTemplateText;
                Printobj.PkId = PurchaseIndentId;
                // The success response carries the HTML, the file name and the indent id, with a
                // count of 1.
                return SelectResponse<PrintTemplate>.CreateSuccessResponse("", Printobj, 1);
            }
            // An empty filled template returns null rather than an error response.
            return null;
        }
    }
}
