/*
 * Builds the printable HTML for one order by filling a stored print template with the order's
 * header data, its line items, per-item discount breakdowns, a payment-term schedule and totals.
 * GetOrderHtmlAsync loads the order's header row through the Order print query and renders the
 * URL-decoded template against it with TemplateHelper. It then finds marked rows in the rendered
 * HTML by their id attributes (item, category, multiple-discount, payment-term and scrap-discount
 * rows). It cuts each one out as a fragment ending at its closing tag, repeats it for each item or
 * term, and puts the results back in by exact string replacement. The whole page is then repeated
 * once per configured copy item and returned with the order number as file name. Fragments are
 * matched by their exact text, so an earlier Replace that changes a fragment's text would stop its
 * later removal or substitution.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Galmelio.Transact.Orders.Infos;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Data.Enums;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Managers;
using Unibase.Platform.Templates.Helpers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Taxes.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Infos;
namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        /// <summary>
        /// Exposed as the "getorderhtml" select API with orderid and templateid. It returns an
        /// error response when the order is not found and null when the rendered template text is
        /// empty. Otherwise it returns a success response carrying the finished HTML.
        /// </summary>
        [SelectMethodAttribute(ModuleName = "orders", MethodName = "getorderhtml", UniqueName = "galmelio_transact_orders_getorderhtml", PackageName = "galmelio", ApiName = "getorderhtml", ParamName1 = "orderid", ParamName2 = "templateid", AppName = "transact", Description = "getorderhtml")]
        public async Task<SelectResponse<PrintTemplate>> GetOrderHtmlAsync(SelectRequest srequest, long OrderId, long TemplateId)
        {
            PrintTemplate Printobj = new PrintTemplate();
            // The template manager is used twice: once to load the template and near the end to
            // fetch the copy items for the same TemplateId.
            var TemplateManager = DependencyConfig.Resolve<ITemplateManager>();
            Exp filter = Exp.Eq("OrderId", OrderId);
            var pInfoObj = new Order();
            // The header print query is limited to this order, and the parameter list binds
            // OrderId for it. Every header value read below comes from dt.Rows[0], so the query is
            // expected to yield at least one row.
            var sql = pInfoObj.PrintQuery(srequest).Where("OrderId", OrderId);
            var parameters = new List<Unibase.Data.Parameter>() { new Unibase.Data.Parameter("OrderId", OrderId) };
            var dt = await GetDataTableAsync(srequest, sql, parameters);
            // The order's existence is decided by this call, not by the header DataTable loaded
            // just before it.
            var orderinfo = await GetOrderAsync(srequest, OrderId);
            if (orderinfo.Result == null)
            {
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Order Not Found");
            }
            // A TemplateId of 0 means the caller chose no template, so the order's own template is
            // used; for example, a call with 0 on an order whose TemplateId is 12 renders template
            // 12.
            if (TemplateId == 0)
            {
                TemplateId = orderinfo.Result.TemplateId;
            }
            var templateinfo = await TemplateManager.GetTemplateAsync(srequest, TemplateId);
            // The helper is built over a DbContext resolved from the container and is reused for
            // the page and for every item row.
            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            var helper = new TemplateHelper(_dbContext);
            // An empty token dictionary is passed to every render call, so tokens are resolved
            // only from the DataRow given to each call.
            var DefaultTokens = new Dictionary<string, string>();

            // The template is stored as separate header, body and footer texts. They are joined in
            // that order and URL-decoded as one string before rendering.
            var templateText = HttpUtility.UrlDecode(templateinfo.Result.templateheader + templateinfo.Result.TemplateText + templateinfo.Result.templatefooter);

            // Page-level tokens are resolved against the order's header row. All the marker
            // searches and replacements below work on this rendered text.
            var template = await helper.GetTemplatedTextAsync(srequest, templateText, DefaultTokens, dt.Rows[0]);
            long PaymentTermId = 0;
            // The orderdate column must be text in dd/MM/yyyy form, or ParseExact throws. The
            // parsed date is the base for the payment-term due dates.
            DateTime orderDate = DateTime.ParseExact(dt.Rows[0]["orderdate"].ToString(), "dd/MM/yyyy", null);
            var Scrapdiscount = decimal.Parse(dt.Rows[0]["scrapdiscountamount"].ToString());
            if (!string.IsNullOrEmpty(template))
            {
                // Each marker is looked up once here, and -1 means the template has no such
                // section, so that section is skipped. The later code searches again for the
                // marker text to cut out the fragment itself.
                var trStartIndex = template.IndexOf("<tr id=\"item-row\"");
                var trMulDiscRowStartIndex = template.IndexOf("<tr id=\"multiplediscount-row\"");
                var tdMuldiscStartIndex = template.IndexOf("<td id=\"multiplediscount-td\"");
                var tdScrapDiscountIndex = template.IndexOf("<tr id=\"scrapdiscount-row\"");
                var trPaymentTermStartIndex = template.IndexOf("<tr id=\"paymentterm-row\"");
                var grandTotal = decimal.Parse(dt.Rows[0]["totalamount"].ToString());
                var discountTotal = decimal.Parse(dt.Rows[0]["discountamount"].ToString());
                var TaxableAmount = decimal.Parse(dt.Rows[0]["taxamount"].ToString());
                // Worked example: totalamount 1000, discountamount 100, taxamount 162 and scrap
                // discount 20 give an assessable amount of 900 and a grand total of 900 + 162 - 20
                // = 1042.
                var OrderAssessbleAmount = grandTotal - discountTotal;
                grandTotal = (grandTotal - discountTotal) + TaxableAmount - Scrapdiscount;

                // A null paymenttermid reads as empty text and leaves PaymentTermId at 0, which
                // later suppresses the payment-term schedule.
                if (!string.IsNullOrEmpty(dt.Rows[0]["paymenttermid"].ToString()))
                {
                    PaymentTermId = long.Parse(dt.Rows[0]["paymenttermid"].ToString());
                }
                var categoryTemplateText = "";
                var categoryStartIndex = template.IndexOf("<tr id=\"item_categoryname\"");
                if (categoryStartIndex != -1)
                {
                    // The category header fragment runs from its marker to the first "</tr>". The
                    // +5 keeps the five characters of "</tr>" themselves, and every "hidden" text
                    // in the copy is removed so that the inserted headers show.
                    categoryTemplateText = template.Substring(template.IndexOf("<tr id=\"item_categoryname\""));
                    var categoryEndIndex = categoryTemplateText.IndexOf("</tr>");
                    categoryTemplateText = categoryTemplateText.Substring(0, categoryEndIndex + 5);
                    categoryTemplateText = categoryTemplateText.Replace("hidden", "");
                }

                // Items, totals and the amount placeholders are only handled when the template has
                // an item-row marker. Without it those placeholders stay as rendered.
                if (trStartIndex != -1)
                {
                    var itemRowTemplateText = "";
                    if (template.IndexOf("<tr id=\"item-row\"") != -1)
                        itemRowTemplateText = template.Substring(template.IndexOf("<tr id=\"item-row\""));

                    var taxRowTemplateText = "";
                    if (template.IndexOf("<tr id=\"tax-row\"") != -1)
                        taxRowTemplateText = template.Substring(template.IndexOf("<tr id=\"tax-row\""));

                    decimal exciseTotalAmount = 0;
                    if (!string.IsNullOrEmpty(itemRowTemplateText))
                    {
                        var trEndIndex = itemRowTemplateText.IndexOf("</tr>");
                        // The item row fragment is trimmed to end at its first "</tr>", with +5
                        // again keeping the closing tag.
                        itemRowTemplateText = itemRowTemplateText.Substring(0, trEndIndex + 5);
                        var orderItemsInfo = new OrderItem();
                        var OrderItem_infoList = new SelectResponse<List<OrderItem>> { Result = new List<OrderItem>() };
                        // Items with OrderItemStatusId 3 are left out, and the filter is combined
                        // with the order id.
                        var exp = !Exp.Eq("OrderItemStatusId", 3);
                        exp &= Exp.Eq("OrderId", OrderId);
                        var printQry = orderItemsInfo.PrintQuery(srequest).ToString();
                        // The item print query is wrapped and sorted by orderitemindex, then
                        // inventorytypeid, then sku. The resulting DataTable sets the print order
                        // and supplies the row that each item fragment is rendered against.
                        Select select = new Select().FromQuery(printQry).AllColumns().Where(exp).OrderBy("orderitemindex").OrderBy("inventorytypeid").OrderBy("sku");
                        var itemDt = await GetDataTableAsync(srequest, select, select.GetParameters(SqlDialect.Default()));
                        // The same filter and a sort are also set on srequest so that GetJsonAsync
                        // below returns the same items as typed OrderItem objects. srequest stays
                        // changed for the later calls that use it.
                        srequest.Filter(exp);
                        srequest.SortBy(new SortList { new Sort("inventorytypeid"), new Sort("sku") });

                        var options1 = new SelectOptions { DefaultSort = "sku", Parameters = select.GetParameters(SqlDialect.Default()), Query = select.ToString(), __TableName = "" };
                        var ItemsList_Json1 = await GetJsonAsync(srequest, "", options1);
                        // An empty Data string means no rows came back, and the typed list stays
                        // empty.
                        if (ItemsList_Json1.Result.Data != "")
                        {
                            var infoList1 = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<OrderItem>>(ItemsList_Json1.Result.Data);

                            OrderItem_infoList.Result.AddRange(infoList1);
                        }

                        var itemsText = "";
                        var taxText = "";


                        if (OrderItem_infoList.Result.Count == 0)
                        {
                            // When no item survives the filter, every "itemtableclass" in the
                            // template becomes "hide", and the totals placeholders in the branch
                            // below are not filled.
                            template = template.Replace("itemtableclass", "hide");
                        }
                        else
                        {

                            decimal netTotal = 0;
                            decimal totalItemsQty = 0;
                            decimal totalItemsPacks = 0;
                            int sno = 0;
                            string mulDiscRowText = "";

                            if (trMulDiscRowStartIndex != -1)
                            {
                                // The multiple-discount row fragment ends at an end-region comment
                                // followed by "</tr>". The +35 is the length of
                                // "<!--region:endmultidiscount--></tr>", so the fragment ends just
                                // after the closing tag.
                                mulDiscRowText = template.Substring(template.IndexOf("<tr id=\"multiplediscount-row\""));
                                if (!string.IsNullOrEmpty(mulDiscRowText))
                                {
                                    var trMulEndIndex = mulDiscRowText.IndexOf("<!--region:endmultidiscount--></tr>");
                                    mulDiscRowText = mulDiscRowText.Substring(0, trMulEndIndex + 35);
                                }
                            }
                            // This holds the previous item's category, so a category header is
                            // inserted only when the category changes between consecutive rows.
                            // Because items are sorted by orderitemindex first, a category that
                            // appears in two separate runs gets a header at the start of each run.
                            var old_catgryName = "";
                            foreach (DataRow row1 in itemDt.Rows)
                            {
                                var OrderItemId = Convert.ToInt64(row1["orderitemid"].ToString());
                                // Each DataTable row is paired with its typed item by orderitemid.
                                // Values such as quantity, price, discount group and category come
                                // from the typed item, while token rendering uses the DataTable
                                // row.
                                var row = OrderItem_infoList.Result.Find(x => x.OrderItemId == OrderItemId);
                                var ItemId = row.ItemId;
                                var HSNCode = row.HSNCode;
                                var Discount = row.Discount;
                                var DiscountType = row.DiscountType;
                                var discountGroupId = row.DiscountGroupId;
                                exciseTotalAmount += row.ExciseAmount;
                                sno += 1;
                               
                                // Each item works on its own copy of the row fragment. {{sno}} is
                                // a 1-based serial number in print order, so the third printed
                                // item gets 3.
                                string tempItemTemplateText = itemRowTemplateText.Replace("{{sno}}", sno.ToString());
                                tempItemTemplateText = tempItemTemplateText.Replace("{{tariffno}}", HttpUtility.HtmlEncode(HSNCode.ToString()));

                                var infoList = new Unibase.Platform.Data.ActionResponse<List<ItemAlias>> { Result = new List<ItemAlias>() };
                                // Looks up at most one alias for the item, joined to its contact,
                                // with nulls turned into empty text. The alias placeholders are
                                // replaced only when an alias is found; otherwise they are left
                                // for the rendering step at the end of the item.
                                var slct = new Unibase.Data.Sql.Select()
                              .From("galmeliotransact_itemalias ia")
                               .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("ia.contactid", "c.contactid"))
                            .Columns("ia.contactid, coalesce(c.contactname, '') as contactname, coalesce(aliasitemname, '') as aliasitemname, coalesce(aliassku, '') as aliassku, itemid")
                              .Where("itemid", ItemId).Top(1);
                                string Sql = slct.ToString();
                                srequest.SortBy(new SortList { new Sort("itemid") });
                                var options = new SelectOptions { DefaultSort = "itemid", Parameters = slct.GetParameters(SqlDialect.Default()), Query = Sql.ToString(), __TableName = "" };
                                var ItemsList_Json = await GetJsonAsync(srequest, "", options);
                                if (ItemsList_Json.Result.Data != "")
                                {
                                    var infoList1 = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<ItemAlias>>(ItemsList_Json.Result.Data);
                                    infoList.Result.AddRange(infoList1);
                                }
                                if (infoList.Result != null && infoList.Result.Count > 0)
                                {
                                    var itemalias = infoList.Result[0];
                                    tempItemTemplateText = tempItemTemplateText.Replace("{{itemalias_contactname}}", HttpUtility.HtmlEncode(itemalias.ContactName.ToString()));
                                    tempItemTemplateText = tempItemTemplateText.Replace("{{itemalias_itemname}}", HttpUtility.HtmlEncode(itemalias.AliasItemName.ToString()));
                                    tempItemTemplateText = tempItemTemplateText.Replace("{{itemalias_sku}}", HttpUtility.HtmlEncode(itemalias.AliasSku.ToString()));
                                }
                                if (!string.IsNullOrEmpty(categoryTemplateText.ToString()))
                                {
                                    var presentCategoryName = row.CategoryName;
                                    if (old_catgryName != presentCategoryName)
                                    {
                                        // When the category changes, the filled category header is
                                        // put in front of this item's row, so the header prints
                                        // directly above the first item of each run.
                                        tempItemTemplateText = categoryTemplateText.Replace("{{categoryname}}", HttpUtility.HtmlEncode(presentCategoryName)) + tempItemTemplateText;

                                    }
                                    old_catgryName = presentCategoryName;
                                }
                                // The item fragment, with any header added in front of it, is
                                // rendered against the item's DataTable row and appended to the
                                // accumulated item HTML.
                                string message = await helper.GetTemplatedTextAsync(srequest, tempItemTemplateText, DefaultTokens, row1);
                                itemsText += message;
                                totalItemsQty += row.Quantity;
                                totalItemsPacks += row.Packs;
                                // netTotal is quantity times unit price summed before any
                                // discount. For example, 3 at 50 plus 2 at 25 gives 200.
                                netTotal += row.Quantity * row.UnitPrice;
                                // A discount breakdown is built only when the template has the
                                // multiple-discount cell marker and the item belongs to a discount
                                // group.
                                if (tdMuldiscStartIndex != -1)
                                {
                                    if (discountGroupId != 0)
                                    {
                                        var discountList = await GetDiscountsAsync(srequest, discountGroupId);
                                        var qty = row.Quantity;
                                        var uPrice = row.UnitPrice;
                                        var rowTotal = qty * uPrice;
                                        if (discountList.Result.Count > 0)
                                        {
                                            // The cell fragment runs from the first
                                            // multiple-discount cell marker to its first "</td>".
                                            // Copies of it are made once per discount and then put
                                            // in place of the single cell inside the row fragment.
                                            string mulDiscRowTemplateText = template.Substring(template.IndexOf("<td id=\"multiplediscount-td\""));
                                            var mulDiscText = "";
                                            if (!string.IsNullOrEmpty(mulDiscRowTemplateText))
                                            {
                                                var trMulEndIndex = mulDiscRowTemplateText.IndexOf("</td>");
                                                mulDiscRowTemplateText = mulDiscRowTemplateText.Substring(0, trMulEndIndex + 5);
                                                // currentAmount starts at the undiscounted row total
                                                // and goes down by each discount in list order. Only
                                                // discounts that are not of apply type 1 are
                                                // computed on it.
                                                decimal currentAmount = rowTotal;

                                                foreach (Discount discount in discountList.Result)
                                                {
                                                    string tempmulDiscText = mulDiscRowTemplateText;
                                                    decimal discAmount;
                                                    // Apply type 1 takes its percent of the original row
                                                    // total, and any other type takes its percent of the
                                                    // amount left after earlier discounts. For example,
                                                    // a row of 1000 with 10% then 5% gives 100 and 50
                                                    // when both are type 1, but 100 and then 5% of 900 =
                                                    // 45 when both cascade.
                                                    if (discount.DiscountApplyTypeId == 1)
                                                    {
                                                        discAmount = RoundHelper.AwayFromZero(srequest, (rowTotal * discount.DiscountPercent) / 100);
                                                        currentAmount = currentAmount - discAmount;
                                                    }
                                                    else
                                                    {
                                                        discAmount = RoundHelper.AwayFromZero(srequest, (currentAmount * discount.DiscountPercent) / 100);
                                                        currentAmount = currentAmount - discAmount;
                                                    }
                                                    // The rounded percent is used only for display and
                                                    // does not affect the amount already computed.
                                                    decimal discPercent = RoundHelper.AwayFromZero(srequest, discount.DiscountPercent);

                                                    if (tempmulDiscText.Contains("{{Mul_DiscountName}}")) tempmulDiscText = tempmulDiscText.Replace("{{Mul_DiscountName}}", HttpUtility.HtmlEncode(discount.DiscountName));
                                                    if (tempmulDiscText.Contains("{{Mul_DiscountPercent}}")) tempmulDiscText = tempmulDiscText.Replace("{{Mul_DiscountPercent}}", discPercent.ToString());
                                                    if (tempmulDiscText.Contains("{{Mul_DiscountAmount}}")) tempmulDiscText = tempmulDiscText.Replace("{{Mul_DiscountAmount}}", discAmount.ToString());
                                                    mulDiscText += tempmulDiscText;
                                                }

                                                var temprowtext = mulDiscRowText;
                                                temprowtext = temprowtext.Replace(mulDiscRowTemplateText, mulDiscText);
                                                temprowtext = temprowtext.Replace("{{discount}}", Discount.ToString());
                                                temprowtext = temprowtext.Replace("{{discounttype}}", HttpUtility.HtmlEncode(DiscountType));
                                                // The filled discount row is appended right after
                                                // the item's own row, so each discounted item is
                                                // followed by its breakdown.
                                                itemsText += temprowtext;
                                            }
                                        }
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(mulDiscRowText))
                            {
                                // After the loop the template's own multiple-discount row is
                                // removed, because each item's breakdown row has already been
                                // added to the item HTML.
                                template = template.Replace(mulDiscRowText, "");
                            }
                            string PaymenttermRowTempalteText = "";
                            if (trPaymentTermStartIndex != -1)
                            {
                                // The schedule is built only when the template has the
                                // payment-term marker and the order has a payment term.
                                if (PaymentTermId != 0)
                                {
                                    PaymenttermRowTempalteText = template.Substring(template.IndexOf("<tr id=\"paymentterm-row\""));
                                    if (!string.IsNullOrEmpty(PaymenttermRowTempalteText))
                                    {
                                        var trPayTermEndIndex = PaymenttermRowTempalteText.IndexOf("</tr>");
                                        PaymenttermRowTempalteText = PaymenttermRowTempalteText.Substring(0, trPayTermEndIndex + 5);
                                        var ptManager = DependencyConfig.Resolve<IPaymentTermManager>();

                                        var ptitemlist = await ptManager.GetPaymentTermItemsAsync(srequest, PaymentTermId);
                                        var paymenttermstring = "";
                                        // Each term item adds a row with a due date of orderDate
                                        // plus LateTenure days, the late fee and the amount left
                                        // after that fee.
                                        if (ptitemlist != null && ptitemlist.Result.Count > 0)
                                        {
                                            foreach (PaymentTermItem ptitem in ptitemlist.Result)
                                            {
                                                var paymentinfo = await ptManager.GetPaymentTermAsync(srequest, PaymentTermId);
                                                int tenuretypeid = ptitem.LateTenureTypeId;
                                                TenureType enumDisplayStatus = (TenureType)tenuretypeid;
                                                string stringValue = enumDisplayStatus.ToString();
                                                // When ApplyOnAmount is false, the fee is a percent
                                                // of the grand total. Otherwise it is a percent of
                                                // the assessable amount but is still taken from the
                                                // grand total. With a grand total of 1042, an
                                                // assessable amount of 900 and a 2% fee, the first
                                                // gives 20.84 and 1021.16, and the second gives 18
                                                // and 1024.
                                                if (!paymentinfo.Result.ApplyOnAmount)
                                                    paymenttermstring += "<tr><td>" + orderDate.AddDays(ptitem.LateTenure).ToString("dd MMM yyyy") + " (" + ptitem.LateTenure + " " + stringValue + ")  </td><td style='text-align:center;'>" + RoundHelper.AwayFromZero((grandTotal * ptitem.LateFee) / 100) + "</td><td style='text-align:right;'>" + (RoundHelper.AwayFromZero(grandTotal - (grandTotal * ptitem.LateFee) / 100)) + "</td>";
                                                else
                                                    paymenttermstring += "<tr><td>" + orderDate.AddDays(ptitem.LateTenure).ToString("dd MMM yyyy") + " (" + ptitem.LateTenure + " " + stringValue + ")  </td><td style='text-align:center;'>" + RoundHelper.AwayFromZero(srequest, (OrderAssessbleAmount * ptitem.LateFee) / 100) + "</td><td style='text-align:right;'>" + (RoundHelper.AwayFromZero(srequest, grandTotal - (OrderAssessbleAmount * ptitem.LateFee) / 100) ) + "</td>";
                                            }
                                            paymenttermstring += "</tr>";
                                        }
                                        else
                                        {
                                            // A payment term with no items has its whole row
                                            // removed, and the placeholder is then filled with an
                                            // empty string.
                                            template = template.Replace(PaymenttermRowTempalteText, "");
                                        }
                                        template = template.Replace("{{paymenttermitems}}", paymenttermstring);
                                    }
                                    else
                                    {
                                        template = template.Replace("{{paymenttermitems}}", "");
                                        template = template.Replace(PaymenttermRowTempalteText, "");
                                    }
                                }
                            }
                            var trTaxStartIndex = template.IndexOf("<tr id=\"tax-row\"");
                            if (trTaxStartIndex != -1)
                            {
                               
                                var taxManager = DependencyConfig.Resolve<ITaxManager>();
                                var orderItems = await _GetOrderItemsAsync(srequest, OrderId);
                                var taxWiseItemList = orderItems.Result.GroupBy(x => x.TaxGroupId);
                                foreach (var items in taxWiseItemList)
                                {
                                    var taxGroupId = 0L;
                                    decimal rowTotal = 0;
                                    decimal rowDiscountValue = 0;
                                    decimal rowTaxTotal = 0;
                                    decimal Qty = 1;
                                    foreach (var item in items)
                                    {
                                        taxGroupId = item.TaxGroupId;
                                        if (!item.IsAfterTax)
                                        {
                                            rowTotal += item.RowTotal;
                                        }
                                        rowDiscountValue += item.DiscountValue;
                                        rowTaxTotal += item.TaxTotal;
                                    }
                                    decimal rowAssesibleAmount = (rowTotal - rowDiscountValue);
                                    bool isTaxInclusive = Convert.ToBoolean(dt.Rows[0]["istaxinclusive"].ToString());
                                    int orderModeId = Convert.ToInt32(dt.Rows[0]["ordermodeid"].ToString());
                                    var isExcise = false;
                                    if (orderModeId == 2)
                                        isExcise = true;
                                }

                            }
                            // Clears any schedule placeholder still left, for example when the
                            // order has no payment term or the row was never processed.
                            template = template.Replace("{{paymenttermitems}}", "");
                            string Scrap = "-";
                            // The scrap discount is shown with a leading minus sign, so 20 prints
                            // as "-20".
                            var ScrapDis = Scrap + Scrapdiscount;
                            if (tdScrapDiscountIndex != -1)
                            {
                                string ScrapDiscRowTemplateText = template.Substring(template.IndexOf("<tr id=\"scrapdiscount-row\""));
                                if (!string.IsNullOrEmpty(itemRowTemplateText))
                                {
                                    tdScrapDiscountIndex = ScrapDiscRowTemplateText.IndexOf("</tr>");
                                    ScrapDiscRowTemplateText = ScrapDiscRowTemplateText.Substring(0, tdScrapDiscountIndex + 5);
                                    // A nonzero scrap discount fills its placeholder and keeps the
                                    // row. A zero one removes the whole scrap-discount row, cut up
                                    // to its first "</tr>".
                                    if (Scrapdiscount != 0)
                                    {
                                        template = template.Replace("{{ScrapDiscountAmount}}", ScrapDis.ToString());
                                    }
                                    else
                                    {
                                        template = template.Replace(ScrapDiscRowTemplateText, "");
                                    }
                                }

                            }

                            // The number of decimal places comes from the "roundoff" setting, and
                            // 0 or unset means 2. The loop builds a format such as "0.000" for 3,
                            // so 1042 prints as "1042.000".
                            int decimals = srequest.Identity.GetSetting<int>("roundoff");
                            decimals = decimals == 0 ? 2 : decimals;
                            string defaultVal = "0.";
                            for (int d = 0; d < decimals; d++)
                            {
                                defaultVal += "0";
                            }
                            // {{scrapamount}} is filled whether or not the template has a
                            // scrap-discount row.
                            template = template.Replace("{{scrapamount}}", ScrapDis.ToString());
                            // The single item-row fragment is replaced by all the rendered item
                            // rows. This relies on the fragment's text still matching the template
                            // exactly at this point.
                            template = template.Replace(itemRowTemplateText, itemsText);
                            template = template.Replace("{{netitemtotal}}", netTotal.ToString(defaultVal));
                            template = template.Replace("{{assessableamount}}", OrderAssessbleAmount.ToString(defaultVal));
                            template = template.Replace("{{granditemtotal}}", grandTotal.ToString(defaultVal));
                            // The quantity shows up to four decimal places with trailing zeros
                            // dropped, so 12.50 prints as 12.5.
                            template = template.Replace("{{totalitemsquantity}}", totalItemsQty.ToString("0.####"));
                            template = template.Replace("{{totalitemspacks}}", totalItemsPacks.ToString());
                            if (template.Contains("{{itemamountinwords}}"))
                            {
                                // The words placeholder receives the grand total's plain numeric
                                // text.
                                var amountInWords = grandTotal.ToString();                                 
                                template = template.Replace("{{itemamountinwords}}", amountInWords);
                            }
                        }
                    }
                }
                var primaryname = dt.Rows[0]["organizationname"].ToString();
                var secondaryname = dt.Rows[0]["orgcontactname"].ToString();
                // The organization name is shown first. When it is empty, the contact name moves
                // into the primary slot and the secondary slot is left blank.
                if (string.IsNullOrEmpty(primaryname))
                {
                    primaryname = secondaryname;
                    secondaryname = "";
                }

                template = template.Replace("{{primaryname}}", HttpUtility.HtmlEncode(primaryname)).Replace("{{secondaryname}}", HttpUtility.HtmlEncode(secondaryname));

                var Ordermode = dt.Rows[0]["advanceorder"].ToString();
                // Only the exact text "False" gives "Normal". Any other value, including an empty
                // one, gives "AdvanceOrder".
                if (Ordermode == "False")
                {
                    template = template.Replace("{{ordermode}}", "Normal");
                }
                else
                {
                    template = template.Replace("{{ordermode}}", "AdvanceOrder");
                }

                var cpList = await TemplateManager.GetCopyItemsAsync(srequest, TemplateId);
                var multiTemplateText = "";
                var tempTemplateText = "";

                // The finished page is repeated once per copy item, with its {{copytitle}} set to
                // that copy's name. A page-break paragraph is added between copies but not after
                // the last one, so three copies get two breaks.
                if (cpList.Result.Count > 0)
                {
                    var cpcount = cpList.Result.Count;
                    var curr_count = 0;
                    foreach (var cp in cpList.Result)
                    {
                        curr_count++;
                        tempTemplateText = template;
                        multiTemplateText += tempTemplateText.Replace("{{copytitle}}", cp.CopyItemName);
                        if (curr_count != cpcount) multiTemplateText += "<p class='appbreak'></p>";
                    }

                }
                else
                {
                    // With no copy items a single page is returned, and its copy title is blank.
                    template = template.Replace("{{copytitle}}", "");
                    multiTemplateText = template;
                }

                var TemplateText = new Unibase.Platform.Data.SelectResponse<string> { Result = multiTemplateText };
                // The print result is named after the order number and keyed by the order id.
                Printobj.FileName = orderinfo.Result.OrderNo;
                Printobj.PrintHTML = multiTemplateText;
                Printobj.PkId = OrderId;
                return Unibase.Platform.Data.SelectResponse<PrintTemplate>.CreateSuccessResponse("", Printobj);
            }
            else
            {
                // An empty rendered template gives a null response rather than an error response,
                // so callers need to check for null.
                return null;
            }
        }
    }
}
