/*
 * Imports a batch of stock rows into item availability records inside one transaction. Each row is
 * a dynamic dictionary with MATERIAL, PLANT and STOCK keys and an optional MRP key. The item is
 * found by SKU and the branch by code, and a row is skipped silently when either lookup returns
 * nothing. An MRP id is then resolved: first from a non-zero MRP value in the row (found or
 * created), then from the first MRP listed for the branch and item, and otherwise by creating a
 * zero MRP. Each row is saved through the single-record overload, and the first failed save ends
 * the batch with an error.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.CRM.Companies.Managers;
using Unibase.Platform.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Security;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : BaseManager_Ext, IDcManager
    {
        public async Task<ActionResponse<ExpandoObject>> SaveItemAvailabilityAsync(IRequest request, List<ExpandoObject> obj)
        {
            var iItemManager = DependencyConfig.Resolve<IItemManager>();
            var priceListManager = DependencyConfig.Resolve<Galmelio.Transact.PriceLists.Managers.IPriceListManager>();
            var _CompanyMgr = DependencyConfig.Resolve<ICompanyManager>();

            // One SelectRequest carrying the caller's transaction and identity is reused for every
            // lookup in the loop.
            var selectRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            // Commit and rollback happen only when StartedLocal is set, meaning this call opened
            // the transaction; otherwise the enclosing owner decides the outcome.
            using (var trans = await request.BeginTransactionAsync(nameof(SaveItemAvailabilityAsync)))
            {
                foreach (IDictionary<string, dynamic> expandoObject in obj)
                {
                    var materialNumber = expandoObject["MATERIAL"].ToString();
                    var plantCode = expandoObject["PLANT"].ToString();
                    // BranchCode holds the STOCK value, which becomes the availability quantity.
                    var BranchCode = expandoObject["STOCK"].ToString();
                    // Zero means no MRP has been resolved yet, which triggers the fallback further
                    // down.
                    long mrpId = 0;
                    var material = await iItemManager.GetItemBySKUAsync(selectRequest, materialNumber);
                    if (material.Result == null)
                        continue;

                    var plant = await _CompanyMgr.GetBranchbyCodeAsync(selectRequest, plantCode);
                    if (plant.Result == null)
                        continue;

                    if (expandoObject.ContainsKey("MRP"))
                    {
                        var mrpValue = expandoObject["MRP"].ToString();
                        // An MRP of "0" skips this branch and falls through to the fallback. Text
                        // that is not a number makes Convert.ToDecimal throw.
                        if (Convert.ToDecimal(mrpValue) != 0)
                        {
                            var mrp = await priceListManager.GetMrpAsync(selectRequest, material.Result.ItemId, Convert.ToDecimal(mrpValue));
                            if (mrp.Result != null)
                            {
                                mrpId = mrp.Result.MrpId;
                            }
                            //creating mrp
                            else
                            {
                                var newMrp = new Galmelio.Transact.PriceLists.Requests.MRP();
                                newMrp.MrpId = 0;
                                newMrp.Mrp = Convert.ToDecimal(mrpValue);
                                newMrp.ItemId = material.Result.ItemId;
                                newMrp.FromDate = DateTime.UtcNow;
                                // The validity window is just under a day; for example, FromDate
                                // 10:00:00 UTC gives ToDate 09:59:59 UTC the next day.
                                newMrp.ToDate = DateTime.UtcNow.AddDays(1).AddSeconds(-1);
                                newMrp.StatusId = 1;
                                var result = await priceListManager.SaveMrpAsync(request, newMrp);
                                mrpId = result.Result.MrpId;
                            }
                        }
                    }

                    if (mrpId == 0)
                    {
                        // Used when the row had no MRP, a zero MRP, or a non-zero MRP that could
                        // not be resolved. It takes the first returned entry if there is one.
                        var mrps = await priceListManager.GetMrpsAsync(selectRequest, plant.Result.BranchId, 0, 1, material.Result.ItemId);
                        if (mrps.Result.Count > 0)
                        {
                            mrpId = mrps.Result[0].MrpId;
                        }
                        else
                        {
                            // With no MRP on record, a placeholder with value 0 is created so that
                            // the availability always gets a non-zero MrpId.
                            var mrp = new Galmelio.Transact.PriceLists.Requests.MRP();
                            mrp.MrpId = 0;
                            mrp.Mrp = 0;
                            mrp.ItemId = material.Result.ItemId;
                            mrp.FromDate = DateTime.UtcNow;
                            mrp.ToDate = DateTime.UtcNow.AddDays(1).AddSeconds(-1);
                            mrp.StatusId = 1;
                            var result = await priceListManager.SaveMrpAsync(request, mrp);
                            mrpId = result.Result.MrpId;
                        }
                    }

                    var availability = await GetItemAvailabilitybybranchidAsync(selectRequest, material.Result.ItemId, plant.Result.BranchId);
                    var itemAvailability = new Requests.ItemAvailability();
                    // Reusing the existing id makes the save target the current record for this
                    // item and branch; 0 is used when there is none.
                    itemAvailability.ItemAvailabilityId = availability.Result != null ? availability.Result.ItemAvailabilityId : 0;
                    itemAvailability.ItemId = material.Result.ItemId;
                    itemAvailability.Quantity = Convert.ToDecimal(BranchCode);
                    itemAvailability.BranchId = plant.Result.BranchId;
                    // This uses local time, while the MRP dates above use UTC.
                    itemAvailability.OldLastUpdatedDate = DateTime.Now;
                    itemAvailability.IsmanualsecData = false;
                    itemAvailability.MrpId = mrpId;
                    itemAvailability.IsClaim = false;

                    // This calls the overload taking a single ItemAvailability, not this method
                    // recursively.
                    var savingResult = await SaveItemAvailabilityAsync(request, itemAvailability);
                    if (savingResult.Status != ResponseStatus.Success)
                    {
                        if (trans.StartedLocal) await request.RollbackTransactionAsync(nameof(SaveItemAvailabilityAsync));
                        // Writes from earlier rows are undone here only if this call started the
                        // transaction.
                        return ActionResponse<ExpandoObject>.CreateErrorResponse("417", savingResult.Message);
                    }
                }

                if (trans.StartedLocal)
                    await request.CommitTransactionAsync(nameof(SaveItemAvailabilityAsync));
            }

            // Success is also returned when the list is empty or every row was skipped.
            return ActionResponse<ExpandoObject>.CreateSuccessResponse("Success", null);
        }
    }
}
