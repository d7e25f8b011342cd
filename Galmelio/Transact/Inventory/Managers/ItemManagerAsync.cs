/*
 * Part of the item manager that seeds the fixed inventory types, stores warranty and mileage
 * options as per-item name/value setting rows, and reads item settings and stock reconciliation
 * data. The warranty and mileage save methods turn one request object into several setting rows
 * and pass each one to SaveItemSettingAsync. SaveItemSettingAsync looks the row up by item and
 * setting name to choose between insert and update. Writes run inside a RequestTransaction and
 * commit only when it reports StartedLocal. The reconciliation readers filter detail rows by
 * reconciliation and item, either through the repository list helpers or through a hand-built
 * grouped SQL query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Unibase.Data.Schema;
using Unibase.Core.Helpers;
using JsonHelper = Unibase.Core.Helpers.JsonHelper;
using Type = System.Type;
using Microsoft.AspNetCore.Http;
using System.Security.Policy;
using System.Net.Http;
using System.Text.Json;
using Galmelio.Transact.Inventory.Entities;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact;
using System.Data;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Exp = Unibase.Data.Expressions.Exp;
using System.Web;
using Unibase.Data.Enums;
using Item = Galmelio.Transact.Inventory.Infos.Item;
using ItemWarranty = Galmelio.Transact.Inventory.Requests.ItemWarranty;
namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class ItemManager : BaseManager, IItemManager
    {
        #region InventoryTypes
        /// <summary>
        /// Upserts the four inventory types (ids 1 to 4, named from the InventoryType enum) so
        /// repeated calls leave one row per id instead of failing on rows that already exist.
        /// </summary>
        [ActionMethod(ApiName = "refreshinventory", AppName = "transact", Description = "to refresh inventorytypes", UniqueName = "galmelio_apps_transact_managers_refreshinventorytypes", MethodName = "refreshinventorytype", ModuleName = "items", PackageName = "galmelio")]
        public async Task<ActionResponse> RefreshInventoryTypeAsync(ActionRequest request)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                // The lookup request shares the transaction just begun, so existence checks see
                // rows saved earlier in this loop.
                SelectRequest srequest = new SelectRequest(request.Transaction)
                {
                    Identity = request.Identity
                };

                List<InventoryTypeEntity> InventoryEntity = new List<InventoryTypeEntity>
                {
                           new InventoryTypeEntity{InventoryTypeId = 1,InventoryTypeName=Enums.InventoryType.Transaction.ToString(),__IsNewEntity=true},
                       new InventoryTypeEntity{InventoryTypeId = 2,InventoryTypeName=Enums.InventoryType.Service.ToString(),__IsNewEntity=true},
                       new InventoryTypeEntity{InventoryTypeId = 3,InventoryTypeName=Enums.InventoryType.Lease.ToString(),__IsNewEntity=true},
                       new InventoryTypeEntity{InventoryTypeId = 4,InventoryTypeName=Enums.InventoryType.Fixed.ToString(),__IsNewEntity=true},
                };

                // Event logging is switched off while the seed rows are written and switched back
                // on after the commit.
                request.DisableEventLog = true;

                foreach (var InventoryType in InventoryEntity)
                {
                    // srequest is reused on every pass; GetInventoryTypeAsync sets its filter to a
                    // single id condition rather than adding to the old one, so each pass matches
                    // only the current id.
                    var inventorytypeinfo = await GetInventoryTypeAsync(srequest, InventoryType.InventoryTypeId);

                    if (inventorytypeinfo.Result == null)
                    {
                        // No row yet: __Id 0 with __IsNewEntity makes SaveAsync insert.
                        InventoryType.__IsNewEntity = true;
                        InventoryType.__Id = 0;
                    }
                    else
                    {
                        // Row exists: __Id is set to the type id, so SaveAsync updates it; for
                        // example, if id 2 is found, Service is saved as an update of row 2.
                        InventoryType.__IsNewEntity = false;
                        InventoryType.__Id = InventoryType.InventoryTypeId;
                    }

                    var result = await _repository.SaveAsync<InventoryTypeEntity>(request, InventoryType);
                }
                //transaction commit
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();

                request.DisableEventLog = false;

                return ActionResponse.CreateSuccessResponse("Inventory Types Refreshed Successfully");
            } // The using block disposes of the transaction automatically
        }
        public async Task<SelectResponse<Infos.InventoryType>> GetInventoryTypeAsync(SelectRequest request, long InventoryTypeId)
        {

            // Unlike the other lookups here, this filter is not combined with any filter already
            // on the request.
            Exp exp = Exp.Eq(Infos.InventoryType.Property.InventoryTypeId.ToString(), InventoryTypeId);
            request.Filter(exp);
            return await base.GetSingleAsync<Infos.InventoryType>(request);
        }
        #endregion

        #region ItemWarranty
        /// <summary>
        /// Each warranty field becomes its own ItemSettings row under a fixed setting name, with
        /// the value stored as text.
        /// </summary>
        [ActionMethod(ApiName = "saveitemwarranty", AppName = "transact", Description = "saveitemwarranty",
            UniqueName = "galmelio_transact_items_saveitemwarranty", MethodName = "saveitemwarranty", ModuleName = "items", PackageName = "galmelio")]
        public async Task<ActionResponse<Item>> SaveItemWarrantyAsync(ActionRequest arequest, ItemWarranty obj)
        {
            List<Requests.ItemSettings> Settinglist = new List<Requests.ItemSettings>();
            // The has-warranty flag is always written; the other fields are added only when their
            // text is non-empty.
            Requests.ItemSettings Info = new Requests.ItemSettings()
            {
                ItemSettingId = obj.ItemSettingId,
                ItemId = obj.ItemId,
                SettingName = "GalmelioTransact_Items_Warranty_HasWarranty",
                SettingValue = obj.Warranty_HasWarranty.ToString()
            };
            Settinglist.Add(Info);
            // The check runs on the value's string form, so the duration number row is added only
            // when that text is non-empty.
            if (!string.IsNullOrEmpty(obj.Warranty_Duration_Number.ToString()))
            {
                Info = new Requests.ItemSettings()
                {
                    ItemSettingId = obj.ItemSettingId,
                    ItemId = obj.ItemId,
                    SettingName = "GalmelioTransact_Items_Warranty_Duration_Number",
                    SettingValue = obj.Warranty_Duration_Number.ToString()
                };
                Settinglist.Add(Info);
            }
            if (!string.IsNullOrEmpty(obj.Warranty_Duration_Tenure))
            {
                Info = new Requests.ItemSettings()
                {
                    ItemSettingId = obj.ItemSettingId,
                    ItemId = obj.ItemId,
                    SettingName = "GalmelioTransact_Items_Warranty_Duration_Tenure",
                    SettingValue = obj.Warranty_Duration_Tenure
                };
                Settinglist.Add(Info);
            }
            // This row's setting name has no GalmelioTransact_Items prefix, so it is stored and
            // found under the shorter name as written.
            if (!string.IsNullOrEmpty(obj.Warranty_AppliedFrom))
            {
                Info = new Requests.ItemSettings()
                {
                    ItemSettingId = obj.ItemSettingId,
                    ItemId = obj.ItemId,
                    SettingName = "Warranty_AppliedFrom",
                    SettingValue = obj.Warranty_AppliedFrom.ToString()
                };
                Settinglist.Add(Info);
            }
            if (!string.IsNullOrEmpty(obj.WarrantyProvider))
            {
                Info = new Requests.ItemSettings()
                {
                    ItemSettingId = obj.ItemSettingId,
                    ItemId = obj.ItemId,
                    SettingName = "GalmelioTransact_Items_Warranty_Provider",
                    SettingValue = obj.WarrantyProvider
                };
                Settinglist.Add(Info);
            }
            // Rows are saved one at a time; every row carries the same ItemSettingId, but
            // SaveItemSettingAsync ignores it and matches on ItemId plus SettingName, so each
            // setting name is updated or inserted on its own.
            foreach (var item in Settinglist)
            {
                // The per-row responses are discarded; the method returns its success message
                // after the loop.
                var rt = await SaveItemSettingAsync(arequest, item);
            }
            return ActionResponse<Item>.CreateSuccessResponse("Warranty Setting Saved Successfully");
        }
        #endregion ItemWarranty

        #region ItemMileage
        /// <summary>
        /// Same pattern as the warranty save: the has-mileage flag is always written and each other
        /// field adds a row only when its string form is non-empty.
        /// </summary>
        public async Task<ActionResponse<Item>> SaveMileageAsync(ActionRequest arequest, Mileage obj)
        {
            List<Requests.ItemSettings> Settinglist = new List<Requests.ItemSettings>();
            Requests.ItemSettings Info = new Requests.ItemSettings()
            {
                ItemId = obj.ItemId,
                ItemSettingId = obj.ItemSettingId,
                SettingName = "GalmelioTransact_Items_Milage_HasMilage",
                SettingValue = obj.Milage_HasMilage.ToString()
            };
            Settinglist.Add(Info);
            if (!string.IsNullOrEmpty(obj.Milage_Recommended_Number.ToString()))
            {
                Info = new Requests.ItemSettings()
                {
                    ItemId = obj.ItemId,
                    ItemSettingId = obj.ItemSettingId,
                    SettingName = "GalmelioTransact_Items_Milage_Recommended_Number",
                    SettingValue = obj.Milage_Recommended_Number.ToString()
                };
                Settinglist.Add(Info);
            }
            if (!string.IsNullOrEmpty(obj.Milage_Duration_Number.ToString()))
            {
                Info = new Requests.ItemSettings()
                {
                    ItemId = obj.ItemId,
                    ItemSettingId = obj.ItemSettingId,
                    SettingName = "GalmelioTransact_Items_Milage_Duration_Number",
                    SettingValue = obj.Milage_Duration_Number.ToString()
                };
                Settinglist.Add(Info);
            }
            if (!string.IsNullOrEmpty(obj.Milage_Duration_Tenure))
            {
                Info = new Requests.ItemSettings()
                {
                    ItemId = obj.ItemId,
                    ItemSettingId = obj.ItemSettingId,
                    SettingName = "GalmelioTransact_Items_Milage_Duration_Tenure",
                    SettingValue = obj.Milage_Duration_Tenure.ToString()
                };
                Settinglist.Add(Info);
            }
            // Each row goes through SaveItemSettingAsync separately, so each setting name is
            // inserted or updated independently.
            foreach (var item in Settinglist)
            {
                var rt = await SaveItemSettingAsync(arequest, item);
            }
            return ActionResponse<Item>.CreateSuccessResponse("Milegae Setting Saved Successfully");
        }
        #endregion ItemMileage

        #region ItemSettings
        /// <summary>
        /// Upserts one setting row keyed by ItemId and SettingName; obj.ItemSettingId is not used,
        /// so an existing row for that pair is updated rather than duplicated.
        /// </summary>
        public async Task<ActionResponse<Infos.ItemSettings>> SaveItemSettingAsync(ActionRequest request, Requests.ItemSettings obj)
        {
            // The lookup request is built from the caller's current transaction before
            // BeginTransactionAsync runs.
            SelectRequest rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

            //to get itemsettings
            var SettingInfo = await GetItemSettingsAsync(rrequest, obj.ItemId, obj.SettingName);
            ItemSettingEntity entity;
            // requestTransaction
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                // A null Result from the lookup means no row exists for this item and setting
                // name, so a new entity is created.
                if (SettingInfo.Result == null)
                {
                    //create new
                    entity = new ItemSettingEntity() { __IsNewEntity = true };
                }
                else
                {
                    //update
                    entity = await _repository.GetAsync<ItemSettingEntity>(rrequest, SettingInfo.Result.ItemSettingId);
                    // __Id must match the loaded row's key so SaveAsync updates it instead of
                    // inserting.
                    entity.__Id = SettingInfo.Result.ItemSettingId;
                    entity.__IsNewEntity = false;
                }
                // Name, value and item id are copied onto the entity for both paths, so an update
                // overwrites all three.
                entity.SettingName = obj.SettingName;
                entity.SettingValue = obj.SettingValue;
                entity.ItemId = obj.ItemId;

                var result = await _repository.SaveAsync<ItemSettingEntity>(request, entity);

                // Commits only when this call started the transaction, which lets
                // SaveItemWarrantyAsync and SaveMileageAsync run it once per row under an outer
                // transaction.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<Infos.ItemSettings>.CreateSuccessResponse("Item Setting Saved Successfully");
            }
        }
        /// <summary>
        /// Filters on ItemId alone, so the list holds every setting row of the item, including
        /// mileage rows, not only warranty ones.
        /// </summary>
        public async Task<SelectResponse<List<Infos.ItemSettings>>> GetItemWarrantyAsync(SelectRequest request, long itemid)
        {
            request.Filter(Exp.Eq(Infos.ItemSettings.Property.ItemId.ToString(), itemid));
            return await this.GetListAsync<Infos.ItemSettings>(request);
        }
        #endregion

        public async Task<SelectResponse<Infos.ItemSettings>> GetItemSettingsAsync(SelectRequest request, long ItemId, string SettingName)
        {
            // Starts from any filter already on the request and narrows it by item and setting
            // name.
            Exp exp = request.Filter();
            exp &= Exp.Eq(Infos.ItemSettings.Property.ItemId.ToString(), ItemId);
            exp &= Exp.Eq(Infos.ItemSettings.Property.SettingName.ToString(), SettingName);
            request.Filter(exp);
            return await base.GetSingleAsync<Infos.ItemSettings>(request);
        }

        /// <summary>
        /// Returns a single detail row for the item with the given reconciled flag, on top of the
        /// request's existing filter.
        /// </summary>
        public async Task<SelectResponse<ItemReconcilationDetails>> GetReconciliationDetailsAsync(SelectRequest request, long ItemId, bool IsReconcil)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(ItemReconcilationDetails.Property.ItemId.ToString(), ItemId);
            exp &= Exp.Eq(ItemReconcilationDetails.Property.IsReconcil.ToString(), IsReconcil);
            request.Filter(exp);
            return await base.GetSingleAsync<ItemReconcilationDetails>(request);
        }

        public async Task<SelectResponse<ItemReconcilation>> GetItemReconcilationAsync(SelectRequest request, string VersionGuid)
        {
            Exp exp = request.Filter();
            // An empty VersionGuid adds no condition, so the single row comes from the request's
            // existing filter alone.
            if (!string.IsNullOrEmpty(VersionGuid)) exp &= Exp.Eq(ItemReconcilation.Property.VersionGuid.ToString(), VersionGuid);
            request.Filter(exp);
            return await base.GetSingleAsync<ItemReconcilation>(request);
        }

        /// <summary>
        /// Runs a grouped SQL query over reconciled detail rows joined to their reconciliation
        /// header and returns one row per ItemId, avalqty and price group with summed phylqty and
        /// PhyDmgQty.
        /// </summary>
        public async Task<SelectResponse<List<ItemReconcilationDetails>>> GetItemReconcilationDetailsAsync(SelectRequest request, long ItemRecId)
        {
            SelectResponse<List<ItemReconcilationDetails>> InfoList = new SelectResponse<List<ItemReconcilationDetails>>();

            List<string> groupcolumnList = new List<string>();
            groupcolumnList.Add("ItemId");
            groupcolumnList.Add("avalqty");
            groupcolumnList.Add("price");

            Exp exp = request.Filter();
            // Only detail rows of this reconciliation whose IsReconcil flag is true take part.
            exp &= Exp.Eq("rec.ItemRecId", ItemRecId);
            exp &= Exp.Eq("recd.IsReconcil", true);
          
            // Price is returned as uprice; for example, two reconciled rows for item 7 with
            // avalqty 10, price 5 and phylqty 4 and 6 collapse into one row with phylqty 10.
            var select = new Select("galmeliotransact_itemsrecsdetails recd")
                         .InnerJoin("galmeliotransact_itemsrecs rec", Exp.EqColumns("recd.itemrecid", "rec.itemrecid"))
                         .Columns("avalqty", "itemid","price as uprice")
                         .SelectSum("phylqty", "phylqty")
                         .SelectSum("PhyDmgQty", "PhyDmgQty")
                         .GroupBy(groupcolumnList.ToArray())
                         .Where(exp);
              
            // The generated SQL text is handed to GetJsonAsync through SelectOptions with an empty
            // table name, so that query is run rather than a table read.
            string Sql = select.ToString();

            // Parameters are supplied with the query under names that match the two filter
            // columns.
            List<Parameter> Param = new List<Parameter>();
            Param.Add(new Parameter("@rec.ItemRecId", ItemRecId));
            Param.Add(new Parameter("@recd.IsReconcil", true));

            // Results come back ordered by itemid ascending, which is also the default sort in the
            // options.
            request.SortBy(new SortList
            {
                new Sort("itemid", SortOrder.Ascending)
            });

            SelectOptions options = new SelectOptions()
            {
                DefaultSort = "itemid",
                Parameters = Param,
                Query = Sql.ToString(),
                __TableName = "",
            };

            var ItemsList_Json = await base.GetJsonAsync(request, "", options);
            // When the JSON payload is empty, Result is never assigned and the response carries no
            // list.
            if (ItemsList_Json.Result.Data != "")
            {
                List<ItemReconcilationDetails> ItemL_Json = JsonHelper.DeserializeJson<List<ItemReconcilationDetails>>(ItemsList_Json.Result.Data);
                InfoList.Result = new List<ItemReconcilationDetails>();
                InfoList.Result.AddRange(ItemL_Json);
            }

            return InfoList;
        }

        /// <summary>
        /// Returns one synthetic detail whose PhylQty is the total over every detail row for this
        /// reconciliation and item; no other fields are set.
        /// </summary>
        [SelectMethod(ApiName = "GetItemReconcilationDetails", AppName = "transact", Description = "Get PhyQty",
            UniqueName = "unibase_transact_items_GetPhyQty", MethodName = "GetItemReconcilationDetails",
            ModuleName = "items", PackageName = "galmelio", ParamName1 = "itemrecid", ParamName2 = "itemid")]
        public async Task<SelectResponse<ItemReconcilationDetails>> GetItemReconcilationDetailsAsync(SelectRequest request, long ItemRecId, long ItemId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(ItemReconcilationDetails.Property.ItemRecId.ToString(), ItemRecId);
            exp &= Exp.Eq(ItemReconcilationDetails.Property.ItemId.ToString(), ItemId);
            request.Filter(exp);

            var list = await base.GetListAsync<ItemReconcilationDetails>(request);
            // Sums physical quantity across the matched rows, for example rows with 3 and 5 give
            // 8; with no matching rows the sum is 0.
            var Qty = list.Result.Sum(x => x.PhylQty);
            var info = new ItemReconcilationDetails() { PhylQty = Qty };

            var data = new SelectResponse<ItemReconcilationDetails>() { Result = info };
            return data;
        }

        /// <summary>
        /// Lists the detail rows of a reconciliation, narrowed to one item only when ItemId is
        /// non-zero.
        /// </summary>
        [SelectMethod(ApiName = "GetItemReconcilationDetails", AppName = "transact", Description = "Get ItemRecDetails",
            UniqueName = "unibase_transact_items_GetItemRecDetails", MethodName = "GetItemRecDetails",
            ModuleName = "items", PackageName = "galmelio", ParamName1 = "itemrecid", ParamName2 = "itemid")]
        public async Task<SelectResponse<List<ItemReconcilationDetails>>> GetItemRecDetailsAsync(SelectRequest request, long ItemRecId, long ItemId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(ItemReconcilationDetails.Property.ItemRecId.ToString(), ItemRecId);
            // ItemId 0 skips the item condition and returns every detail row of the
            // reconciliation.
            if (ItemId != 0) exp &= Exp.Eq(ItemReconcilationDetails.Property.ItemId.ToString(), ItemId);
            request.Filter(exp);

            return await base.GetListAsync<ItemReconcilationDetails>(request);
        }
    }
}
