/*
 * Builds point-of-sale offer entries for a cart: the related offers for the cart items are
 * fetched, and each offer becomes a Pos whose item lines carry a sale tax rate and the latest list
 * price. Tax rates are looked up one payout item at a time. Prices are fetched in one call per
 * offer, using a comma-separated id string, and are then matched back to the item lines by ItemId.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Items.Infos;
using Galmelio.Transact.Offers.Managers;
using Galmelio.Transact.Offers.Services;
using Galmelio.Transact.Offers.Infos;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Galmelio.Transact.InventoryHelper;
using Galmelio.Transact.Inventory.Items;
using System;
using Unibase.Helpers;
using Unibase.Platform.Managers;
using Unibase.Services.Invono.Infos;
using Unibase.Helpers.Web;
using Galmelio.Transact.Inventory.Inventory.Infos;
using Galmelio.Transact.FieldSchedules.Services;
using Galmelio.Transact.InternalLists.Managers;
using Galmelio.Transact.InternalLists.Infos;
using Galmelio.Transact.InternalLists.Services;
using Unibase.Platform.Services;
using Galmelio.Transact.Taxes.Managers;
using Galmelio.Transact.Taxes.Services;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Taxes.Infos;
using Galmelio.Transact.Inventory.Import.Infos;
using Galmelio.Transact.InventoryHelper.Offers;
using Galmelio.Transact.PriceLists.Services;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.InventoryHelper.Inventories;
using Galmelio.Transact.PriceLists.Managers;
using Unibase.Platform.Manager;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class ItemManager : BaseManager, IItemManager
    {
        #region Link Offers
        public async Task<ActionResponse<List<Pos>>> GetRelatedOffersAsync(SelectRequest request, List<InventoryCartItem> model)
        {
            var offerManager = DependencyConfig.Resolve<IOfferManager>();
            var taxManager = DependencyConfig.Resolve<ITaxManager>();
            var priceListManager = DependencyConfig.Resolve<IPriceListManager>();
            // The branch id comes from the caller's identity settings and is passed as both branch
            // arguments of the tax lookup.
            var branchId = request.Identity.GetSetting<long>("branchid");
            // The tax and price lookups use this new request, which shares the caller's
            // transaction and identity; the offer lookup uses the original request.
            var selectRequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            // Because offers is dynamic, Result and ItemVolumePayouts are resolved only at run
            // time, so a member that doesn't exist fails only when this runs.
            dynamic offers = await offerManager.GetRelatedOffersbyItemAsync(request, model);
            var priceresponse = offers.Result;
            var result = new List<Pos>();
            // A null offer result skips all lookups and returns an empty list.
            if (priceresponse != null)
            {
                var ItemIds = string.Empty;
                foreach (var item in priceresponse)
                {                 
                    var posHead = new Pos
                    {
                        ItemDetails=new List<PosItem>(),
                        Offer = item
                    };
                    foreach (var posItem in item.ItemVolumePayouts)
                    {
                        // Each payout item gets its own awaited sale tax lookup, and a missing
                        // group or result gives a rate of 0.
                        SelectResponse<TaxGroup> taxRate = await taxManager.GetTaxGroupAsync(selectRequest, InvoiceApplyType.Sale, posItem.ItemId, branchId, branchId, false);
                        var positemValue = new PosItem()
                        {
                            ItemId=posItem.ItemId,
                            UnitPrice=0,
                            TaxRate=taxRate?.Result?.Rate ?? 0                           
                        };
                        
                        // Ids are joined with a trailing comma, so items 12 and 15 give "12,15,".
                        ItemIds += posItem.ItemId.ToString() + ",";
                        posHead.ItemDetails.Add(positemValue);
                    }
                    var prices= await priceListManager.GetLatestPricesAsync(selectRequest, ItemIds, 0, 0);
                    foreach(var price in prices.Result)
                    {
                        // FindIndex returns only the first match, so if the same ItemId appears
                        // twice among the payouts, only the first line receives the price.
                        var index=posHead.ItemDetails.FindIndex(a => a.ItemId == price.ItemId);
                        if (index != -1)
                        {
                            posHead.ItemDetails[index].UnitPrice = price.ListPrice;
                        }
                    }
                    result.Add(posHead);
                }
            }
            return new ActionResponse<List<Pos>>()
            {
                Result = result
            };          
        }
        #endregion
    }
}
