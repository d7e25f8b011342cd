/*
 * Builds the paged list of items a user can pick while creating an order, with each item carrying
 * its price, stock, tax, offer and bill-of-materials flags. A points request is handed to
 * GetIsPointsItemsAsync; any other request assembles one filter expression from the request's
 * search term, item ids, line of business, product, order type, country, tags, offer plans, locked
 * order lines and excluded ids. That filter runs twice: once over a joined item query through
 * GetJsonAsync for the current page, and once inside a count query for the total. Each returned
 * item is then enriched from availability, BoM, tax and offer lookups keyed by its ItemId. The
 * shared request object is cleared of its filter before those lookups so the item conditions do
 * not narrow them.
 */
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Taxes.Infos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Unibase.Platform.DataSources.Attributes;

namespace Galmelio.Transact.Inventory.Managers
{
    partial class ItemManager : BaseManager, IItemManager
    {
        /// <summary>
        /// Exposed as the transact items action "getitemsfororder"; obj carries every option the
        /// order screen sends, and the result list is empty rather than null when nothing matches.
        /// </summary>
        [ActionMethod(AppName = "transact", ApiName = "getitemsfororder", Description = "getitemsfororder", MethodName = "getitemsfororder", ModuleName = "items", PackageName = "galmelio", UniqueName = "galmelio_transact_items_getitemsfororder")]
        public async Task<ActionResponse<List<Item>>> GetItemsForOrderAsync(ActionRequest arequest, OrderVariants obj)
        {
            // srequest is the working request whose filter, paging and sort are set just before
            // GetJsonAsync.
            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            List<Item> models = new List<Item>();
            ActionResponse<List<Item>> List = new ActionResponse<List<Item>>();
            var _offerManager = Unibase.Dependency.DependencyConfig.Resolve<Offers.Managers.IOfferManager>();
            var plManager = Unibase.Dependency.DependencyConfig.Resolve<PriceLists.Managers.IPriceListManager>();
            // An unset apply date becomes the current UTC time; it later decides which offers
            // GetOfferItems_OrderAsync treats as current.
            if (obj.ApplyDate == DateTime.MinValue)
            {
                obj.ApplyDate = DateTime.UtcNow;
            }
            // The points path takes its results from GetIsPointsItemsAsync and skips every filter
            // and enrichment step below.
            if (obj.IsPoints)
            {
                List = await this.GetIsPointsItemsAsync(srequest, obj.LobId, obj.Points, obj.BranchId, obj.IsEligibleItemsOnly, obj.Page, obj.Rows, obj.SearchTerm, "", obj.ContactId);
            }
            else
            {
                if (!string.IsNullOrEmpty(obj.Tags))
                {
                    // Tags arrive pipe-separated and may be wrapped in pipes; trimming the ends
                    // and turning inner pipes into commas gives the format split below, e.g.
                    // "4|5|:7" becomes "4,5,:7".
                    obj.Tags = obj.Tags.Trim('|');
                    obj.Tags = obj.Tags.Replace("|", ",");
                }
                long RefBackOrderId = 0;

                Exp filter = srequest.Filter();
                int TotalRecords = 0;

                // The literal text "null" counts as no search term, so the item-id branch can
                // apply instead.
                if (!string.IsNullOrEmpty(obj.SearchTerm) && obj.SearchTerm != "null")
                {
                    // "!25" stands for an encoded percent sign, so it is restored before URL
                    // decoding, e.g. "red!2520shirt" becomes "red%20shirt" and then "red shirt",
                    // matched with LIKE against the combined name, SKU, internal name and part
                    // number column.
                    obj.SearchTerm = obj.SearchTerm.Replace("!25", "%");
                    obj.SearchTerm = HttpUtility.UrlDecode(obj.SearchTerm);
                    filter &= Exp.Like(Item.Property.SearchTerm.ToString(), obj.SearchTerm);
                }
                else
                {
                    // Item ids come as a comma list; empty entries are dropped, e.g. "12,15,"
                    // gives [12, 15], while a non-numeric entry makes long.Parse throw.
                    if (obj.ItemId != "0" && !string.IsNullOrEmpty(obj.ItemId) && obj.ItemId != "undefined")
                    {
                        string[] Items = obj.ItemId.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                        long[] ItemIds = Array.ConvertAll(Items, long.Parse);
                        filter &= Exp.In(Item.Property.ItemId.ToString(), ItemIds);
                    }
                }
                if (obj.LobId != 0)
                    filter &= Exp.Eq(Item.Property.LobId.ToString(), obj.LobId);
                if (obj.ProductId != 0)
                    filter &= Exp.Eq(Item.Property.ProductId.ToString(), obj.ProductId);
                // Only items shown on the digital shelf and in active status are offered.
                filter &= Exp.Eq(Item.Property.IsDigitalShelf.ToString(), 1);
                filter &= Exp.Eq(Item.Property.StatusId.ToString(), (int)BaseStatus.Active);
                InvoiceApplyType type = InvoiceApplyType.Sales;
                string typeProperty = Item.Property.Sellable.ToString();
                string countryType1 = "sellablecountries";
                string countryType2 = "sellablecountries_1";
                string countryType3 = "sellablecountries_2";
                // For these order types the item must be purchasable and the purchasable country
                // columns are checked; every other type uses the sellable ones.
                if (obj.OrderType == Orders.Enums.OrderType.Purchase || obj.OrderType == Orders.Enums.OrderType.PurchaseReturn || obj.OrderType == Orders.Enums.OrderType.Issue || obj.OrderType == Orders.Enums.OrderType.Move || obj.OrderType == Orders.Enums.OrderType.Receipt)
                {
                    type = InvoiceApplyType.Purchase;
                    typeProperty = Item.Property.Purchasable.ToString();
                    countryType1 = "purchasablecountries";
                    countryType2 = "purchasablecountries_1";
                    countryType3 = "purchasablecountries_2";
                }
                // Free-of-charge items skip both the sellable or purchasable check and the country
                // check.
                if (!obj.IsFocItem)
                {
                    filter &= Exp.Eq(typeProperty, true);
                    // All three country aliases read the same coalesced column, so an item passes
                    // when its list matches the country, is empty, or is "0"; offer-only requests
                    // skip this check.
                    if (!string.IsNullOrEmpty(obj.CountryId.ToString()) && obj.CountryId != 0 && !obj.OfferOnly)
                        filter &= Exp.Like(countryType1, obj.CountryId.ToString()) | Exp.Eq(countryType2, "") | Exp.Eq(countryType3, "0");
                }

                // request is a copy used for the BoM and tax lookups later; it receives the filter
                // as built so far, and conditions added after its second Filter call reach only
                // srequest.
                SelectRequest request = SelectRequest.FromRequest(srequest);
                request.Filter(filter);
                request.SetPaging(obj.Page, obj.Rows);

                SelectResponse<List<Item>> infoList = new SelectResponse<List<Item>>() { Result = new List<Item>() };

                // Items that are locked on the given order are left out, so they cannot be picked
                // again for it.
                if (obj.OrderId != 0)
                {
                    Select _selectQuery = new Select()
                        .From("galmeliotransact_orders o")
                        .InnerJoin("galmeliotransact_orderitems oi", Exp.EqColumns("oi.orderid", "o.orderid"))
                        .Where("oi.IsItemLock", true)
                        .Where("o.orderid", obj.OrderId)
                        .Columns("oi.ItemId");
                    filter &= !Exp.In(Item.Property.ItemId.ToString(), _selectQuery);
                }
                if (RefBackOrderId != 0)
                {
                    Select select_s = new Select()
                     .From("GalmelioTransact_OrderItems")
                     .Where("OrderId", RefBackOrderId)
                     .Columns("ItemId");
                    filter &= Exp.In(Item.Property.ItemId.ToString(), select_s);
                }
                // Only these four inventory types can be ordered; any other type is filtered out.
                List<int> InventoryTypes = new List<int>();
                InventoryTypes.Add((int)Inventory.Enums.InventoryType.PhysicalRegularItem);
                InventoryTypes.Add((int)Inventory.Enums.InventoryType.ServiceItem);
                InventoryTypes.Add((int)Inventory.Enums.InventoryType.SubscriptionItem);
                InventoryTypes.Add((int)Inventory.Enums.InventoryType.VirtualItem);
                filter &= Exp.In(Item.Property.InventoryTypeId.ToString(), InventoryTypes);

                request.Filter(filter);
                // Each colon-separated group becomes its own IN condition, so an item must carry
                // at least one tag from every group.
                if (!string.IsNullOrEmpty(obj.Tags))
                {
                    string[] tagsSplit = obj.Tags.Split(':');
                    foreach (string TagIds in tagsSplit)
                    {
                        if (string.IsNullOrEmpty(TagIds)) continue;
                        // Entries that fail to parse become 0 rather than throwing, e.g. "4,5,"
                        // yields 4, 5 and 0.
                        long[] tagIdList = TagIds.Split(',').Select(t => long.TryParse(t.Trim(), out long id) ? id : 0L).ToArray();
                        string sql = "select Refid from UnibaseCmn_TagItems where TagId in (" + string.Join(",", tagIdList) + ")";
                        Select select_sql = new Select()
                            .FromQuery(sql)
                            .AllColumns();
                        filter &= Exp.In(Item.Property.ItemId.ToString(), select_sql);
                    }
                }


                // This block builds a subquery of the distinct items on journal entries of
                // invoices where the contact is either the organization contact or the
                // organization, numbered with row_number as rowid; Param holds the contact id for
                // the query options below.
                List<Parameter> Param = new List<Parameter>();
                Exp exp = Exp.Eq("OrgContactId", obj.ContactId);
                exp |= Exp.Eq("OrganizationId", obj.ContactId);
                Param.Add(new Parameter("@OrgContactId", obj.ContactId));
                Param.Add(new Parameter("@OrganizationId", obj.ContactId));
                Select select_subQry = new Select().From("GalmelioTransact_Invoices i").InnerJoin("galmeliotransact_journals j", Exp.EqColumns("j.JournalId", "i.invoiceid"))
                    .Columns("InvoiceId")
                    .Where(exp)
                    .OrderBy(new Unibase.Data.Sorting.SortList { new Unibase.Data.Sorting.Sort("j.JournalDate", SortOrder.Descending) });
                Exp exp1 = Exp.In("je.JournalId", select_subQry);
                Select select_subQry2 = new Select().From("GalmelioTransact_JournalItems ji")
                    .InnerJoin("GalmelioTransact_JournalEntries je", Exp.EqColumns("ji.JournalEntryId", "je.JournalEntryId"))
                    .Columns("ItemId")
                    .Distinct()
                    .Where(exp1);
                // The built selects are rendered to SQL text here so they can be nested as derived
                // tables by string.
                string sub_Sql = select_subQry2.ToString();
                string[] Sub_Cols = { "row_number() over() as rowid", "itemid" };
                Select select_subQry3 = new Select().From("(" + sub_Sql + ")q")
                    .Columns(Sub_Cols);
                string sub_Sql2 = select_subQry3.ToString();

                // The first column gives items found in that contact's invoice journals their
                // history number as rowid, and all other items fall back to their own row_number;
                // the result is sorted by rowid.
                string[] Cols = {
                         "case when coalesce(fpi.rowid, 0) = 0 then row_number() over() else coalesce(fpi.rowid, 0) end as rowid"
                    , "i.itemid"
                    , "i.sku"
                    , "i.itemname"
                    , "i.partno"
                    , "COALESCE(i.itemname, ''::character varying)::text || COALESCE(i.sku, ''::character varying)::text || COALESCE(i.internalname, ''::character varying)::text || COALESCE(i.partno, ''::character varying)::text AS searchterm"
                    , "i.discountable"
                    , "l.lobid"
                    , "i.statusid"
                    , "i.sellable"
                    , "i.purchasable"
                    , "i.imageurl"
                    , "coalesce(i.sellablecountries, '') as sellablecountries"
                    , "coalesce(i.sellablecountries, '') as sellablecountries_1"
                    , "coalesce(i.sellablecountries, '') as sellablecountries_2"
                    , "coalesce(i.purchasablecountries, '') as purchasablecountries"
                    , "coalesce(i.purchasablecountries, '') as purchasablecountries_1"
                    , "coalesce(i.purchasablecountries, '') as purchasablecountries_2"
                    , "p.inventorytypeid"
                    , "i.productid"
                    , "i.installedappid"
                    , "i.isdigitalshelf"
                    , "p.hsnid"
                    , "p.statusid as productstatusid"
                };
                // The left join keeps items with no invoice history for the contact; the inner
                // joins drop items without a product, unit or line of business.
                Select select_Qry = new Select().From("Galmeliotransact_Items i")
                    .InnerJoin("GalmelioTransact_Products p", Exp.EqColumns("i.productid", "p.productid"))
                    .InnerJoin("GalmelioTransact_UnitOfMeasurement uom", Exp.EqColumns("p.unitid", "uom.unitid"))
                    .InnerJoin("GalmelioCmn_Lobs l", Exp.EqColumns("l.lobid", "p.lobid"))
                    .LeftOuterJoin("(" + sub_Sql2 + ") fpi", Exp.EqColumns("fpi.itemid", "i.itemid"))
                    .Columns(Cols);
                // filter1 starts as the request filter; in offer-only mode it is replaced by the
                // plan-item condition and reused for the count query.
                Exp filter1 = srequest.Filter();
                if (obj.OfferOnly)
                {
                    string offerIds = await _offerManager.GetActiveOfferIdsForOrganizationAsync(srequest, obj.ContactId);
                    // An empty offer list becomes "0" so splitting and parsing give [0] instead of
                    // long.Parse failing on an empty string.
                    if (offerIds == "") offerIds = "0";
                    string[] Offers = offerIds.Split(",");
                    long[] offer_Ids = Offers.Select(long.Parse).ToArray();
                    Exp exp_offer = Exp.In("offerid", offer_Ids);
                    // Plans with status 1 belonging to the organization's active offers, then
                    // their active plan items, define which items an offer-only request may
                    // return.
                    Select select1 = new Select().From("GalmelioTransact_Plans")
                        .Columns("PlanId")
                        .Where(exp_offer)
                        .Where("statusid", 1);
                    filter1 = Exp.In("planid", select1);
                    filter1 &= Exp.Eq("pi.statusid", (int)BaseStatus.Active);
                    Select select2 = new Select().From("GalmelioTransact_PlanItems pi")
                        .Columns("ItemId")
                        .Where(filter1)
                        .Distinct();
                    filter &= Exp.In("ItemId", select2);
                }
                string Sql = select_Qry.ToString();
                // Paging is applied to srequest, which is the request GetJsonAsync runs with.
                srequest.SetPaging(obj.Page, obj.Rows);

                // Ids the caller already has are excluded; zero entries are removed first, and an
                // empty remainder adds no condition.
                if (obj.ItemIds != null)
                {
                    long[] array = obj.ItemIds.Where(x => !string.IsNullOrEmpty(x.ToString())).ToArray();
                    long[] ItemIds = array;
                    ItemIds = ItemIds.Where(e => e != 0).ToArray();
                    if (ItemIds.Length != 0)
                        filter &= !Exp.In(Item.Property.ItemId.ToString(), ItemIds);
                }

                srequest.Filter(filter);
                // The joined item query is passed as text in the options with the contact
                // parameters and rowid as default sort, and the filter travels on srequest.
                var options = new SelectOptions()
                {
                    DefaultSort = "rowid",
                    Parameters = Param,
                    Query = Sql.ToString(),
                    __TableName = ""
                };
                srequest.SortBy(new Unibase.Data.Sorting.SortList { new Unibase.Data.Sorting.Sort("rowid", SortOrder.Ascending) });
                SelectResponse<Json> ItemsList_Json = await GetJsonAsync(srequest, "", options);
                // An empty JSON string means no rows, so deserialization is skipped and the result
                // stays an empty list.
                if (ItemsList_Json.Result.Data != "")
                {
                    List<Item> infoList1 = ItemsList_Json.Result.Data.DeserializeJson<List<Item>>();
                    infoList.Result.AddRange(infoList1);
                }

                // The count query repeats the joins without the history join and keeps the columns
                // the filter conditions name, including the aliased searchterm and country
                // columns.
                string[] Count_Cols = {
                    "i.itemid"
                    , "COALESCE(i.itemname, ''::character varying)::text || COALESCE(i.sku, ''::character varying)::text || COALESCE(i.internalname, ''::character varying)::text || COALESCE(i.partno, ''::character varying)::text AS searchterm"
                    , "l.lobid"
                    , "i.statusid"
                    , "i.sellable"
                    , "i.purchasable"
                    , "coalesce(i.sellablecountries, '') as sellablecountries"
                    , "coalesce(i.sellablecountries, '') as sellablecountries_1"
                    , "coalesce(i.sellablecountries, '') as sellablecountries_2"
                    , "coalesce(i.purchasablecountries, '') as purchasablecountries"
                    , "coalesce(i.purchasablecountries, '') as purchasablecountries_1"
                    , "coalesce(i.purchasablecountries, '') as purchasablecountries_2"
                    , "p.inventorytypeid"
                    , "i.productid"
                    , "i.isdigitalshelf"
                    , "p.hsnid"
                    , "p.statusid as productstatusid"
                };
                Select select_subCountQry1 = new Select().From("Galmeliotransact_Items i")
                    .InnerJoin("GalmelioTransact_Products p", Exp.EqColumns("i.productid", "p.productid"))
                    .InnerJoin("GalmelioTransact_UnitOfMeasurement uom", Exp.EqColumns("p.unitid", "uom.unitid"))
                    .InnerJoin("GalmelioCmn_Lobs l", Exp.EqColumns("l.lobid", "p.lobid"))
                    .Columns(Count_Cols);

                // The offer-only plan-item condition is applied again here because this query is
                // built separately from the page query.
                if (obj.OfferOnly)
                {
                    Select select2 = new Select().From("GalmelioTransact_PlanItems pi")
                        .Columns("ItemId")
                        .Where(filter1)
                        .Distinct();
                    select_subCountQry1 = select_subCountQry1.Where(Exp.In("ItemId", select2));
                }

                // Wrapping the query twice as derived tables lets the filter refer to aliased
                // columns such as searchterm.
                Select select_subCountQry2 = new Select().From("(" + select_subCountQry1.ToString() + ")q");
                Select select_countQry = new Select().From("(" + select_subCountQry2 + ")q").SelectCount("ItemId").Where(filter);
                string Sql_Count = select_countQry.ToString();

                // The count runs without paging, so TotalRecords is the full match count that is
                // copied onto every returned item.
                TotalRecords = await _dbContext.ExecuteScalarAsync<int>(GetConnectionAsync(srequest), Sql_Count, InstructionType.Sql, select_countQry.GetParameters(SqlDialect.Default()));

                if (infoList.Result != null)
                {
                    SelectRequest sRequest = SelectRequest.FromRequest(request);
                    string ItemIds = "";
                    // Builds a comma list with a trailing comma, e.g. items 5 and 9 give "5,9,",
                    // used for the batch lookups below.
                    infoList.Result.ForEach(x => ItemIds += x.ItemId + ",");

                    // Price, pack, stock and price list data for each item come from this lookup,
                    // matched back by ItemId in the loop.
                    SelectResponse<List<Item>> ItemsAvailinfo = await GetVariantDetailsWithAvailabilityAsync(sRequest, ItemIds, obj.PriceCodeId, obj.ContactId,obj.OrderType,obj.IsExcise,obj.WareHouseId);
                    List<Item> ItemsAvail = ItemsAvailinfo.Result;
                    // Clearing the filter stops the item conditions from narrowing the BoM and tax
                    // lookups that reuse request.
                    request.Filter(null);
                    SelectResponse<List<ItemBoM>> Items_BoMInfo = await GetItemsBoMByParentItemIdsAsync(request, ItemIds);
                    SelectResponse<List<ItemBoMDefinition>> ItemDefBomInfo = await GetItemsDefinitinBoMByParentItemIdsAsync(request, ItemIds);

                    var orderType = obj.OrderType;
                    long From = obj.ShippingAddressId;
                    long To = obj.BranchId;
                    InvoiceApplyType invoiceApplyType = InvoiceApplyType.Sales;
                    // Here only Purchase, PurchaseReturn, Issue and Receipt count as purchase for
                    // tax; any other order type is taxed as Sales.
                    if (orderType == Orders.Enums.OrderType.Purchase || orderType == Orders.Enums.OrderType.PurchaseReturn || orderType == Orders.Enums.OrderType.Issue || orderType == Orders.Enums.OrderType.Receipt)
                        invoiceApplyType = InvoiceApplyType.Purchase;
                    var taxManager = Unibase.Dependency.DependencyConfig.Resolve<Taxes.Managers.ITaxManager>();
                    // Returns rows keyed by itemid with an offerAvailable flag for the contact on
                    // the apply date.
                    DataTable OfferItems = await _offerManager.GetOfferItems_OrderAsync(sRequest, ItemIds, obj.ContactId, obj.ApplyDate);
                    foreach (Item p in infoList.Result)
                    {
                        Item detail = ItemsAvail.Find(x => x.ItemId == p.ItemId);
                        decimal unitPrice = detail.UnitPrice;
                        decimal taxrateamount = new decimal();
                        decimal taxrate = new decimal();
                        decimal taxpercentage = new decimal();
                        SelectResponse<List<TaxGroupPercent>> taxPercentList = new SelectResponse<List<TaxGroupPercent>>();

                        long TaxGroupId = 0;
                        string TaxGroupName = "";
                        string strTaxPercents = "";
                        // Tax is computed only in composite price modes or when specific item ids
                        // were requested; otherwise the tax values from the availability lookup
                        // are kept.
                        if ((obj.IsCompositePrice || obj.IsCompositePiecePrice) || (obj.ItemId != "0" && !string.IsNullOrEmpty(obj.ItemId) && obj.ItemId != "undefined"))
                        {
                            request.Filter(null);
                            // The tax group depends on the item and on the route from the shipping
                            // address to the branch.
                            SelectResponse<Transact.Taxes.Infos.TaxGroup> taxgroupinfo = await taxManager.GetTaxGroupAsync(request, invoiceApplyType, detail.ItemId, From, To, false);
                            if (taxgroupinfo != null)
                            {
                                if (taxgroupinfo.Result != null)
                                {
                                    TaxGroupId = taxgroupinfo.Result.TaxGroupId;
                                    TaxGroupName = taxgroupinfo.Result.TaxGroupName;
                                    taxPercentList = await taxManager.GetTaxPercentagesAsync(request, taxgroupinfo.Result.TaxGroupId, From);
                                    // Sums percentages and per-ledger tax, e.g. unit price 100
                                    // with ledgers 11 and 12 at 9% each gives taxpercentage 18,
                                    // taxrate 18, taxrateamount 118 and strTaxPercents
                                    // "11:9,12:9,".
                                    foreach (TaxGroupPercent percen in taxPercentList.Result)
                                    {
                                        taxpercentage += percen.Percentage;
                                        taxrate += (unitPrice * percen.Percentage) / 100;
                                        strTaxPercents = strTaxPercents + percen.LedgerId + ":" + percen.Percentage + ",";
                                    }
                                    taxrateamount = unitPrice + taxrate;
                                }
                            }
                            // When no tax group is found, zeros are written so stale tax values
                            // are not carried over.
                            detail.TaxRateAmount = taxrateamount;
                            detail.TaxPercentage = taxpercentage;
                            detail.TaxRate = taxrate;
                        }
                        Dictionary<string, bool> confirmOffer = new Dictionary<string, bool>();
                        bool isOffer = false;
                        bool isFoc = false;
                        int OffersCount = 0;
                        string Offers = "";
                        // Offer availability is looked up only for a known contact; an item with
                        // no row gets false from FirstOrDefault.
                        if (obj.ContactId != 0)
                            isOffer = OfferItems.Rows.Cast<DataRow>().Where(dr => (long)dr["itemid"] == p.ItemId).Select(dr => (bool)dr["offerAvailable"]).FirstOrDefault();
                        bool IsBoM = false;
                        // An item is marked as having a BoM when any BoM row names it as parent;
                        // the definition BoM below is checked the same way.
                        ItemBoM BoMInfo = Items_BoMInfo.Result.Find(x => x.ParentItemId == p.ItemId);
                        if (BoMInfo != null)
                        {
                            IsBoM = true;
                        }
                        bool IsCP = false;
                        ItemBoMDefinition DefBoMInfo = ItemDefBomInfo.Result.Find(x => x.ParentItemId == p.ItemId);
                        if (DefBoMInfo != null)
                        {
                            IsCP = true;
                        }

                        SelectResponse<List<Uom>> UOMs = new SelectResponse<List<Uom>>();
                        // The unit list is loaded only for items whose unit is chosen manually.
                        if (detail.IsManualUOM)
                        {
                            UOMs = await GetUOMsAsync(srequest);
                        }
                        p.UOMs = UOMs.Result;

                        p.PackCount = detail.PackCount;
                        p.PackSize = detail.PackSize;
                        p.MinQty = detail.MinQty;
                        p.MaxQty = detail.MaxQty;
                        p.IsManualUOM = detail.IsManualUOM;
                        p.IsMultipleUOMs = detail.IsMultipleUOMs;
                        p.UOMSchemaId = detail.UOMSchemaId;
                        p.MultipleUOMs = detail.MultipleUOMs;
                        p.UnitName = detail.UnitName;
                        // Unit price is rounded away from zero using the rounding settings read
                        // from request.
                        p.UnitPrice = RoundHelper.AwayFromZero(request, detail.UnitPrice);
                        p.PriceListId = detail.PriceListId;
                        p.PriceListName = detail.PriceListName;
                        p.AvailablePacks = detail.AvailablePacks;
                        p.AvailablePieces = detail.AvailablePieces;
                        p.AvailableQuantity = detail.AvailableQuantity;
                        p.Mrp = detail.Mrp;
                        p.OffersCount = OffersCount;
                        p.IsOfferAvailable = isOffer;
                        p.IsFocAvailable = isFoc;
                        p.IsBoMAvailable = IsBoM;
                        p.IsDefBoMAvailable = IsCP;
                        p.IsSpecialPrice = detail.IsSpecialPrice;
                        // Purchase price is always sent as zero from this method.
                        p.PurchasePrice = 0;
                        p.TaxRateAmount = detail.TaxRateAmount;
                        p.TaxRate = detail.TaxRate;
                        p.TaxPercentage = detail.TaxPercentage;
                        p.TaxPercentList = taxPercentList.Result;
                        p.TaxGroupId = TaxGroupId;
                        p.TaxGroupName = TaxGroupName;
                        p.strTaxPercents = strTaxPercents;
                        p.TotalRecords = Convert.ToInt64(TotalRecords);
                    }
                }
                // The enriched page becomes the action result; the points path returns its own
                // response instead.
                List = new ActionResponse<List<Item>>() { Result = infoList.Result };
                }
            return List;

        }

    }
}
