/*
 * Renders an estimate as printable HTML from a stored print template. The estimate's header row
 * comes from the print query. The template is the one passed in or, when zero is given, the
 * estimate's own; it is URL-decoded and run once through the template helper against that header
 * row. Table rows that the template marks with fixed tr or td ids (items, category headers,
 * multiple discounts, payment terms, scrap discount, scope of work) are cut out of the text by
 * finding the marker and the next closing tag, then filled per data row and put back, so each step
 * rewrites the same template string in turn. The finished page is repeated once per configured
 * copy, and any exception becomes an error response carrying its message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Estimates.Managers;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data.Enums;
using Unibase.Platform.Templates.Managers;
using Unibase.Platform.Helpers;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Helpers;
using Unibase.Data.Sorting;
using Galmelio.Transact.Taxes.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Exp = Unibase.Data.Expressions.Exp;

    namespace Galmelio.Transact.Estimates.Managers
    {
        internal partial class EstimateManager : Unibase.Platform.Managers.BaseManager_Ext, IEstimateManager
        {

            #region Html Report
            /// <summary>
            /// Exposed as the getestimatehtml select method taking estimateid and templateid; a
            /// TemplateId of zero falls back to the template stored on the estimate row.
            /// </summary>
            [SelectMethod(ApiName = "getestimatehtml",ParamName1 = "estimateid",ParamName2 = "templateid",AppName = "transact",Description ="getestimatehtml",UniqueName = "galmelio_transact_estimate_getestimatehtml",MethodName = "getestimatehtml",ModuleName ="estimate",PackageName="galmelio")]
            public async Task<SelectResponse<PrintTemplate>> GetEstimateHtmlAsync(SelectRequest srequest, long EstimateId, long TemplateId)
            {
                // Failures inside, including unparsable dates or amounts and missing columns, end
                // in the catch below and are returned as an error response rather than thrown.
                try
                {
                    var emptytemplate = new PrintTemplate();
                    // The template, order and database services are resolved from the container on
                    // each call; the helper built on the database context fills tokens for the
                    // header row and for each item row.
                    var templateManager = DependencyConfig.Resolve<ITemplateManager>();
                    var orderManager = DependencyConfig.Resolve<IOrderManager>();
                    var _dbContext = DependencyConfig.Resolve<IDbContext>();
                    var helper = new TemplateHelper(_dbContext);
                    Estimate estimateinfo1 = new Estimate();
                    // The header row is read through the estimate's print query narrowed to this
                    // estimate, and the later header values (number, totals, dates, names, flags)
                    // are all taken from row 0 of this table.
                    Select sql = estimateinfo1.PrintQuery(srequest).Where(Exp.Eq("e.EstimateId", EstimateId));
                    List<Parameter> parameters = new List<Parameter>();
                    parameters.Add(new Parameter("e.estimateid", EstimateId));
                    DataTable dt = await GetDataTableAsync(srequest, sql, parameters);
                    
                    // A null table and an empty table are both reported as a missing quotation.
                    if (dt == null)
                        return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Quotation Not Found");
                    
                    if (dt.Rows.Count == 0)
                        return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Quotation Not Found");

                    var estimateNumber = dt.Rows[0]["EstimateNo"].ToString();
                    // The description is stored URL-encoded, so it is decoded before use; an
                    // editor's empty paragraph is printed as NA instead.
                    string estimateDescription = System.Web.HttpUtility.UrlDecode(dt.Rows[0]["EstimateDescription"].ToString());
                    if (estimateDescription == "<p><br></p>") estimateDescription = "NA";
                    if (TemplateId == 0)
                    {
                        // Zero is taken as "not chosen" and replaced by the template id stored on
                        // the estimate row.
                        TemplateId = Convert.ToInt64(dt.Rows[0]["TemplateId"]);
                    }
                    // The filter is cleared first because the lookups that follow reuse srequest,
                    // and GetEstimateAsync ANDs its id condition onto whatever filter the request
                    // already carries.
                    srequest.Filter(null);
                    SelectResponse<Template> templateInfoResult = await templateManager.GetTemplateAsync(srequest, TemplateId);
                    var templateInfo = templateInfoResult.Result;
                    // Without a template there is nothing to fill, so the caller is told to
                    // configure one.
                    if (templateInfo == null)
                        return SelectResponse<PrintTemplate>.CreateErrorResponse("1", "Please Configure Template");

                    SelectResponse<Estimate> estimateinfo = await GetEstimateAsync(srequest, EstimateId);

                    var DefaultTokens = new Dictionary<string, string>();
                    // The template text is stored URL-encoded as well; the estimate description is
                    // substituted into the decoded text before the helper pass, without HTML
                    // encoding.
                    string templateText = HttpUtility.UrlDecode(templateInfo.TemplateText);
                    if (templateText.Contains("{{estimatedescription}}"))
                        templateText = templateText.Replace("{{estimatedescription}}", estimateDescription);
                    // Everything after this point works on the text returned here, not on
                    // templateText.
                    var template = await helper.GetTemplatedTextAsync(srequest, templateText, DefaultTokens, dt.Rows[0]);
                    long PaymentTermId = 0;
                    // The header's estimatedate must be text in dd/MM/yyyy form, or ParseExact
                    // throws and the catch returns an error; this date is the starting point of
                    // the payment term schedule.
                    DateTime estimateDate = DateTime.ParseExact(dt.Rows[0]["estimatedate"].ToString(), "dd/MM/yyyy", null);
                    var filter = Exp.Eq("e.estimateid", EstimateId);
                    if (!string.IsNullOrEmpty(template))
                    {
                        // These positions are taken once on the filled text. Afterwards they only
                        // test whether a marker exists (-1 means absent), except that the scrap
                        // index is reused later for another position. The slices themselves are
                        // found again with fresh IndexOf calls, because the template changes as
                        // rows are replaced.
                        var trStartIndex = template.IndexOf("<tr id=\"item-row\"");
                        var trMulDiscRowStartIndex = template.IndexOf("<tr id=\"multiplediscount-row\"");
                        var tdMuldiscStartIndex = template.IndexOf("<td id=\"multiplediscount-td\"");
                        var tdScrapDiscountIndex = template.IndexOf("<tr id=\"scrapdiscount-row\"");
                        var trPaymentTermStartIndex = template.IndexOf("<tr id=\"paymentterm-row\"");
                        decimal grandTotal = decimal.Parse(dt.Rows[0]["TotalAmount"].ToString());
                        decimal discountTotal = decimal.Parse(dt.Rows[0]["DiscountAmount"].ToString());
                        decimal TaxableAmount = decimal.Parse(dt.Rows[0]["TaxAmount"].ToString());
                        // The order assessable amount is the header total less the header
                        // discount; for example, TotalAmount 1000 and DiscountAmount 100 give 900,
                        // which feeds {{AssessableAmount}} and the payment term schedule.
                        decimal OrderAssessbleAmount = grandTotal - discountTotal;
                        // An empty paymenttermid text leaves PaymentTermId at 0, and the payment
                        // term branch below then clears the token instead of building a schedule.
                        if (!string.IsNullOrEmpty(dt.Rows[0]["paymenttermid"].ToString()))
                        {
                            PaymentTermId = long.Parse(dt.Rows[0]["paymenttermid"].ToString());
                        }
                        decimal AssessbleAmount = decimal.Parse(dt.Rows[0]["assessableamount"].ToString());
                        // These hold values from the item loop. firstItemName is overwritten on
                        // every row, so after the loop it holds the last row's item name, and that
                        // name fills {{itemname}}.
                        string firstItemName = "";
                        string CategoryName = "";
                        string ItemDescription = string.Empty;
                        string productname = string.Empty;

                        // All item-table work, including totals, payment terms and the scrap row,
                        // runs only when the template contains an item row marker.
                        if (trStartIndex != -1)
                        {
                            string itemRowTemplateText = "";
                            // Each slice starts at its marker and runs to the end of the template;
                            // only the item slice is cut down to its row below.
                            if (template.IndexOf("<tr id=\"item-row\"") != -1)
                                itemRowTemplateText = template.Substring(template.IndexOf("<tr id=\"item-row\""));
                            string taxRowTemplateText = "";
                            if (template.IndexOf("<tr id=\"tax-row\"") != -1)
                                taxRowTemplateText = template.Substring(template.IndexOf("<tr id=\"tax-row\""));
                            decimal exciseTotalAmount = new Decimal();
                            
                            if (!string.IsNullOrEmpty(itemRowTemplateText))
                            {
                                var trEndIndex = itemRowTemplateText.IndexOf("</tr>");
                                // Adding 5, the length of "</tr>", keeps the closing tag, so the
                                // slice is exactly the row from its opening tag to its end and can
                                // later be found and replaced as a whole.
                                itemRowTemplateText = itemRowTemplateText.Substring(0, trEndIndex + 5);
                                EstimateItem estimateItemsInfo = new EstimateItem(); 
                                // Item rows come from the estimate item query wrapped as a
                                // subquery, limited to this estimate and ordered by item index,
                                // then inventory type, then SKU; this is the printed order, and it
                                // decides where category headers fall.
                                sql = new Select().FromQuery(estimateItemsInfo.GetQuery(srequest).ToString())
                                .AllColumns()
                               .Where(Exp.Eq("estimateid", EstimateId))
                                .OrderBy("estimateitemindex", true)
                                .OrderBy("inventorytypeid", true)
                                .OrderBy("sku", true);
                                DataTable itemDt = await GetDataTableAsync(srequest, sql, sql.GetParameters(SqlDialect.Default()));
                                string itemsText = "";
                                string taxText = "";
                                string categoryTemplateText = "";
                                // The category header row is marked hidden in the template; every
                                // "hidden" in the cut row is removed so the copies inserted above
                                // items show.
                                var categoryStartIndex = template.IndexOf("<tr id=\"item_categoryname\"");
                                if (categoryStartIndex != -1)
                                {
                                    categoryTemplateText = template.Substring(template.IndexOf("<tr id=\"item_categoryname\""));
                                    var categoryEndIndex = categoryTemplateText.IndexOf("</tr>");
                                    categoryTemplateText = categoryTemplateText.Substring(0, categoryEndIndex + 5);
                                    categoryTemplateText = categoryTemplateText.Replace("hidden", "");
                                }

                                if (itemDt.Rows.Count == 0)
                                {
                                    // With no items, the table is hidden by swapping its class
                                    // placeholder for hide, and the item rows, totals and payment
                                    // term handling are all skipped.
                                    template = template.Replace("itemTableClass", "hide");
                                }
                                else
                                {
                                    // Running totals over all rows: netTotal sums quantity times
                                    // unit price before discounts, and the quantity and pack sums
                                    // feed the totals tokens after the loop.
                                    decimal netTotal = 0, totalItemsQty = 0, totalItemsPacks = 0;
                                    int sno = 0;
                                    string mulDiscRowText = "";
                                    if (trMulDiscRowStartIndex != -1)
                                    {
                                        // The multiple-discount row ends at a closing comment
                                        // marker rather than at the first "</tr>"; 35 is the
                                        // length of "<!--region:endmultidiscount--></tr>", so the
                                        // slice keeps the whole marker and tag.
                                        mulDiscRowText = template.Substring(template.IndexOf("<tr id=\"multiplediscount-row\""));
                                        if (!string.IsNullOrEmpty(mulDiscRowText))
                                        {
                                            var trMulEndIndex = mulDiscRowText.IndexOf("<!--region:endmultidiscount--></tr>");
                                            mulDiscRowText = mulDiscRowText.Substring(0, trMulEndIndex + 35);
                                        }
                                    }
                                    string old_catgryName = "";
                                    // Each item starts from a fresh copy of the row template; its
                                    // tokens are filled, the text goes through the helper with
                                    // that item's DataRow, and the result is appended to
                                    // itemsText.
                                    foreach (DataRow row in itemDt.Rows)
                                    {
                                        var invoiceItemId = Convert.ToInt64(row["EstimateItemId"].ToString());
                                        var ItemId = Convert.ToInt64(row["itemid"].ToString());
                                        var discountGroupId = Convert.ToInt64(row["DiscountGroupId"].ToString());
                                        exciseTotalAmount += Convert.ToDecimal(row["ExciseAmount"].ToString());
                                        firstItemName = row["ItemName"].ToString();
                                        decimal RowTotal = Convert.ToDecimal(row["rowtotal"].ToString());
                                        decimal RowDiscount = Convert.ToDecimal(row["rowdiscount"].ToString());
                                        ItemDescription = Convert.ToString(row["description"]);
                                        // The printed item total is row total less row discount,
                                        // and the item-wise amount adds the row's tax; for example
                                        // 500 − 50 = 450, plus tax 81 gives 531.
                                        decimal ItemTotal = RowTotal - RowDiscount;
                                        productname = Convert.ToString(row["productname"]);
                                        decimal Itemtax = Convert.ToDecimal(row["taxtotal"].ToString());
                                        decimal ItemwiseAmount = ItemTotal + Itemtax;
            
                                        sno = sno + 1;
                                        string tempItemTemplateText = itemRowTemplateText.Replace("{{itemtotal}}", ItemTotal.ToString());
                                        tempItemTemplateText = tempItemTemplateText.Replace("{{SNo}}", sno.ToString());
                                        tempItemTemplateText = tempItemTemplateText.Replace("{{ItemDiscount}}", RowDiscount.ToString());
                                        // Text taken from item data is HTML-encoded before it goes
                                        // into the page; numbers are written in their default
                                        // ToString form.
                                        tempItemTemplateText = tempItemTemplateText.Replace("{{ItemDiscription}}", HttpUtility.HtmlEncode(ItemDescription));
                                        tempItemTemplateText = tempItemTemplateText.Replace("{{productname}}", HttpUtility.HtmlEncode(productname));
                                        tempItemTemplateText = tempItemTemplateText.Replace("{{itemtax}}", Itemtax.ToString());
                                        tempItemTemplateText = tempItemTemplateText.Replace("{{itemwiseamount}}", ItemwiseAmount.ToString());

                                        //Item Alias
                                        var infoList = new ActionResponse<List<ItemAlias>>() { Result = new List<ItemAlias>() };
                                        // The first alias row for this item, joined to its
                                        // contact, is fetched as JSON with empty strings in place
                                        // of nulls; an empty data string means the item has no
                                        // alias.
                                        var slct = new Select().From("galmeliotransact_itemalias ia").InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("ia.contactid", "c.contactid")).Columns("ia.contactid, coalesce(c.contactname, '') as contactname, coalesce(aliasitemname, '') as aliasitemname, coalesce(aliassku, '') as aliassku, itemid")
                                            .Where("itemid", ItemId).Top(1);
                                        var Sql = slct.ToString();
                                        srequest.SortBy(new SortList { new Sort("itemid", SortOrder.Ascending) });
                                        var options = new SelectOptions { DefaultSort = "itemid", Parameters = slct.GetParameters(SqlDialect.Default()), Query = Sql.ToString(), __TableName = "" };
                                        var ItemsList_Json = await GetJsonAsync(srequest, "", options);
                                        if (ItemsList_Json.Result.Data != "")
                                        {
                                            var infoList1 = JsonHelper.DeserializeJson<List<ItemAlias>>(ItemsList_Json.Result.Data);
                                            infoList.Result.AddRange(infoList1);
                                        }
                                        // When an alias exists, its contact name, alias name and
                                        // alias SKU fill the alias tokens of this row only.
                                        if (infoList.Result != null && infoList.Result.Count > 0)
                                        {
                                            var itemalias = infoList.Result[0];
                                            tempItemTemplateText = tempItemTemplateText.Replace("{{itemalias_contactname}}", HttpUtility.HtmlEncode(itemalias.ContactName.ToString()));
                                            tempItemTemplateText = tempItemTemplateText.Replace("{{itemalias_itemname}}", HttpUtility.HtmlEncode(itemalias.AliasItemName.ToString()));
                                            tempItemTemplateText = tempItemTemplateText.Replace("{{itemalias_sku}}", HttpUtility.HtmlEncode(itemalias.AliasSku.ToString()));
                                        }
                                        // Item Specifications
                                        var Itemid = Convert.ToInt64(row["itemid"].ToString());
                                        IItemManager ItemManager = DependencyConfig.Resolve<IItemManager>();
                                        // The specification text from the item manager is inserted
                                        // as returned, without HTML encoding.
                                        var _itmSpecification = await ItemManager.GetItemSpecifications(srequest, Itemid);
                                        tempItemTemplateText = tempItemTemplateText.Replace("{{itemspecification}}", _itmSpecification);

                                        // A category header is put before an item only when its
                                        // category differs from the previous item's. Rows are
                                        // ordered by index rather than by category, so with
                                        // categories A, A, B, A the header appears before items 1,
                                        // 3 and 4.
                                        if (!string.IsNullOrEmpty(categoryTemplateText.ToString()))
                                        {

                                            var presentCategoryName = row["categoryname"].ToString();
                                            if (old_catgryName != presentCategoryName)
                                            {
                                                tempItemTemplateText = categoryTemplateText.Replace("{{categoryname}}", HttpUtility.HtmlEncode(presentCategoryName)) + tempItemTemplateText;
                                            }
                                            old_catgryName = presentCategoryName;
                                        }
                                        // The row is passed through the helper with its own
                                        // DataRow, so its column values can fill the tokens left
                                        // in the row text.
                                        var message = await helper.GetTemplatedTextAsync(srequest, tempItemTemplateText, DefaultTokens, row);
                                        itemsText += message;
                                        // Quantity and Packs must hold numeric text for
                                        // decimal.Parse; the sums feed {{TotalItemsQuantity}} and
                                        // {{TotalItemsPacks}}.
                                        totalItemsQty = totalItemsQty + decimal.Parse(row["Quantity"].ToString());
                                        totalItemsPacks = totalItemsPacks + decimal.Parse(row["Packs"].ToString());
                                        var qty = decimal.Parse(row["Quantity"].ToString());
                                        var uPrice = decimal.Parse(row["UnitPrice"].ToString());
                                        var ExpectedPrice = decimal.Parse(row["expectedprice"].ToString());
                                        var DiscountValue = decimal.Parse(row["discountvalue"].ToString());
                                        var DiscountPercent = decimal.Parse(row["discountpercent"].ToString());
                                        // Per-piece figures: unit price less discount value, e.g.
                                        // 120 − 20 = 100; tax per piece and item total per piece
                                        // divide by quantity and are rounded away from zero, e.g.
                                        // tax 54 over 3 pieces is 18; a zero quantity gives 0
                                        // instead of dividing.
                                        var PieceAssessableAmount1 = uPrice - DiscountValue;
                                        var rowTotal = qty * uPrice;
                                        netTotal = netTotal + rowTotal;
                                        var Piecewisetax = qty == 0 ? 0 : RoundHelper.AwayFromZero(Itemtax / qty);
                                        var PiecewiseAssessableAmount = qty == 0 ? 0 : RoundHelper.AwayFromZero(ItemTotal / qty);
                                        var pieceassessableamount = qty == 0 ? 0 : RoundHelper.AwayFromZero(ItemTotal / qty);
                                        // These replacements run on all of itemsText, but rows
                                        // appended earlier were already filled on their own pass,
                                        // so the row just added is the one whose tokens are filled
                                        // here.
                                        itemsText = itemsText.Replace("{{unitprice}}", uPrice.ToString());
                                        itemsText = itemsText.Replace("{{expectedprice}}", ExpectedPrice.ToString());
                                        itemsText = itemsText.Replace("{{discountvalue}}", DiscountValue.ToString());
                                        itemsText = itemsText.Replace("{{discountpercent}}", DiscountPercent.ToString());
                                        itemsText = itemsText.Replace("{{pieceassessableamount1}}", PieceAssessableAmount1.ToString());
                                        itemsText = itemsText.Replace("{{piecewisetax}}", Piecewisetax.ToString());
                                        itemsText = itemsText.Replace("{{piecewiseassessableamount}}", PiecewiseAssessableAmount.ToString());
                                        itemsText = itemsText.Replace("{{pieceassessableamount}}", pieceassessableamount.ToString());

                                        // Multiple discounts are printed only when the template
                                        // has the multiple-discount cell and the item belongs to a
                                        // discount group with at least one discount.
                                        if (tdMuldiscStartIndex != -1)
                                        {
                                            if (discountGroupId != 0)
                                            {

                                                var discountList = await orderManager.GetDiscountsAsync(srequest, discountGroupId);
                                                if (discountList.Result.Count > 0)
                                                {
                                                    // The cell template is cut from the current template
                                                    // at its marker, up to and including the first
                                                    // "</td>", and one cell is produced per discount.
                                                    string mulDiscRowTemplateText = template.Substring(template.IndexOf("<td id=\"multiplediscount-td\""));
                                                    var mulDiscText = "";
                                                    if (!string.IsNullOrEmpty(mulDiscRowTemplateText))
                                                    {
                                                        var trMulEndIndex = mulDiscRowTemplateText.IndexOf("</td>");
                                                        mulDiscRowTemplateText = mulDiscRowTemplateText.Substring(0, trMulEndIndex + 5);
                                                        decimal currentAmount = rowTotal;
                                                        foreach (Discount discount in discountList.Result)
                                                        {
                                                            var tempmulDiscText = mulDiscRowTemplateText;
                                                            decimal discAmount;
                                                            // A gross discount (type 1) is a percent of the
                                                            // original row total; any other type is a percent of
                                                            // what is left after the earlier discounts. Both
                                                            // lower the running amount: row total 1000 with 10%
                                                            // gross, then 5% net, gives 100, then 5% of 900 =
                                                            // 45, leaving 855; a second gross discount would
                                                            // instead be 50.
                                                            if (discount.DiscountApplyTypeId == 1) // Gross
                                                            {
                                                                discAmount = RoundHelper.AwayFromZero(srequest, (rowTotal) * discount.DiscountPercent / 100);
                                                                currentAmount -= discAmount;
                                                            }
                                                            else // Net
                                                            { 
                                                                discAmount = RoundHelper.AwayFromZero(srequest, (currentAmount) * discount.DiscountPercent / 100);
                                                                currentAmount -= discAmount;
                                                            }
                                                            // The shown percent is rounded with the request's
                                                            // rounding as well, and each placeholder is replaced
                                                            // only if the cell template contains it.
                                                            decimal discPercent = RoundHelper.AwayFromZero(srequest, (discount.DiscountPercent));
                                                            if (tempmulDiscText.Contains("{{Mul_DiscountName}}"))
                                                                tempmulDiscText = tempmulDiscText.Replace("{{Mul_DiscountName}}", HttpUtility.HtmlEncode(discount.DiscountName));
                                                            if (tempmulDiscText.Contains("{{Mul_DiscountPercent}}"))
                                                                tempmulDiscText = tempmulDiscText.Replace("{{Mul_DiscountPercent}}", (discPercent).ToString());
                                                            if (tempmulDiscText.Contains("{{Mul_DiscountAmount}}"))
                                                                tempmulDiscText = tempmulDiscText.Replace("{{Mul_DiscountAmount}}", (discAmount).ToString());
                                                            mulDiscText = mulDiscText + tempmulDiscText;
                                                        }
                                                        string temprowtext = mulDiscRowText;
                                                        // The copied multiple-discount row has its single
                                                        // cell template swapped for all discount cells and
                                                        // is appended straight after the item row, so each
                                                        // discounted item is followed by its own discount
                                                        // row.
                                                        temprowtext = temprowtext.Replace(mulDiscRowTemplateText, mulDiscText);
                                                        itemsText = itemsText + temprowtext;
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(mulDiscRowText))
                                    {
                                        // The unfilled multiple-discount row is then removed from
                                        // the template, leaving only the copies placed among the
                                        // items.
                                        template = template.Replace(mulDiscRowText, "");
                                    }
                                    string PaymenttermRowTempalteText = "";
                                    if (trPaymentTermStartIndex != -1)
                                    {

                                        // The payment term schedule is built only when the
                                        // template has its row and the estimate has a payment
                                        // term.
                                        if (PaymentTermId != 0)
                                        {
                                            PaymenttermRowTempalteText = template.Substring(template.IndexOf("<tr id=\"paymentterm-row\""));
                                            if (!string.IsNullOrEmpty(PaymenttermRowTempalteText))
                                            {
                                                var trPayTermEndIndex = PaymenttermRowTempalteText.IndexOf("</tr>");
                                                PaymenttermRowTempalteText = PaymenttermRowTempalteText.Substring(0, trPayTermEndIndex + 5);
                                                IPaymentTermManager ptManager = DependencyConfig.Resolve<IPaymentTermManager>();
                                                // Each payment term item becomes table cells: the
                                                // date is the estimate date plus LateTenure days,
                                                // labelled with the tenure count and the TenureType
                                                // name of LateTenureTypeId.
                                                var ptitemlist = await ptManager.GetPaymentTermItemsAsync(srequest, PaymentTermId);
                                                string paymenttermstring = "";
                                                if (ptitemlist != null && ptitemlist.Result.Count > 0)
                                                {

                                                    foreach (var ptitem in ptitemlist.Result)
                                                    {
                                                        var paymentinfo = await ptManager.GetPaymentTermAsync(srequest, PaymentTermId);
                                                        var tenuretypeid = (int)ptitem.LateTenureTypeId;
                                                        TenureType enumDisplayStatus = (TenureType)tenuretypeid;
                                                        string stringValue = enumDisplayStatus.ToString();

                                                        // When ApplyOnAmount is false, the percent LateFee
                                                        // is taken of the grand total and rounded to whole
                                                        // units, and the last cell is the grand total less
                                                        // that amount; grandTotal 1000 with LateFee 2 shows
                                                        // 20 and 980.
                                                        if (paymentinfo.Result.ApplyOnAmount == false)
                                                        {

                                                            paymenttermstring = paymenttermstring + "<tr><td>" + estimateDate.AddDays(ptitem.LateTenure).ToString("dd MMM yyyy") + " (" + ptitem.LateTenure + " " + stringValue + ")  " + "</td><td style='text-align:center;'>" + RoundHelper.AwayFromZero(grandTotal * ptitem.LateFee / 100, 0).ToString() + "</td><td style='text-align:right;'>" + RoundHelper.AwayFromZero(grandTotal - (grandTotal * ptitem.LateFee / 100), 0).ToString() + "</td>";
                                                        }
                                                        else
                                                        {
                                                            // Otherwise the percent is taken of the order
                                                            // assessable amount but still subtracted from the
                                                            // grand total, with the request's rounding;
                                                            // grandTotal 1000, discount 100 and LateFee 2 show
                                                            // 18 and 982.
                                                            paymenttermstring = paymenttermstring + "<tr><td>" + estimateDate.AddDays(ptitem.LateTenure).ToString("dd MMM yyyy") + " (" + ptitem.LateTenure + " " + stringValue + ")  " + "</td><td style='text-align:center;'>" + RoundHelper.AwayFromZero(srequest, OrderAssessbleAmount * ptitem.LateFee / 100).ToString() + "</td><td style='text-align:right;'>" + RoundHelper.AwayFromZero(srequest, grandTotal - ((OrderAssessbleAmount * ptitem.LateFee / 100))).ToString() + "</td>";

                                                        }
                                                    }
                                                    paymenttermstring = paymenttermstring + "</tr>";
                                                }

                                                else
                                                {
                                                    // A payment term with no items loses its row from
                                                    // the template, and the token is then replaced with
                                                    // the empty string.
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
                                        ITaxManager taxManager = DependencyConfig.Resolve<ITaxManager>();
                                        var orderItems = await _GetEstimateItemAsync(srequest, EstimateId);
                                        var taxWiseItemList = orderItems.Result.GroupBy(x => x.TaxGroupId);
                                        foreach (var items in taxWiseItemList)
                                        {
                                            var taxGroupId = 0L;
                                            decimal rowTotal = 0, rowDiscountValue = 0, rowTaxTotal = 0;
                                            decimal Qty = 1;
                                            foreach (var item in items)
                                            {
                                                taxGroupId = item.TaxGroupId;
                                                if (!item.IsAfterTax)
                                                {
                                                    rowTotal = rowTotal + item.RowTotal;
                                                }
                                                rowDiscountValue = rowDiscountValue + item.DiscountValue;
                                                rowTaxTotal = rowTaxTotal + item.TaxTotal;
                                            }
                                            var rowAssesibleAmount = rowTotal - rowDiscountValue;
                                            var isTaxInclusive = Convert.ToBoolean(dt.Rows[0]["IsTaxInclusive"].ToString());
                                            bool isExcise = false;
                                        }
                                    }

                                    // Any payment term token still left, for instance when the
                                    // template has no payment term row, is cleared here.
                                    template = template.Replace("{{paymenttermitems}}", "");
                                    string Scrap = "-";
                                    if (tdScrapDiscountIndex != -1)
                                    {
                                        // In this path the scrap discount row is removed from the
                                        // template; the end index is reused to cut the row through
                                        // its closing tag.
                                        string ScrapDiscRowTemplateText = template.Substring(template.IndexOf("<tr id=\"scrapdiscount-row\""));
                                        if (!string.IsNullOrEmpty(itemRowTemplateText))
                                        {
                                            tdScrapDiscountIndex = ScrapDiscRowTemplateText.IndexOf("</tr>");
                                            ScrapDiscRowTemplateText = ScrapDiscRowTemplateText.Substring(0, tdScrapDiscountIndex + 5);
                                            template = template.Replace(ScrapDiscRowTemplateText, "");
                                        }
                                    }

                                    // The single item row template is swapped for all generated
                                    // rows, with their category headers and discount rows. Totals
                                    // are written with two decimals, while TotalItemsPacks keeps
                                    // its default format.
                                    template = template.Replace(itemRowTemplateText, itemsText);
                                    template = template.Replace("{{NetItemTotal}}", netTotal.ToString("0.00"));
                                    template = template.Replace("{{AssessableAmount}}", OrderAssessbleAmount.ToString("0.00"));
                                    template = template.Replace("{{GrandItemTotal}}", grandTotal.ToString("0.00"));
                                    template = template.Replace("{{TotalItemsQuantity}}", totalItemsQty.ToString("0.00"));
                                    template = template.Replace("{{TotalItemsPacks}}", totalItemsPacks.ToString());
                                    if (template.Contains("{{itemamountinwords}}"))
                                    {
                                        // The amount-in-words token gets the net total as digits
                                        // followed by "Rupees Only", e.g. "1250.00 Rupees Only".
                                        template = template.Replace("{{itemamountinwords}}", netTotal.ToString("0.00 ") + "Rupees Only");
                                    }
                                }
                            }
                        }

                        // The scope-of-work table is filled only when the item row marker exists;
                        // its own row is located by the scopeofwork marker.
                        if (trStartIndex != -1)
                        { 
                            string ScopofworkTemplte = string.Empty;
                            string ScopofworkTemplte_Old = string.Empty;
                            var IndexOfScop = template.IndexOf("<tr id=\"scopeofwork\"");
                            if (IndexOfScop != -1)
                            {
                                ScopofworkTemplte = template.Substring(IndexOfScop);
                                // The second Substring uses the distance from the marker to the
                                // first "</tr>" as a length, so the saved row text stops just
                                // before its closing tag, and that same text is later replaced by
                                // the filled rows.
                                ScopofworkTemplte = template.Substring(IndexOfScop, ScopofworkTemplte.IndexOf("</tr>"));
                                ScopofworkTemplte_Old = ScopofworkTemplte;
                                // Scope-of-work rows are read by the estimate's scope query for
                                // refid equal to this estimate.
                                var ScopeofWorkSql = new Estimate().ScopeofWork(srequest).Where(Exp.Eq("refid", EstimateId));
                                var ScopeofWorkParameters = new List<Parameter>();
                                ScopeofWorkParameters.Add(new Parameter("refid", EstimateId));
                                var ScopeOfworkDate = await GetDataTableAsync(srequest, ScopeofWorkSql, ScopeofWorkParameters);
                                string FinalScopofworkTemplte = string.Empty;
                                string GroupName_Old = string.Empty;
                                var count = 0;
                                if (ScopeOfworkDate.Rows.Count > 0)
                                {
                                    for (int i = 0; i < ScopeOfworkDate.Rows.Count; i++)
                                    {
                                        // Columns are read by position: column 0 is the group
                                        // name, and columns 1 to 4 fill Description1 to
                                        // Description4, HTML-encoded.
                                        var GroupName = ScopeOfworkDate.Rows[i].ItemArray[0].ToString();
                                        var Des1 = ScopeOfworkDate.Rows[i].ItemArray[1].ToString();
                                        var Des2 = ScopeOfworkDate.Rows[i].ItemArray[2].ToString();
                                        var Des3 = ScopeOfworkDate.Rows[i].ItemArray[3].ToString();
                                        var Des4 = ScopeOfworkDate.Rows[i].ItemArray[4].ToString();
                                        var ReplacedScopofworkTemplte = ScopofworkTemplte.Replace("{{GroupName}}", HttpUtility.HtmlEncode(GroupName));
                                        ReplacedScopofworkTemplte = ReplacedScopofworkTemplte.Replace("{{Description1}}", HttpUtility.HtmlEncode(Des1));
                                        ReplacedScopofworkTemplte = ReplacedScopofworkTemplte.Replace("{{Description2}}", HttpUtility.HtmlEncode(Des2));
                                        ReplacedScopofworkTemplte = ReplacedScopofworkTemplte.Replace("{{Description3}}", HttpUtility.HtmlEncode(Des3));
                                        ReplacedScopofworkTemplte = ReplacedScopofworkTemplte.Replace("{{Description4}}", HttpUtility.HtmlEncode(Des4));
                                        FinalScopofworkTemplte += ReplacedScopofworkTemplte;

                                        // Each row's bold cell is tagged with an id equal to the
                                        // row index, inserted after the 4 characters of "<td ".
                                        // Tagged cells no longer match the search text, so the
                                        // first match is the cell of the row just added.
                                        if ((GroupName_Old == GroupName || GroupName_Old == string.Empty) && i != ScopeOfworkDate.Rows.Count - 1)
                                        {
                                            var indexof = FinalScopofworkTemplte.IndexOf("<td style=\"font-weight: bold\">");
                                            FinalScopofworkTemplte = FinalScopofworkTemplte.Insert(indexof + 4, "id=\"" + i + "\"");
                                            count = count + 1;
                                        }
                                        else
                                        {
                                            var indexof = FinalScopofworkTemplte.IndexOf("<td style=\"font-weight: bold\">");
                                            FinalScopofworkTemplte = FinalScopofworkTemplte.Insert(indexof + 4, "id=\"" + i + "\"");
                                            if (i == ScopeOfworkDate.Rows.Count - 1)
                                            {
                                                count = count + 1;
                                            }
                                            // When the group name changes or the last row is
                                            // reached, i − count names an earlier tagged cell, and
                                            // a rowspan equal to count is inserted before that id;
                                            // count then restarts at 1 for the next group.
                                            var relace = i - count;
                                            var indexofrelace = FinalScopofworkTemplte.IndexOf("id=\"" + relace + "\"");
                                            FinalScopofworkTemplte = FinalScopofworkTemplte.Insert(indexofrelace, "rowspan=\"" + count + "\"");
                                            GroupName_Old = string.Empty;
                                            count = 1;
                                        }

                                        GroupName_Old = GroupName;
                                    }
                                    // The single scope-of-work row in the template is replaced by
                                    // all generated rows; when the query returns no rows, the
                                    // template is left as it is.
                                    template = template.Replace(ScopofworkTemplte_Old, FinalScopofworkTemplte);
                                }
                            }
                        }
                            template = template.Replace("{{itemname}}", HttpUtility.HtmlEncode(firstItemName));

                            // When there is no organization name, the contact name is shown as
                            // primary and the secondary name is left blank.
                            string primaryname = dt.Rows[0]["OrganizationName"].ToString();
                            string secondaryname = dt.Rows[0]["OrgContactName"].ToString();
                            if (string.IsNullOrEmpty(primaryname))
                            {
                                primaryname = secondaryname;
                                secondaryname = "";
                            }
                            template = template.Replace("{{PrimaryName}}", HttpUtility.HtmlEncode(primaryname)).Replace("{{SecondaryName}}", HttpUtility.HtmlEncode(secondaryname));

                            // AdvanceOrder is compared as text, so only the exact string False
                            // prints Normal; any other value, including empty text, prints
                            // AdvanceOrder.
                            var Ordermode = dt.Rows[0]["AdvanceOrder"].ToString();
                            if (Ordermode == "False")
                            {
                                template = template.Replace("{{OrderMode}}", "Normal");
                            }
                            else
                            {
                                template = template.Replace("{{OrderMode}}", "AdvanceOrder");
                            }

                            // Multiple Copy Printing 
                            var cpList = await templateManager.GetCopyItemsAsync(srequest, TemplateId);
                            // Each configured copy item gets the whole page with {{CopyTitle}} set
                            // to its name, and a page-break paragraph goes between copies but not
                            // after the last; three copies give three pages and two breaks. With
                            // no copy items the page is used once, unchanged.
                            string multiTemplateText = "";
                            string tempTemplateText = "";
                        if (cpList.Result.Count > 0)
                        {
                            var cpcount = cpList.Result.Count;
                            var curr_count = 0;
                            foreach (var cp in cpList.Result)
                            {
                                curr_count = curr_count + 1;
                                tempTemplateText = template;
                                multiTemplateText = multiTemplateText + tempTemplateText.Replace("{{CopyTitle}}", cp.CopyItemName);
                                if (curr_count != cpcount)
                                    multiTemplateText = multiTemplateText + "<p class='appbreak'></p>";
                            }
                        }
                        else
                        {
                            multiTemplateText = template;
                        }
                        // The result carries the HTML, the estimate number as file name and the
                        // estimate id as PkId.
                        emptytemplate.PrintHTML = multiTemplateText;
                        emptytemplate.FileName = estimateNumber;
                        emptytemplate.PkId = EstimateId;

                        return SelectResponse<PrintTemplate>.CreateSuccessResponse("Html generated Successfully", emptytemplate, 1);
                        
                    }

                    // Reached only when the templated text is null or empty; null is returned
                    // instead of a response object.
                    return null;
                }
                catch (Exception ex)
                {
                    // The exception message becomes the error text with code "1", the same code
                    // the not-found and missing-template cases use.
                    return SelectResponse<PrintTemplate>.CreateErrorResponse("1", ex.Message);
                }
            }

            #endregion
        }
    }
