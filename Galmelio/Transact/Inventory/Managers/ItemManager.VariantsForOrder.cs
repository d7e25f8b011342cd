/*
 * Lists the item variants that can be added to an order, with price, stock, tax, offer and
 * bill-of-materials details for each item. Points requests go straight to GetIsPointsItemsAsync.
 * Otherwise the request's fields build one filter expression. That filter is applied both to a
 * paged raw SQL item query and to a matching count query. The page of item ids is then passed to
 * GetVariantDetailsWithAvailabilityAsync. Each returned detail is enriched through the tax,
 * price-list and offer managers and copied into a new Item. The incoming OrderVariants object is
 * changed in place: ApplyDate, Tags, SearchTerm and Rows may be rewritten.
 */
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.PriceLists.Enums;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.PriceLists.Managers;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Managers;
using Galmelio.Transact.Taxes.Infos;
using Galmelio.Transact.Taxes.Managers;
using Galmelio.Transact.Orders.Enums;
using System.Data;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.PriceLists.Infos;
using System.Data;
using System.Web;

using Item = Galmelio.Transact.Inventory.Infos.Item;
using InventoryType = Galmelio.Transact.Inventory.Enums.InventoryType;
namespace Galmelio.Transact.Inventory.Managers;

internal partial class ItemManager : BaseManager, IItemManager
{
    [ActionMethod(AppName = "transact", PackageName = "galmelio", ModuleName = "items", MethodName = "getvariantsfororder", UniqueName = "galmelio_transact_items_getvariantsfororder", ApiName = "getvariantsfororder", Description = "getvariantsfororder")]
    public async Task<ActionResponse<List<Item>>> GetVariantsForOrderAsync(ActionRequest arequest, OrderVariants obj)
    {
        // srequest carries the caller's context and is the request that receives the final filter,
        // paging and sort for the item query; later tax and pricing calls use copies of it.
        SelectRequest srequest = SelectRequest.FromRequest(arequest);

        List<Item> models = new List<Item>();
        ActionResponse<List<Item>>? List = new ActionResponse<List<Item>>();
        // Both managers are resolved on every call through DependencyConfig rather than injected,
        // so each call gets whatever the container returns at that moment.
        IOfferManager _offerManager = DependencyConfig.Resolve<IOfferManager>();
        IPriceListManager plManager = DependencyConfig.Resolve<IPriceListManager>();

        // An unset apply date defaults to the current UTC time, and this value is later passed to
        // the offer and plan lookups.
        if (obj.ApplyDate == DateTime.MinValue)
        {
            obj.ApplyDate = DateTime.UtcNow;
        }

        // Points requests return the result of GetIsPointsItemsAsync as is; none of the filtering,
        // tax or offer logic below runs for them.
        if (obj.IsPoints)
        {
            List = await GetIsPointsItemsAsync(srequest, obj.LobId, obj.Points, obj.BranchId, obj.IsEligibleItemsOnly, obj.Page, obj.Rows, obj.SearchTerm, "", obj.ContactId);
        }
        else
        {
            // Tags arrive pipe separated. Outer pipes are trimmed and inner ones become commas, so
            // "|3|4|" becomes "3,4". Colons are kept, because they separate tag groups further
            // down.
            if (!string.IsNullOrEmpty(obj.Tags))
            {
                obj.Tags = obj.Tags.Trim('|');
                obj.Tags = obj.Tags.Replace("|", ",");
            }

            Exp filter = srequest.Filter();
            int TotalRecords = 0;

            if (!string.IsNullOrEmpty(obj.SearchTerm) && obj.SearchTerm != "null")
            {
                // Every "!25" is rewritten to a percent sign before URL decoding, so those
                // sequences are then decoded as escapes. The decoded text is matched against the
                // searchterm column built further down.
                obj.SearchTerm = obj.SearchTerm.Replace("!25", "%");
                obj.SearchTerm = HttpUtility.UrlDecode(obj.SearchTerm);
                filter &= Exp.Like(Item.Property.SearchTerm.ToString(), obj.SearchTerm);
            }
            else
            {
                // ItemId is a comma-separated id list, and "0" means no restriction. A search term
                // takes precedence, and then this id list is ignored. Empty entries from doubled
                // or trailing commas are dropped, but any non-numeric entry makes long.Parse
                // throw.
                if (obj.ItemId != "0")
                {
                    string[] Items = obj.ItemId.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                    long[] ItemIds = Array.ConvertAll(Items, long.Parse);
                    filter &= Exp.In(Item.Property.ItemId.ToString(), ItemIds);
                }
            }
            // A LobId of zero means any line of business.
            if (obj.LobId != 0) filter &= Exp.Eq(Item.Property.LobId.ToString(), obj.LobId);

            // A specific product limits the result to its variants. Without one, items already in
            // the cart are OR-ed into the filter and Rows grows by their count. For example, 10
            // rows with cart ids "5,9" request 12 rows per page.
            if (obj.ProductId != 0)
                filter &= Exp.Eq(Item.Property.ProductId.ToString(), obj.ProductId);
            else
            {
                if (!string.IsNullOrEmpty(obj.AddedCartItemIds))
                {
                    string[] CartItemIds = obj.AddedCartItemIds.Split(",").Where(x => !string.IsNullOrEmpty(x)).ToArray();
                    if (CartItemIds.Length > 0)
                    {

                        long[] CartItem_Ids = Array.ConvertAll(CartItemIds, s => long.Parse(s));
                        Exp ProductFilter = Exp.Eq(Item.Property.ProductId.ToString(), obj.ProductId);
                        Exp ItemFilter = Exp.In(Item.Property.ItemId.ToString(), CartItem_Ids);
                        filter &= ProductFilter | ItemFilter;
                        obj.Rows = obj.Rows + CartItemIds.Length;
                    }
                }
            }

            // Only items with status 1 are listed.
            filter &= Exp.Eq(Item.Property.StatusId.ToString(), 1);

            // Sales is the default. The five purchase-side order types listed below switch to
            // purchasable items, purchasable-country columns and the Purchase apply type, and that
            // type is later passed to the offer lookups.
            InvoiceApplyType type = InvoiceApplyType.Sales;
            string typeProperty = Item.Property.Sellable.ToString();
            string countryType1 = "sellablecountries";
            string countryType2 = "sellablecountries_1";
            string countryType3 = "sellablecountries_2";

            if (obj.OrderType == OrderType.PurchaseOrder ||
                    obj.OrderType == OrderType.PurchaseInvoice ||
                    obj.OrderType == OrderType.PurchaseReturn ||
                    obj.OrderType == OrderType.QualityCheck ||
                    obj.OrderType == OrderType.GoodsReceivedNote)
            {
                type = InvoiceApplyType.Purchase;
                typeProperty = Item.Property.Purchasable.ToString();
                countryType1 = "purchasablecountries";
                countryType2 = "purchasablecountries_1";
                countryType3 = "purchasablecountries_2";
            }

            // Free-of-charge items skip both the sellable/purchasable flag and the country
            // restriction. Offer-only requests also skip the country restriction.
            if (!obj.IsFocItem)
            {
                filter &= Exp.Eq(typeProperty, true);
                // The same coalesced country column is exposed under three aliases, and each
                // alternative uses its own alias. An item passes if its list matches the country,
                // is empty, or is "0".
                if (!string.IsNullOrEmpty(obj.CountryId.ToString()) && obj.CountryId != 0)
                    if (!obj.OfferOnly)
                        filter &= Exp.Like(countryType1, obj.CountryId.ToString()) | Exp.Eq(countryType2, "") | Exp.Eq(countryType3, "0");
            }

            // request is a separate copy that receives the filter and paging here. It is later
            // reused as the source for sRequest and for the tax and BoM calls, which is why its
            // filter is cleared before each tax lookup.
            SelectRequest request = SelectRequest.FromRequest(srequest);
            request.Filter(filter);
            request.SetPaging(obj.Page, obj.Rows);

            SelectResponse<List<Item>>? infoList = new SelectResponse<List<Item>>();
            List<int> InventoryTypes = new List<int>();
            InventoryTypes.Add((int)InventoryType.Service);
            InventoryTypes.Add((int)InventoryType.ReceivableorPayable);
            InventoryTypes.Add((int)InventoryType.FixedAssets);
            // Only services, receivable/payable items and fixed assets remain. This condition is
            // added after request was first filtered, so request.Filter is set again.
            filter &= Exp.In(Item.Property.InventoryTypeId.ToString(), InventoryTypes);
            request.Filter(filter);

            if (!string.IsNullOrEmpty(obj.Tags))
            {
                // Each colon-separated group adds its own IN condition, so an item must carry at
                // least one tag from every group. For example, "3,4:7" means tag 3 or 4, and also
                // tag 7.
                string[] tagsSplit = obj.Tags.Split(':');
                foreach (var TagIds in tagsSplit)
                {
                    if (string.IsNullOrEmpty(TagIds))
                    {
                        continue;
                    }

                    // The ids are re-parsed and re-joined before they are put into the SQL text,
                    // so only numeric ids end up in the IN list. A group with no numeric id
                    // becomes "0", which keeps the IN list valid.
                    string safeTagIds = string.Join(",", TagIds.Split(',').Select(t => long.TryParse(t.Trim(), out long tagId) ? tagId.ToString() : null).Where(t => t != null));
                    if (safeTagIds == "") safeTagIds = "0";
                    string sql = "select Refid from UnibaseCmn_TagItems where TagId in (" + safeTagIds + ")";
                    Select select_sql = new Select().FromQuery(sql).AllColumns();
                    filter &= Exp.In(Item.Property.ItemId.ToString(), select_sql);
                }
            }

            // Both parameters are bound to the contact id, so invoices where the contact is either
            // the organisation contact or the organisation are included. Param is handed to
            // GetJsonAsync for the item query.
            List<Parameter> Param = new List<Parameter>();
            Exp exp = Exp.Eq("OrgContactId", obj.ContactId);
            exp |= Exp.Eq("OrganizationId", obj.ContactId);
            Param.Add(new Parameter("@OrgContactId", obj.ContactId));
            Param.Add(new Parameter("@OrganizationId", obj.ContactId));

            // Selects the contact's invoices, newest journal date first.
            Select select_subqrys = new Select().From("GalmelioTransact_Invoices i").InnerJoin("galmeliotransact_journals j",Exp.EqColumns("j.JournalId","i.invoiceid"))
                .Columns("InvoiceId").Where(exp).OrderBy(new SortList { new Sort("j.JournalDate", SortOrder.Descending) });

            var subQueryExpression = Exp.In("je.JournalId", select_subqrys);

            // The distinct items that appear in journal entries of those invoices, that is, items
            // previously invoiced for this contact.
            Select select_subQry = new Select().From("GalmelioTransact_JournalItems ji")
               .InnerJoin("GalmelioTransact_JournalEntries je", Exp.EqColumns("ji.JournalEntryId", "je.JournalEntryId"))
               .Columns("ItemId").Distinct().Where(subQueryExpression);

            var sub_Sql = select_subQry.ToString();
            string[] Sub_Cols = new string[2];
            Sub_Cols[0] = "row_number() over() as rowid";
            Sub_Cols[1] = "itemid";
            // The previously invoiced items are numbered with row_number, and that number becomes
            // the fpi.rowid used for ordering below.
            Select select_subqry = new Select().From("(" + sub_Sql + ")q")
                .Columns(Sub_Cols);
            var sub_Sql2 = select_subqry.ToString();

            string[] Cols = new string[23];
            // Items found in fpi keep that number as rowid, and all others fall back to their own
            // row number. Since the result is sorted by rowid ascending, the row order comes from
            // these numbers.
            Cols[0] = "case when coalesce(fpi.rowid, 0) = 0 then row_number() over() else coalesce(fpi.rowid, 0) end as rowid";
            Cols[1] = "i.itemid";
            Cols[2] = "i.sku";
            Cols[3] = "i.itemname";
            Cols[4] = "i.partno";
            // The searchterm alias concatenates name, SKU, internal name and part number with
            // nulls turned into empty text, so a single LIKE condition covers all four.
            Cols[5] = "COALESCE(i.itemname, ''::character varying)::text || COALESCE(i.sku, ''::character varying)::text || COALESCE(i.internalname, ''::character varying)::text || COALESCE(i.partno, ''::character varying)::text AS searchterm";
            Cols[6] = "i.discountable";
            Cols[7] = "l.lobid";
            Cols[8] = "i.statusid";
            Cols[9] = "i.sellable";
            Cols[10] = "i.purchasable";
            Cols[11] = "i.imageurl";
            Cols[12] = "coalesce(i.sellablecountries, '') as sellablecountries";
            Cols[13] = "coalesce(i.sellablecountries, '') as sellablecountries_1";
            Cols[14] = "coalesce(i.sellablecountries, '') as sellablecountries_2";
            Cols[15] = "coalesce(i.purchasablecountries, '') as purchasablecountries";
            Cols[16] = "coalesce(i.purchasablecountries, '') as purchasablecountries_1";
            Cols[17] = "coalesce(i.purchasablecountries, '') as purchasablecountries_2";
            Cols[18] = "p.inventorytypeid";
            Cols[19] = "i.productid";
            Cols[20] = "i.installedappid";
            Cols[21] = "p.hsnid";
            Cols[22] = "p.ismanualuom";

            // The filter built above refers to these aliases, such as searchterm, the country
            // aliases, inventorytypeid and statusid. Any column renamed or removed here must also
            // be changed in the filter and in the count query.
            Select select_Qry = new Select().From("Galmeliotransact_Items i")
                .InnerJoin("GalmelioTransact_Products p", Exp.EqColumns("i.productid", "p.productid"))
                .InnerJoin("GalmelioTransact_UnitOfMeasurement uom", Exp.EqColumns("p.unitid", "uom.unitid"))
                .InnerJoin("GalmelioCmn_Lobs l", Exp.EqColumns("l.lobid", "p.lobid"))
                .LeftOuterJoin("(" + sub_Sql2 + ") fpi", Exp.EqColumns("fpi.itemid", "i.itemid"))

                .Columns(Cols);

            if (obj.OfferOnly)
            {
                // Offer-only requests keep just the items that are in plans, and expose planid and
                // the plan-item status for the filter.
                select_Qry.InnerJoin("galmeliotransact_planitems pi", Exp.EqColumns("pi.itemid", "i.itemid")).Columns("pi.planid, pi.statusid as planitemstatusid");

                string offerIds = await _offerManager.GetActiveOfferIdsForOrganizationAsync(srequest, obj.ContactId);
                // An empty offer list becomes "0" so that the split and parse yield a valid
                // one-element IN list.
                if (offerIds == "") offerIds = "0";
                string[] Offers = offerIds.Split(",");
                long[] offer_Ids = Offers.Select(long.Parse).ToArray();

                Exp exp_offer = Exp.In("offerid", offer_Ids);

                // The allowed plans are the active ones (status 1) that belong to the contact's
                // active offers, and the plan item itself must also have status 1.
                Select select1 = new Select().From("GalmelioTransact_Plans")
                                 .Columns("PlanId")
                                 .Where(exp_offer).Where("statusid", 1);
                filter &= Exp.In("planid", select1);

                filter &= Exp.Eq("planitemstatusid", 1);
            }

            string Sql = select_Qry.ToString();

            srequest.SetPaging(obj.Page, obj.Rows);
            // Ids listed in ItemIds are removed from the result, and zero ids are ignored.
            // ToString on a long is never empty, so the first Where keeps every element.
            if (obj.ItemIds != null)
            {
                long[] x1 = obj.ItemIds.Where(x => !string.IsNullOrEmpty(x.ToString())).ToArray();

                long[] ItemIds = x1.ToArray();
                ItemIds = ItemIds.Where(e => e != 0).ToArray();
                if (ItemIds.Length > 0)
                    filter &= !Exp.In(Item.Property.ItemId.ToString(), ItemIds);
            }

            // This is the final filter, which is also reused for the count query, so both queries
            // apply the same conditions.
            srequest.Filter(filter);

            srequest.SortBy(new SortList { new Sort("rowid", SortOrder.Ascending) });

            // The built SQL is passed as the query, with rowid as the sort column and the contact
            // parameters attached.
            SelectOptions options = new SelectOptions()
            {
                DefaultSort = "rowid",
                Parameters = Param,
                Query = Sql.ToString(),
                __TableName = ""
            };

            SelectResponse<Json> ItemsList_Json = await GetJsonAsync(srequest, "", options);
            // An empty JSON payload adds nothing, and later steps only run when the response holds
            // a result list.
            if (ItemsList_Json.Result.Data != "")
            {
                List<Item>? infoList1 = JsonHelper.DeserializeJson<List<Item>>(ItemsList_Json.Result.Data);
                infoList.Result = new List<Item>();
                infoList.Result.AddRange(infoList1);
            }

            // The count query repeats the item query's joins and the aliases that the filter
            // needs. It leaves out the invoice-history join and display-only columns, and adds the
            // plan columns for offer-only requests.
            string[] Count_Cols = new string[15];
            Count_Cols[0] = "i.itemid";
            Count_Cols[1] = "COALESCE(i.itemname, ''::character varying)::text || COALESCE(i.sku, ''::character varying)::text || COALESCE(i.internalname, ''::character varying)::text || COALESCE(i.partno, ''::character varying)::text AS searchterm";
            Count_Cols[2] = "l.lobid";
            Count_Cols[3] = "i.statusid";
            Count_Cols[4] = "i.sellable";
            Count_Cols[5] = "i.purchasable";
            Count_Cols[6] = "coalesce(i.sellablecountries, '') as sellablecountries";
            Count_Cols[7] = "coalesce(i.sellablecountries, '') as sellablecountries_1";
            Count_Cols[8] = "coalesce(i.sellablecountries, '') as sellablecountries_2";
            Count_Cols[9] = "coalesce(i.purchasablecountries, '') as purchasablecountries";
            Count_Cols[10] = "coalesce(i.purchasablecountries, '') as purchasablecountries_1";
            Count_Cols[11] = "coalesce(i.purchasablecountries, '') as purchasablecountries_2";
            Count_Cols[12] = "p.inventorytypeid";
            Count_Cols[13] = "i.productid";
            Count_Cols[14] = "p.hsnid";

            Select select_subCountQry1 = new Select().From("Galmeliotransact_Items i")
                .InnerJoin("GalmelioTransact_Products p", Exp.EqColumns("i.productid", "p.productid"))
                .InnerJoin("GalmelioTransact_UnitOfMeasurement uom", Exp.EqColumns("p.unitid", "uom.unitid"))
                .InnerJoin("GalmelioCmn_Lobs l", Exp.EqColumns("l.lobid", "p.lobid"))

                .Columns(Count_Cols);

            if (obj.OfferOnly)
            {
                select_subCountQry1.InnerJoin("galmeliotransact_planitems pi", Exp.EqColumns("pi.itemid", "i.itemid")).Columns("pi.planid, pi.statusid as planitemstatusid");
            }

            Select select_subCountQry2 = new Select().From("(" + select_subCountQry1.ToString() + ")q");

            // The inner query is wrapped twice and counted by ItemId under the shared filter. The
            // result is copied into TotalRecords of every returned item.
            Select select_countQry = new Select().From("(" + select_subCountQry2.ToString() + ")q")
                .SelectCount("ItemId").Where(filter);

            string Sql_Count = select_countQry.ToString();
            TotalRecords = await _dbContext.ExecuteScalarAsync<int>(GetConnectionAsync(srequest), Sql_Count, InstructionType.Text, select_countQry.GetParameters(SqlDialect.Default()));

            if (infoList.Result != null)
            {
                //Pricing Related
                SelectRequest sRequest = SelectRequest.FromRequest(request);

                // Builds a comma list with a trailing comma, for example "5,9," for items 5 and 9.
                string ItemIds = "";
                infoList.Result.ForEach(x =>
                {
                    ItemIds += x.ItemId.ToString() + ",";
                });

                // The active offer ids are fetched once for the page. An empty string later turns
                // off every offer check for the page.
                string OfferIds = await _offerManager.GetActiveOfferIdsForOrganizationAsync(sRequest, obj.ContactId);

                // The loop below runs over these availability details, not over the query rows.
                // Each detail is matched back to its query row by ItemId. The output keeps the
                // order of ItemAvail, and items missing from it are left out.
                SelectResponse<List<Item>> ItemAvailInfo = await GetVariantDetailsWithAvailabilityAsync(sRequest, ItemIds, obj.PriceCodeId, obj.ContactId, obj.OrderType, obj.IsExcise, obj.WareHouseId);

                List<Galmelio.Transact.Inventory.Infos.Item> ItemAvail = ItemAvailInfo.Result;

                foreach (Galmelio.Transact.Inventory.Infos.Item detail in ItemAvail)
                {
                    Item? info = infoList.Result.Find(x => x.ItemId == detail.ItemId);

                    // used to get taxes of the items
                    OrderType orderType = obj.OrderType;
                    long From = obj.ShippingAddressId;
                    // For tax purposes the shipping address is the origin and the branch is the
                    // destination. Unlike the filter above, quality-check orders are not in the
                    // purchase list here.
                    long To = obj.BranchId; InvoiceApplyType invoiceApplyType = InvoiceApplyType.Sales;

                    if (orderType == OrderType.PurchaseOrder ||
                        orderType == OrderType.PurchaseInvoice ||
                        orderType == OrderType.PurchaseReturn ||
                        orderType == OrderType.GoodsReceivedNote)
                        invoiceApplyType = InvoiceApplyType.Purchase;

                    ITaxManager taxManager = DependencyConfig.Resolve<ITaxManager>();

                    decimal taxrateamount = 0;
                    decimal taxrate = 0;
                    decimal taxpercentage = 0;

                    decimal mrp = 0;
                    decimal availQty = 0;
                    int availPacks = 0;
                    int availPieces = 0;
                    string unit = "";
                    long pricelistId = 0;
                    SelectResponse<List<TaxGroupPercent>> taxPercentList = new SelectResponse<List<TaxGroupPercent>>();

                    long TaxGroupId = 0;
                    string TaxGroupName = "";
                    string strTaxPercents = "";
                    // The item filter is cleared from request before it is used for tax lookups.
                    request.Filter(null);
                    SelectResponse<TaxGroup> taxgroupinfo = await taxManager.GetTaxGroupAsync(request, invoiceApplyType, detail.ItemId, From, To, false);

                    decimal unitPrice = detail.UnitPrice;

                    if (taxgroupinfo != null)
                    {
                        if (taxgroupinfo.Result != null)
                        {
                            TaxGroupId = taxgroupinfo.Result.TaxGroupId;
                            TaxGroupName = taxgroupinfo.Result.TaxGroupName;
                            taxPercentList = await taxManager.GetTaxPercentagesAsync(request, taxgroupinfo.Result.TaxGroupId, From);

                            // The percentages of the tax group are summed, and each one's share of
                            // the unit price is added to taxrate. For example, a price of 100 with
                            // rates 9 and 9 gives a taxpercentage of 18, a taxrate of 18 and a
                            // taxrateamount of 118. strTaxPercents collects "ledgerId:percentage,"
                            // pairs.
                            foreach (TaxGroupPercent percen in taxPercentList.Result)
                            {
                                taxpercentage = taxpercentage + percen.Percentage;
                                taxrate = taxrate + (unitPrice * percen.Percentage / 100);

                                strTaxPercents = strTaxPercents + percen.LedgerId.ToString() + ":" + percen.Percentage.ToString() + ",";
                            }
                            taxrateamount = unitPrice + taxrate;
                        }
                    }

                    // When no tax group is found, zeros are written here. The values are then read
                    // back from detail below, so the model receives exactly these numbers.
                    detail.TaxRateAmount = taxrateamount;
                    detail.TaxPercentage = taxpercentage;
                    detail.TaxRate = taxrate;

                    decimal purPrice = 0;
                    // The purchase price is the PriceValue of the first row returned for the item
                    // and line of business, or zero when there are no rows.
                    DataTable dt = await plManager.GetItemPriceValuesAsync(sRequest, info.ItemId, obj.LobId);
                    if (dt != null)
                    {
                        if (dt.Rows.Count > 0)
                        {
                            DataRow firstRow = dt.Rows[0];
                            string Price = firstRow["PriceValue"].ToString();

                            purPrice = Convert.ToDecimal(Price);
                        }
                    }

                    if (detail != null)
                    {
                        unitPrice = detail.UnitPrice;
                        availQty = detail.AvailableQuantity;
                        availPacks = (int)detail.AvailablePacks;
                        availPieces = (int)detail.AvailablePieces;
                        mrp = detail.Mrp;
                        unit = detail.UnitName;
                        pricelistId = detail.PriceListId;
                        taxrateamount = detail.TaxRateAmount;
                        taxrate = detail.TaxRate;
                        taxpercentage = detail.TaxPercentage;
                    }

                    Dictionary<string, bool> confirmOffer = new Dictionary<string, bool>();
                    bool isOffer = false;
                    bool isFoc = false;
                    int OffersCount = 0;

                    string Offers = "";
                    // Offer flags and counts are only computed when there is a contact and it has
                    // active offers. Otherwise they stay false and zero.
                    if (obj.ContactId != 0)
                    {
                        if (OfferIds != "")
                        {
                            confirmOffer = await _offerManager.GetIsOffersAvailableAsync(sRequest, info.ItemId, obj.ContactId, OfferIds, type, obj.ApplyDate);

                            SelectResponse<List<Plan>> plans = await _offerManager.GetPlansByItemAsync(srequest, info.ItemId, obj.ContactId, type, obj.ApplyDate);

                            plans.Result.ForEach(x =>
                            {
                                Offers += x.OfferId.ToString() + ",";
                            });

                            // OffersCount is the number of distinct offers across the item's
                            // plans. For example, plans in offers 3, 3 and 7 give "3,3,7," and a
                            // count of 2.
                            string[] Offer_Ids = Offers.Split(",").Where(x => !string.IsNullOrEmpty(x)).ToArray();
                            long[] DistinctOffer_Ids = Offer_Ids.Select(long.Parse).ToArray().Distinct().ToArray();
                            if (DistinctOffer_Ids.Length != 0)
                            {
                                OffersCount = DistinctOffer_Ids.Length;
                            }
                            // The dictionary must contain both keys, or the indexer throws
                            // KeyNotFoundException.
                            isOffer = confirmOffer["Offer Available"];
                            isFoc = confirmOffer["FoC Available"];
                        }
                    }
                    bool IsBoM = false;
                    // The item is flagged as a BoM when it is the parent of at least one BoM row.
                    SelectResponse<List<ItemBoM>> BoMInfo = await GetItemBoMByParentItemIdAsync(request, info.ItemId);
                    if (BoMInfo.Result.Count > 0)
                    {
                        IsBoM = true;
                    }
                    if (obj.IsPoints == true)
                    {
                        detail.PackCount = 1;
                        detail.PackSize = 1;
                        isFoc = false;
                        isOffer = false;
                    }

                    SelectResponse<List<Uom>> UOMs = new SelectResponse<List<Uom>>();

                    // Units of measure are loaded only for details marked for manual UOM.
                    // Otherwise UOMs keeps the Result of a freshly created response.
                    if (detail.IsManualUOM == true)
                    {
                        UOMs = await GetUOMsAsync(srequest);
                    }

                    // Fields are merged from two sources: identity, image and part data come from
                    // the query row, while pack, UOM, stock and MRP come from the availability
                    // detail. Only UnitPrice is rounded away from zero, and the tax amounts are
                    // left as calculated.
                    Item model = new Item
                    {
                        ItemId = info.ItemId,
                        ItemName = info.ItemName,
                        SKU = info.SKU,
                        ProductId = info.ProductId,
                        HSNId = info.HSNId,
                        PackCount = detail.PackCount,
                        PackSize = detail.PackSize,
                        IsMultipleUOMs = detail.IsMultipleUOMs,
                        UOMSchemaId = detail.UOMSchemaId,
                        MultipleUOMs = detail.MultipleUOMs,
                        UnitName = unit,
                        UnitPrice = RoundHelper.AwayFromZero(srequest, unitPrice),
                        PriceListId = pricelistId,
                        AvailablePacks = availPacks,
                        AvailablePieces = availPieces,
                        AvailableQuantity = availQty,
                        Mrp = mrp,
                        ImageUrl = info.ImageUrl,
                        OffersCount = OffersCount,
                        IsOfferAvailable = isOffer,
                        IsFocAvailable = isFoc,
                        IsBoMAvailable = IsBoM,
                        PhotoUrl = info.PhotoUrl,
                        IsSpecialPrice = detail.IsSpecialPrice,
                        PurchasePrice = purPrice,
                        TaxRateAmount = taxrateamount,
                        TaxRate = taxrate,
                        TaxPercentage = taxpercentage,
                        PartNo = info.PartNo,
                        Discountable = info.Discountable,
                        TaxPercentList = taxPercentList.Result,
                        TaxGroupId = TaxGroupId,
                        TaxGroupName = TaxGroupName,
                        strTaxPercents = strTaxPercents,
                        InstalledAppId = info.InstalledAppId,
                        TotalRecords = Convert.ToInt64(TotalRecords),
                        IsManualUOM = info.IsManualUOM,
                        UOMs = UOMs.Result,
                    };
                    models.Add(model);
                }
            }

            // The built models are wrapped in a new response. For points requests, List already
            // holds the result from GetIsPointsItemsAsync.
            ActionResponse<List<Item>> response = new ActionResponse<List<Item>>();
            response.Result = models;


            List = response;
        }
        return List;
    }
}
