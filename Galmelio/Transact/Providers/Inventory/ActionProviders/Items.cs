/*
 * Turns a saved product into item records, one for each combination of the product's tag values,
 * and runs as a post-action. Product values come from the nested "RequestObj". Item names come
 * from an explicit "AttributeItems" list, or from a cross product of the product's tags grouped by
 * parent root. Each name gets a series SKU and is saved through the item create form, then tagged
 * from its name segments. Existing items of the product that were not saved in this run are then
 * deleted with their tag links, unless a DC, order or invoice references them.
 */
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Unibase.Data.Expressions;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Files.Requests;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using System.Linq;
using System.Text.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using File = Unibase.Platform.Files.Requests.File;
namespace Galmelio.Transact.Providers.Inventory.ActionProviders
{
    /// <summary>
    /// All the work happens in ExecuteAsync, which returns the unchanged request object and the
    /// product key on success.
    /// </summary>
    public class Items : BaseFormActionProvider, IFormActionProvider
    {

        public string ControllerClass => "Galmelio.Transact.Providers.Inventory.ActionProviders.ItemPostActionProvider";

        public string FormActionName => "ItemPostAction";

        public string Description => "Item From Product Post Action";

        public UniqueKey UniqueId => Actions.ItemPostAction;

        public int ActionType => (int)ActionTypes.Post;

        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object idValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;
        }
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.ItemGroupPreAction };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            IDictionary<string, object> dictObj = obj;
            // Holds the product form's values. A missing key throws, and a value that is not a
            // dictionary gives null, which then fails at the productname lookup.
            var requestObj = dictObj["RequestObj"] as IDictionary<string, object>;


            IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
            IFormManager _formmanager = DependencyConfig.Resolve<IFormManager>();
            ITagManager _tagmanager = DependencyConfig.Resolve<ITagManager>();
            ISeriesManager _seriesmanager = DependencyConfig.Resolve<ISeriesManager>();
            IAppManager _appmanager = DependencyConfig.Resolve<IAppManager>();

            SelectRequest srequest = SelectRequest.FromRequest(request);

            var Formuniqeid = "Galmelio_Extension_Transact_Items_App_Items_CreateForm";
            long FormId = 0, InstalledappId = 0;
            // Items are saved through this form, so when it cannot be found the action stops with
            // an error before anything is read or written.
            var Forminfo = await _formmanager.GetFormAsync(srequest, Formuniqeid);
            if (Forminfo.Result != null)
            {
                FormId = Forminfo.Result.FormId;
            }
            else
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Item Not Created");
            }

            // The product name is the first segment of every generated item name.
            string ProductName = requestObj["productname"].ToString();
            // Without "TagControl" no items are generated or deleted, and the object is returned
            // unchanged.
            if (requestObj.ContainsKey("TagControl"))
            {
                string TagControlObj = requestObj["TagControl"].ToString();
                var TagContObjList = JsonHelper.DeserializeJson(TagControlObj, typeof(List<Dictionary<string, object>>)) as List<Dictionary<string, object>>;
                // Fetches the tag items attached to the product record, keyed by the product's
                // primary key.
                var RefInfo = await _tagmanager.GetTagItemsByRefIdAsync(srequest, defaultPKValue);
                var tagitemlist = RefInfo.Result;

                // Each distinct parent root is one attribute dimension, kept in first-seen order.
                var parentRoots = RefInfo.Result.ToList().Select(x => x.ParentRootName).Distinct().ToList();
                // The product name is the first dimension, so every combination starts with it.
                List<List<string>> AttributesList = new List<List<string>> { new List<string> { ProductName } };
                // A product with no tags returns success at once, with no items created and none
                // deleted.
                if (tagitemlist.Count == 0)
                {
                    FormActionResponse returndynresp = new FormActionResponse();
                    returndynresp.Obj = dictObj as ExpandoObject;
                    returndynresp.PkValue = defaultPKValue;
                    return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returndynresp);
                }
                // Seeding with a single null works because null + "x" is "x" in C#, so the first
                // SelectMany yields just the product name.
                IEnumerable<string> AllItems = new List<string> { null };
                // Supplied names are used as given, and the tag-based expansion below is skipped.
                if (requestObj.ContainsKey("AttributeItems"))
                {
                    string AttributeItmControlObj = requestObj["AttributeItems"].ToString();
                    var AttributeItmContObjList = JsonHelper.DeserializeJson(AttributeItmControlObj, typeof(List<string>)) as List<string>;
                    AllItems = AttributeItmContObjList;
                }

                else
                {
                    for (int i = 0; i < parentRoots.Count; i++)
                    {
                        var Tags = tagitemlist.FindAll(x => x.ParentRootName == parentRoots[i]);
                        var TagNames_Array = new List<string>();
                        // The " - " prefix is what later lets the name be split back into tag
                        // names on " - ".
                        Tags.ForEach(x => { TagNames_Array.Add(" - " + x.TagName); });
                        if (TagNames_Array.Count > 0)
                        {
                            AttributesList.Add(TagNames_Array);
                        }
                    }

                    foreach (List<string> list in AttributesList)
                    {
                        // The sequence is lazy and is built up one dimension at a time. Each
                        // lambda keeps its own list because foreach gives a fresh variable per
                        // iteration. Example: product "Shirt" with Color {Red, Blue} and Size {S}
                        // yields "Shirt", then "Shirt - Red" and "Shirt - Blue", then "Shirt - Red
                        // - S" and "Shirt - Blue - S".
                        AllItems = AllItems.SelectMany(o => list.Select(s => o + s));
                    }
                }

                string ItemAppUniqueid = "Galmelio_Extension_Transact_Items_App_Items";
                var AppInfo = await _appmanager.GetInstalledAppAsync(srequest, ItemAppUniqueid);
                // If the Items app is not installed, InstalledappId stays 0 and the series lookup
                // runs with 0.
                if (AppInfo.Result != null)
                {
                    InstalledappId = AppInfo.Result.InstalledAppId;
                }

                long Seriesid = 0;
                var SeriesInfo = await _seriesmanager.GetSeriesByInstallAppIdAsync(srequest, InstalledappId);
                if (SeriesInfo.Result != null)
                {
                    // The first series of the installed app supplies the SKU codes.
                    Seriesid = SeriesInfo.Result[0].SeriesId;
                }

                // One dictionary is reused for every item. It is cleared after each save, because
                // Add throws on a key that is already present.
                IDictionary<string, object> expando = new ExpandoObject();
                List<long> itms = new List<long>();

                // The same generate request is passed for every item, and each call returns a
                // code.
                var _generateReq = new GenerateSeries
                {
                    SeriesId = Seriesid,
                    TransactionDate = DateTime.Now,
                    TableName = "galmeliotransact_items",
                    SeriesColumnName = "sku"
                };

                foreach (var _ItemName in AllItems)
                {
                    // A code is generated for every name, even one that turns out to match an
                    // existing item.
                    var SKUInfo = await _seriesmanager.GenerateSeriesCodeAsync(request, _generateReq);

                    string ImageURL = "";
                    long Itemid = 0;
                    var ItemName = _ItemName;

                    var SKU = SKUInfo.Result.SeriesCode;

                    // An item matched by name keeps its id, SKU and image, and the fresh series
                    // code is not used for it.
                    var ItemInfo = await _itemManager.GetItembyNameAsync(srequest, ItemName);
                    if (ItemInfo.Result != null)
                    {
                        Itemid = ItemInfo.Result.ItemId;
                        SKU = ItemInfo.Result.SKU;
                        ImageURL = ItemInfo.Result.ImageUrl;
                    }


                    var finfo = new File
                    {
                        FileId = 0,
                        FilePath = ImageURL
                    };
                    // The image field holds a JSON-serialized File with FileId 0 and the existing
                    // path, or an empty path for a new item.
                    var BuilderDoc_fileObj = JsonSerializer.Serialize(finfo);

                    // Keys mirror the create form's fields. Everything except name, id, SKU,
                    // image, product link and dates is a fixed default.
                    expando.Add("Image URL", BuilderDoc_fileObj);
                    expando.Add("advantagesandbenfits", "");
                    expando.Add("creditnoteid", 0);
                    expando.Add("creditnoteid_ledgername", "");
                    expando.Add("debitnoteid", 0);
                    expando.Add("debitnoteid_ledgername", "");
                    expando.Add("detailsurl", "");
                    expando.Add("discountable", false);
                    expando.Add("discountinueportalids", "0");
                    expando.Add("discountinueportalids_branchname", "");
                    expando.Add("division", "0");
                    expando.Add("enablemrp", false);
                    expando.Add("expendable", false);
                    expando.Add("internalname", "");
                    expando.Add("isloyaltyapplicable", false);
                    expando.Add("itemid", Itemid);
                    expando.Add("itemname", ItemName);
                    expando.Add("itemweight", "0");
                    expando.Add("manufacturer", "0");
                    expando.Add("markasdportalids", "0");
                    expando.Add("markasdportalids_branchname", "");
                    expando.Add("obdate", DateTime.Now);
                    expando.Add("obqty", 0);
                    expando.Add("packcount", 1);
                    expando.Add("packingtypeid", false);
                    expando.Add("packsize", 1);
                    expando.Add("pdslink", "");
                    // Links the item to the product through the product's primary key.
                    expando.Add("productid", defaultPKValue);
                    expando.Add("productid_productname", ProductName);
                    expando.Add("purchasable", true);
                    expando.Add("purchaseaccountid", 0);
                    expando.Add("purchaseaccountid_ledgername", "");
                    expando.Add("purchasedescription", "");
                    expando.Add("purchaseprice", 0);
                    expando.Add("purchasereturnaccountid", 0);
                    expando.Add("purchasereturnaccountid_ledgername", "");
                    expando.Add("purchasesetting", false);
                    expando.Add("salesaccountid", 0);
                    expando.Add("salesaccountid_ledgername", "");
                    expando.Add("salesdescription", "");
                    expando.Add("salesprice", 0);
                    expando.Add("salesreturnaccountid", 0);
                    expando.Add("salesreturnaccountid_ledgername", "");
                    expando.Add("salessetting", false);
                    expando.Add("sellable", true);
                    expando.Add("shortcode", "");
                    expando.Add("sku", SKU);
                    expando.Add("skuavailable", "");
                    expando.Add("sprid", 0);
                    expando.Add("stageid", 0);

                    ActionResponse savedyn = await _formmanager.SaveDynFormAsync(request, FormId, expando as ExpandoObject);
                    // The dictionary is cleared before the error check, so it is emptied whether
                    // or not the save succeeded.
                    expando.Clear();

                    // The first failed save returns at once. Items saved earlier in the loop stay,
                    // and the deletion step is not reached.
                    if (savedyn.Status.ToString() == "Error")
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", savedyn.Message);
                    }

                    // The save result is read as the item's id and collected so that this item is
                    // excluded from deletion.
                    itms.Add(Convert.ToInt64(savedyn.Result.ToString()));

                    // Segment 0 is the product name; every later " - "-separated segment is looked
                    // up as a tag. The product name prefix is taken whole, so a hyphen inside it
                    // or inside a tag name does not split it.
                    var tagnameslist = ItemName.StartsWith(ProductName + " - ")
                        ? new[] { ProductName }.Concat(ItemName.Substring(ProductName.Length + 3).Split(new[] { " - " }, StringSplitOptions.None)).ToArray()
                        : ItemName.Split(new[] { " - " }, StringSplitOptions.None);
                    // The loop starts at index 1 because segment 0 is the product name, not a tag.
                    for (int i = 0; i < tagnameslist.Length - 1; i++)
                    {
                        var tagname = tagnameslist[i + 1].Trim();

                        // Segments that match no tag name are skipped without an error.
                        var tagnameinfo = await _tagmanager.GetTagAsync(srequest, tagname);
                        object itemid = savedyn.Result;
                        if (tagnameinfo.Result != null)
                        {
                            Unibase.Platform.Forms.Requests.TagItem tagReq = new Unibase.Platform.Forms.Requests.TagItem
                            {
                                TagItemId = 0,
                                TagId = tagnameinfo.Result.TagId,
                                RefId = Convert.ToInt64(itemid.ToString()),
                                RefGuid = "",
                                TagNames = ""
                            };

                            // Each matched tag produces two records: a tag item linking the tag to
                            // the new item id, and a group-wise tag for the tag's group.
                            var TagDetailCurrncy = await _tagmanager.SaveTagItemAsync(request, tagReq);
                            var groupwisetagresuly = await _tagmanager.SaveGroupWiseTagAsync(request, tagnameinfo.Result.TagGroupId, Convert.ToInt64(itemid.ToString()));

                        }


                    }

                }
                // If no item was saved, for example with an empty AttributeItems list, no
                // exclusion is added and every item of the product becomes a deletion candidate.
                if(itms.Count > 0) { Exp exp1 = !Exp.In("itemid", itms); srequest.Filter(exp1); }
                // Finds the product's items that were not saved in this run; these are the
                // deletion candidates.
                var delItems = await _itemManager.GetItemsByProductIdAsync(srequest, defaultPKValue);
                if(delItems.Result.Count > 0)
                {
                    var itmids=delItems.Result.Select(x=>x.ItemId).ToList();
                    var _orderManager = DependencyConfig.Resolve<IOrderManager>();
                    var _invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
                    var _dcManager = DependencyConfig.Resolve<IDcManager>();
                    
                    // References are checked in the order DCs, orders, invoices. The first kind
                    // that matches returns an error naming one item, and nothing is deleted.
                    srequest.Filter(Exp.In(DcItem.Property.ItemId.ToString(), itmids));
                    var dcitems = await _dcManager.GetDcItemsAsync(srequest, 0,0);
                    if(dcitems.Result.Count > 0)return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "You can not delete,Dcs generated for this item " + dcitems.Result.Select(x=>x.ItemName).FirstOrDefault());

                    srequest.Filter(Exp.In(Galmelio.Transact.Orders.Infos.OrderItem.Property.ItemId.ToString(), itmids));
                    var orderitems = await _orderManager.GetOrderItemsAsync (srequest, 0, 0);
                    if (orderitems.Result.Count > 0) return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "You can not delete,Order generated for this item " + orderitems.Result.Select(x=>x.ItemName).FirstOrDefault());

                    srequest.Filter(Exp.In(Galmelio.Transact.Invoices.Infos.InvoiceItem.Property.ItemId.ToString(), itmids));
                    var invoiiceitems = await _invoiceManager.GetInvoiceItemsAsync (srequest, 0);
                    if (invoiiceitems.Result.Count > 0) return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "You can not delete,Invoice generated for this item " + invoiiceitems.Result.Select(x=>x.ItemName).FirstOrDefault());
                    // The ids are longs read back from the item query and are joined into an IN
                    // list. Item rows are deleted first, then tag items and group-wise tags keyed
                    // by refid.
                    string delete = $"delete from galmeliotransact_items where itemid in ({string.Join(",", itmids)})";
                    await BaseManager._dbContext.ExecuteAsync(GetConnection(srequest), delete, Unibase.Data.Enums.InstructionType.Sql);
                    delete = $"delete from UnibaseCmn_TagItems where refid in ({string.Join(",", itmids)})";
                    await BaseManager._dbContext.ExecuteAsync(GetConnection(srequest), delete, Unibase.Data.Enums.InstructionType.Sql);
                    delete = $"delete from unibasecmn_groupwisetags where refid in ({string.Join(",", itmids)})";
                    await BaseManager._dbContext.ExecuteAsync(GetConnection(srequest), delete, Unibase.Data.Enums.InstructionType.Sql);
                }
            }

            // The response carries the request object as submitted and the product's primary key.
            FormActionResponse returnresponse = new FormActionResponse();
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponse);
        }
    }
}
