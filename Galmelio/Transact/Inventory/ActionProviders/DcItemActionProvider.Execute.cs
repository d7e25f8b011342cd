/*
 * Saves the line items of a delivery challan (DC) submitted through a form, along with the header
 * fields that belong to them. Header values come from the form's DC document parameters when
 * present; otherwise they come from the stored DC named by the first item. After checking dates
 * and active addresses, it deletes removed items and updates the DC row with stage, branch and
 * template data. It then splits the items: exchange items go onto a newly created
 * counter-direction DC, and the rest are validated against pack sizes and saved on this DC. Last,
 * it may create an invoice from the DC, based on the order settings.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Helpers;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Managers;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.Orders.Managers;
using Unibase.Core.Helpers;

namespace Galmelio.Transact.Inventory.ActionProviders
{
    partial class DcItemActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Reads the request object as a dictionary keyed "DocParameters" and "RequestObj". Work
        /// happens only when the request values hold a "DcItem" JSON list; otherwise it returns
        /// success with a zero primary key. Any failed check or manager call returns an error
        /// response at once, so steps already done stay done.
        /// </summary>
        public async override Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormProviderObject providerObject)
        {
            var reqobj = providerObject.RequestObject;

            var _dbContext = DependencyConfig.Resolve<IDbContext>();

            var _orderManager = DependencyConfig.Resolve<IOrderManager>();
            var _companyManager = DependencyConfig.Resolve<ICompanyManager>();

            // Treating the dynamic request object as a dictionary allows key lookups; missing keys
            // throw rather than returning null.
            IDictionary<string, dynamic> x = reqobj;

            List<DocParameter> docParametersObj = x["DocParameters"];
            ExpandoObject reqObj = x["RequestObj"];

            // Holds an empty string until doc parameters are found, when it becomes the parameter
            // dictionary; later code reads keys from it.
            dynamic parameters = "";
            var primaryKeyColumn = "";
            dynamic pkid = 0;
            var itemsdetails = "";
            List<DcItem> itemlist = new List<DcItem>();
            var flag = false;
            long orderid = 0;
            List<long> deleteditems = new List<long>();
            IDictionary<string, object> requestValues = reqObj;
            var _appManager = DependencyConfig.Resolve<IAppManager>();
            if (requestValues.ContainsKey("DcItem"))
            {
                itemsdetails = requestValues["DcItem"].ToString();
                // The first element supplies the order id and deletion list for the whole batch,
                // so the JSON list needs at least one element.
                itemlist = JsonHelper.DeserializeJson<List<DcItem>>(itemsdetails);
                orderid = itemlist[0].OrderId;
                deleteditems = itemlist[0].DeleteDcItems;

                // Picks the parameters of the DC header document; when absent, the stored DC is
                // read instead, in the else branch below.
                var docpars = docParametersObj.Find(d => d.DocType == "galmeliotransact_dcs");
                var _dcManager = DependencyConfig.Resolve<IDcManager>();
                dynamic Objext = new Dictionary<string, object>();
                int dctypeid = 0;
                long sellFromId = 0;
                long sellToId = 0;
                long buyFromId = 0;
                long buyToId = 0;
                long lobid = 0;
                long installedAppId = 0;
                long BranchId = 0;
                var isNewEntity = false;
                // One select request is reused for every lookup below, so any filters added to it
                // carry into later calls.
                var selectRequest = SelectRequest.FromRequest(request);
                var _stageManager = DependencyConfig.Resolve<IStageManager>();
                if (docpars != null)
                {
                    parameters = (IDictionary<string, object>)docpars.Parameters;
                    primaryKeyColumn = docpars.PrimaryKeyColumn;

                    // The form flags whether the DC header is being created; together with the
                    // draft flag this decides whether a first stage is assigned.
                    isNewEntity = (bool)((IDictionary<string, object>)docpars.Parameters)["__IsNewEntity"];

                    // The key value is turned into a string and converted to the CLR type named by
                    // Pk_DatatypeUniqueKey, so pkid's runtime type follows the form's key
                    // definition.
                    pkid = Convert.ChangeType(((IDictionary<string, object>)docpars.Parameters)[primaryKeyColumn].ToString(), Type.GetType(docpars.Pk_DatatypeUniqueKey));
                    Objext.Add("versionguid", parameters["versionguid"]);
                    Objext.Add("OrderId", orderid);

                    if (isNewEntity && itemlist[0].IsDraft)
                    {
                        var res = await _stageManager.GetFirstStageAsync(selectRequest, (long)parameters["installedappid"], 1);
                        if (res.Result != null)
                        {
                            Objext.Add("stageid", res.Result.StageId);
                        }
                    }
                    var orderres = await _orderManager.GetOrderAsync(selectRequest, orderid);
                    if (orderres.Result != null)
                    {
                        // Both dates are formatted to day, month and year and parsed back, which
                        // drops the time of day; a DC dated the same day as its order but earlier
                        // in that day still passes.
                        if (Convert.ToDateTime(parameters["dcdate"].ToString("dd/MMM/yyyy")) < Convert.ToDateTime(orderres.Result.OrderDate.ToString("dd/MMM/yyyy")))
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Dc Date Must be Greater than or Equals to Order Date");
                        }
                    }
                    // These are unboxing casts, so each value must be boxed as exactly int, long
                    // or bool; a boxed int stored under a long key throws InvalidCastException.
                    dctypeid = (int)parameters["dctypeid"];
                    sellFromId = (long)parameters["shipfromaddressid"];
                    sellToId = (long)parameters["shiptoaddressid"];
                    buyFromId = (long)parameters["billfromaddressid"];
                    buyToId = (long)parameters["billtoaddressid"];
                    lobid = (long)parameters["lobid"];
                    installedAppId = (long)parameters["installedappid"];
                    flag = (bool)parameters["istransfer"];

                    // DC types 1 and 3 check the bill-to and ship-to branches; types 2 and 4 check
                    // bill-from and ship-from in the block below; other types skip both checks.
                    if (dctypeid == 1 || dctypeid == 3)
                    {
                        // Filter is added to the shared request before each lookup, so filters
                        // build up on selectRequest and stay on it for every later call that uses it.
                        selectRequest.Filter(Exp.Eq(Branch.Property.IsActive.ToString(), 1));
                        // A null result under the IsActive filter is taken to mean the branch is
                        // inactive or missing, and the save stops.
                        var res = await _companyManager.GetBranchAsync(selectRequest, buyToId);
                        if (res.Result == null)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "BillTo Address is In-Active");
                        }
                        selectRequest.Filter(Exp.Eq(Branch.Property.IsActive.ToString(), 1));
                        var vres = await _companyManager.GetBranchAsync(selectRequest, sellToId);
                        if (vres.Result == null)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "ShipTo Address is In-Active");
                        }
                    }

                    if (dctypeid == 2 || dctypeid == 4)
                    {
                        selectRequest.Filter(Exp.Eq(Branch.Property.IsActive.ToString(), 1));
                        var res = await _companyManager.GetBranchAsync(selectRequest, buyFromId);
                        if (res.Result == null)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "BillFrom Address is In-Active");
                        }
                        selectRequest.Filter(Exp.Eq(Branch.Property.IsActive.ToString(), 1));
                        var vres = await _companyManager.GetBranchAsync(selectRequest, sellFromId);
                        if (vres.Result == null)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "ShipFrom Address is In-Active");
                        }

                    }
                    //Delete Dc Items
                    if (deleteditems != null)
                    {
                        // Deletions run before any save, one id at a time, and the loop returns on
                        // the first failed deletion without trying later ids.
                        if (deleteditems.Count > 0)
                        {
                            foreach (var item in deleteditems)
                            {
                                var res = await _dcManager.DeleteDcItemAsync(request, item, false);
                                if (res.Status == ResponseStatus.Error)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", res.Message);
                                }
                            }
                        }
                    }
                    // For types 1 and 3 the ship branch is the ship-to address and the ship
                    // address is ship-from; for every other type the two are swapped.
                    if (dctypeid == 1 || dctypeid == 3)
                    {
                        BranchId = sellToId;
                        Objext.Add("shipbranchid", BranchId);
                        Objext.Add("shipaddressid", sellFromId);
                    }
                    else
                    {
                        BranchId = sellFromId;
                        Objext.Add("shipbranchid", BranchId);
                        Objext.Add("shipaddressid", sellToId);
                    }
                }
                else
                {
                    // Without doc parameters, header values are read from the stored DC of the
                    // first item, and no date or address checks run.
                    var res = await _dcManager.GetDcAsync(selectRequest, itemlist[0].DcId);
                    if (res.Result != null)
                    {
                        sellFromId = res.Result.ShipFromAddressId;
                        sellToId = res.Result.ShipToAddressId;
                        buyFromId = res.Result.BillFromAddressId;
                        buyToId = res.Result.BillToAddressId;

                        pkid = itemlist[0].DcId;

                        dctypeid = res.Result.DcTypeId;
                        lobid = res.Result.LobId;
                        flag = res.Result.IsTransfer;
                        Objext.Add("versionguid", res.Result.VersionGuid);
                    }

                    //Delete Dc Items
                    if (deleteditems != null && deleteditems.Count > 0)
                    {
                        foreach (var item in deleteditems)
                        {
                            var delres = await _dcManager.DeleteDcItemAsync(request, item, false);
                            if (delres.Status == ResponseStatus.Error)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", delres.Message);
                            }
                        }
                    }

                    // Only BranchId is set here; shipbranchid and shipaddressid are not added to
                    // the update in this branch.
                    if (dctypeid == 1 || dctypeid == 3)
                        BranchId = sellToId;
                    else
                        BranchId = sellFromId;

                }

                // In the doc-parameter branch the update always holds at least versionguid and
                // OrderId; in the stored-DC branch it is empty unless the DC was found.
                if (Objext.Count > 0)
                {
                    // IsNewEntity is false, so this updates the existing DC row keyed by pkid with
                    // just the fields in Objext.
                    var options = new EntityOptions { IsIdentity = true, IsNewEntity = false, TableName = "galmeliotransact_dcs", PkColumn = "dcid", IsExcludeFromAudit = false, Id = pkid };
                    var saveres = await BaseManager._repository.SaveAsync(request, options, Objext);
                }

                var _templateManager = DependencyConfig.Resolve<ITemplateManager>();
                // Template settings are looked up by line of business and branch; in the stored-DC
                // branch installedAppId stays 0.
                var res1 = await _templateManager.GetTemplateSettingAsync(selectRequest, lobid, BranchId, installedAppId);
                long tempId = 0;
                if (res1.Result != null)
                {
                    tempId = res1.Result.TemplateId;

                    dynamic objex = new Dictionary<string, object>();
                    objex.Add("templateid", tempId);

                    // The template id is written to the same DC row in a separate save that is
                    // excluded from audit.
                    var templateOptions = new EntityOptions { IsIdentity = true, IsNewEntity = false, TableName = "galmeliotransact_dcs", PkColumn = "dcid", IsExcludeFromAudit = true, Id = pkid };
                    var result = await BaseManager._repository.SaveAsync(request, templateOptions, objex);
                }

                // Items flagged ExchangeDC with a real item id go onto a new DC in the opposite
                // direction instead of this one.
                var exchangeitemlist = itemlist.Where(i => i.ExchangeDC && i.ItemId != 0).ToList();
                if (exchangeitemlist.Count > 0)
                {
                    // DcId 0 makes the save create a new DC; shipper and reference fields are
                    // copied from the form parameters, and the dates are set to now.
                    Dc exchangeDc = new Dc
                    {
                        SeriesId = 0,
                        DcId = 0,
                        DcStatusId = 3,
                        OrderId = orderid,
                        ShipperRefNo = (string)parameters["shipperrefno"],
                        ShipperContactPerson = (string)parameters["shippercontactperson"],
                        ShipperContactNo = (string)parameters["shippercontactno"],
                        ShipmentDate = DateTime.UtcNow,
                        ShipmentDueDate = DateTime.UtcNow,
                        LRDate = DateTime.UtcNow,
                        LobId = (long)parameters["lobid"],
                        SalesPersonId = (long)parameters["salespersonid"],
                        CompanyId = (long)parameters["companyid"],
                        IsSplitDc = false,
                        RefNo = (string)parameters["refno"],
                        OrganizationId = (long)parameters["organizationid"],
                        DcDate = DateTime.Now.Date,
                        RefDate = DateTime.Now.Date
                    };
                    // The shipper id is optional in the parameters, so it is copied only when the
                    // key exists.
                    if (parameters.ContainsKey("shipperid"))
                    {
                        exchangeDc.ShipperId = (long)parameters["shipperid"];
                    }
                    // Type 2 becomes 1 and type 1 becomes 2, with ship and bill from/to addresses
                    // swapped; for any other type, no type or addresses are set on the exchange
                    // DC.
                    if (dctypeid == 2)
                    {
                        exchangeDc.DcTypeId = 1;
                        exchangeDc.ShipFromAddressId = sellToId;
                        exchangeDc.ShipToAddressId = sellFromId;
                        exchangeDc.BillFromAddressId = buyToId;
                        exchangeDc.BillToAddressId = buyFromId;
                        exchangeDc.ShipBranchId = sellFromId;
                        exchangeDc.ShipAddressId = sellToId;
                    }
                    else if (dctypeid == 1)
                    {
                        exchangeDc.DcTypeId = 2;
                        exchangeDc.ShipFromAddressId = sellToId;
                        exchangeDc.ShipToAddressId = sellFromId;
                        exchangeDc.BillFromAddressId = buyToId;
                        exchangeDc.BillToAddressId = buyFromId;
                        exchangeDc.ShipBranchId = sellToId;
                        exchangeDc.ShipAddressId = sellFromId;
                    }
                    var dcres = await _dcManager.SaveDcAsync(request, exchangeDc);
                    if (dcres.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", dcres.Message.ToString(), null);
                    }
                    // Only an exchange DC of type 2 has its items allocated by MRP, and that
                    // replaces the item list before saving.
                    if (exchangeDc.DcTypeId == 2)
                    {
                        exchangeitemlist = await _dcManager.AllocateItemsbyMRPAsync(selectRequest, exchangeitemlist, lobid);
                    }
                    foreach (var item in exchangeitemlist)
                    {
                        // Each exchange item is moved onto the new DC; BranchId is the original
                        // ship-from address whatever the direction.
                        item.DcId = dcres.Result.DcId;
                        item.DcTypeId = exchangeDc.DcTypeId;
                        item.BranchId = sellFromId;
                        item.LobId = lobid;
                        var itemres = await _dcManager.SaveDcItemAsync(request, item);
                        if (itemres.Status == ResponseStatus.Error)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", itemres.Message.ToString(), null);
                        }
                    }
                    // Delivered quantities on the order are refreshed after the exchange items are
                    // saved; the non-exchange save below does not do this here.
                    if (orderid != 0)
                    {
                        await _orderManager.Update_DeliveredQtyAsync(request, orderid);
                    }
                }

                // The remaining non-exchange items with a real item id are stamped with this DC's
                // header values before the batch save.
                var dcentityitemlist = itemlist.Where(i => !i.ExchangeDC && i.ItemId != 0).ToList();
                dcentityitemlist.ForEach(i => i.DcTypeId = dctypeid);
                dcentityitemlist.ForEach(i => i.LobId = lobid);
                dcentityitemlist.ForEach(i => i.BranchId = BranchId);
                dcentityitemlist.ForEach(i => i.DcId = pkid);
                dcentityitemlist.ForEach(i => i.OrderId = orderid);
                if (dcentityitemlist.Count > 0)
                {

                    // The DC is read back to get its line-of-business name, which decides whether
                    // the pack checks below run.
                    var res = await _dcManager.GetDcAsync(selectRequest, pkid);

                    // Pack-quantity checks apply only when the lowercased line-of-business name is
                    // "mobil".
                    if (res.Result != null && res.Result.LobName.ToLower() == "mobil")
                    {
                        // Two error lists are kept: loose-quantity errors are reported first, and
                        // piece-limit errors only when there are no loose-quantity errors.
                        List<string> errormsgs = new List<string>();
                        List<string> errmsg = new List<string>();
                        foreach (var item in dcentityitemlist)
                        {
                            var _itemManager = DependencyConfig.Resolve<IItemManager>();
                            var itemres = await _itemManager.GetItemAsync(selectRequest, item.ItemId);
                            if (itemres.Result == null || itemres.Status == ResponseStatus.Error)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Item Not found");
                            }
                            item.PackCount = RoundHelper.AwayFromZero(itemres.Result.PackCount, 2);
                            item.PackSize = RoundHelper.AwayFromZero(itemres.Result.PackSize, 2);
                            if (item.Packs == 0 && item.Pieces == 0 && item.Quantity != 0)
                            {
                                // Example with PackCount 10 and PackSize 2, so 20 units per pack:
                                // Quantity 24 gives 1.2, so 1 pack, and pieces (24−20)/2 = 2,
                                // which is whole and accepted. Quantity 25 gives 1 pack and pieces
                                // 2.5, which is rejected as loose.
                                int pack = (int)RoundHelper.AwayFromZero(item.Quantity / (itemres.Result.PackCount * itemres.Result.PackSize));
                                decimal pieces = RoundHelper.AwayFromZero((item.Quantity - pack * itemres.Result.PackCount * itemres.Result.PackSize) / itemres.Result.PackSize, 2);
                                if (pieces != Math.Floor(pieces))
                                {
                                    string message = "( " + itemres.Result.SKU + " )  - SKU  can't save with loose quantity.";
                                    errormsgs.Add(message); message = null;
                                }
                            }
                            else if (item.Pieces != 0 && item.Pieces != Math.Floor(item.Pieces))
                            {
                                string messag = "( " + itemres.Result.SKU + " )  - SKU  can't save with loose quantity.";
                                errormsgs.Add(messag); messag = null;
                            }
                            // Any nonzero quantity is checked again by the same pack-and-pieces
                            // split, so an item can add the same message twice.
                            if (item.Quantity != 0)
                            {
                                int pack = (int)RoundHelper.AwayFromZero(item.Quantity / (itemres.Result.PackCount * itemres.Result.PackSize));
                                decimal pieces = RoundHelper.AwayFromZero((item.Quantity - pack * itemres.Result.PackCount * itemres.Result.PackSize) / itemres.Result.PackSize, 2);
                                if (pieces != Math.Floor(pieces))
                                {
                                    string message = "( " + itemres.Result.SKU + " )  - SKU  can't save with loose quantity.";
                                    errormsgs.Add(message); message = null;
                                }
                            }
                            // Pieces must stay below PackCount; with PackCount 10, 9 pieces pass
                            // and 10 fail, and the message names PackCount − 1 as the limit.
                            if (item.Pieces >= itemres.Result.PackCount)
                            {
                                string message = "";
                                item.PackCount = RoundHelper.AwayFromZero(itemres.Result.PackCount, 2);
                                item.PackSize = RoundHelper.AwayFromZero(itemres.Result.PackSize, 2);
                                message = "SKU '" + itemres.Result.SKU + "' (PackSize X PackCount = " + itemres.Result.PackSize.ToString() + " X " + itemres.Result.PackCount.ToString() + "), Pieces shouldn't exceed " + (item.PackCount - 1).ToString() + " (i.e., PackCount)";
                                errmsg.Add(message); message = null;
                            }
                        }
                        //Send Error Msges
                        if (errormsgs.Count > 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", string.Join("; <br/>", errormsgs));
                        }

                        if (errmsg.Count > 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", string.Join("; <br/>", errmsg));
                        }

                    }
                    // All non-exchange items are saved in one call through the list overload.
                    var result = await _dcManager.SaveDcItemAsync(request, dcentityitemlist);

                    if (result.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", result.Message.ToString(), null);
                    }
                }

                // An invoice is created automatically only for non-transfer DCs of type 1 or 2,
                // and only when the order's type is not 5 or 6.
                if (!flag)
                {
                    if (dctypeid == 2 || dctypeid == 1)
                    {
                        // With no order, the type stays 1, so the order-type check passes.
                        int ordertypeid = 1;
                        if (orderid != 0)
                        {
                            var ordresponse = await _orderManager.GetOrderAsync(selectRequest, orderid);
                            ordertypeid = ordresponse.Result.OrderTypeId;
                        }
                        if (ordertypeid != 5 && ordertypeid != 6)
                        {
                            var settingNode = "";
                            // Only types 1 and 2 reach here, so type 2 reads the sales-order
                            // setting and type 1 reads the purchase-order setting.
                            if (dctypeid == 2 || dctypeid == 4)
                            {
                                settingNode = "Galmelio_Extension_Transact_Orders_Setting_SalesOrder";
                            }
                            else
                            {
                                settingNode = "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder";

                            }

                            var ordersettingsres = await _orderManager.GetSettingByLobIdAsync(selectRequest, settingNode, lobid, BranchId);
                            if (ordersettingsres.Result != null)
                            {
                                // The invoice is built from the saved DC by its key, and only when
                                // the setting for this line of business and branch has AutoCreate
                                // on.
                                if (ordersettingsres.Result.AutoCreate)
                                {
                                    var invoiceres = await _dcManager.CreateInvoiceFromDCAsync(request, pkid);
                                    if (invoiceres.Status == ResponseStatus.Error)
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", invoiceres.Message.ToString(), null);
                                }
                            }
                        }
                    }
                }
            }

            // The original request object is returned with the DC key, which stays 0 when no
            // DcItem value was sent.
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", new FormActionResponse
            {
                Obj = (object)x as ExpandoObject,
                PkValue = pkid
            });

        }
    }
}
