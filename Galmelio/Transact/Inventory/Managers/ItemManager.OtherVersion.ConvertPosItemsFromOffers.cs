/*
 * Builds point-of-sale lines from the item rows of an offer plan. A price list id is picked once,
 * either from context settings or from the offer manager. Each row loaded for the plan then
 * becomes a PosItem, whose tax group comes either from a lookup by item id or from the row itself.
 * When the price list id is positive, the list's price values are scanned for the first entry
 * whose JSON Keywords name the line's ItemId or AlternateItemId, and that entry's RSPPrice
 * replaces the row rate. Each line is wrapped in a Pos and returned in one response.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Items.Infos;
using Galmelio.Transact.Offers.Managers;
using Galmelio.Transact.Offers.Requests;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.Taxes.Infos;
using Galmelio.Transact.Taxes.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Inventory.Managers;

/// <summary>
/// Represents the manager class for items in the inventory.
/// </summary>
internal partial class ItemManager : BaseManager, IItemManager
{
    /// <summary>
    /// Converts the pos items from offers.
    /// </summary>
    /// <param name="request">The action request.</param>
    /// <param name="model">The model containing the plan ID.</param>
    /// <returns>The list of converted pos items.</returns>
    public async Task<ActionResponse<List<Pos>>> ConvertPosItemsFromOffers(ActionRequest request, RelatedPlans model)
    {
        var offerManager = GetDependency<IOfferManager>();
        var taxManager = GetDependency<ITaxManager>();
        var priceListManager = GetDependency<IPriceListManager>();
        var priceListId = 0L;
        // The settings price list is used only when the context has a positive contact id, the
        // DefaultPriceList option converts to a string, and the model has a price list code; any
        // other case falls back to the offer manager's contact list code.
        if (Context.ContactId > 0 && Convert.ToString(Context.Parameters.MiscOptions?.GetValueOrDefault("DefaultPriceList")) is string defPriceList && model.PriceListCode != null)
            priceListId = Convert.ToInt64(Context.Settings.GetValueOrDefault("Offers.PriceListId")).LongDefault();
        else
            priceListId = offerManager.GetContactListPriceListCode();
        var response = new ActionResponse<List<Pos>>();
        var selectRequest = new SelectRequest(SystemModules.Offers.Id, model.PlanId);
        // Rows come from the ITB_Offers table for the plan id, with 3000 passed as given; a null
        // or empty result adds no lines.
        var childItems = await GetItems(selectRequest, Tables.Model("ITB_Offers"), 3000);
        if (childItems?.Count > 0)
        {
            foreach (dynamic plan in childItems)
            {
                // Price starts as the row rate and may be replaced below. Cost converts CostPrice
                // to decimal and then to a whole number, which rounds to nearest with ties to
                // even, so 12.5 becomes 12 and 13.5 becomes 14.
                var posItem = new PosItem()
                {
                    ItemId = plan.ItemId,
                    Quantity = plan.Quantity,
                    DiscountAmount = plan.DiscountAmount,
                    DiscountTypeId = plan.DiscountTypeId,
                    TaxApply = plan.ApplyTax,
                    TermsId = plan.TermId,
                    PriceListsId = priceListId,
                    AlternateItemId = plan.AlternateItemId,
                    UOMId = plan.UOMId,
                    Price = plan.Rate,
                    Cost =  Convert.ToInt64(Convert.ToDecimal((object)plan.CostPrice)),
                    IsShowItemName = false
                };
                // A null or false ApplyTax takes the else branch; when the lookup finds no tax
                // group, TaxGroupsId keeps its default.
                if (plan.ApplyTax == true)
                {
                    SelectResponse<TaxGroup> taxRes = await taxManager.GetTaxGroupByEntitySourceId(plan.ItemId.ToString());
                    if (taxRes?.Entity != null)
                        posItem.TaxGroupsId = taxRes.Entity.Id;
                }
                else
                {
                    posItem.TaxGroupsId = plan.TaxGroupsId;
                }
                
                if (priceListId > 0)
                {
                    // The price values are requested again for every row, all for the same list.
                    var priceValues = await priceListManager.SearchPriceValues(new SelectRequest(SystemModules.PriceLists.Id, priceListId));
                    foreach (var pw in priceValues?.Entity ?? new List<PriceValue>())
                    {
                        if (string.IsNullOrEmpty(pw.Keywords))
                            continue;
                        JsonElement jsonElement;
                        try 
                        {    
                            jsonElement = JsonSerializer.Deserialize<JsonElement>(pw.Keywords);
                            // ItemId is checked before AlternateItemId, and break keeps the first
                            // matching entry; for Keywords {"ItemId": 42} and a line with ItemId
                            // 42, Price becomes that entry's RSPPrice.
                            if (jsonElement.TryGetProperty("ItemId", out JsonElement itemIdElement)
                                    && int.Parse(itemIdElement.ToString()) == posItem.ItemId)
                            {
                                posItem.Price = pw.RSPPrice;
                                break;
                            }
                            // Here the AlternateItemId key is compared with the line's AlternateItemId.
                            if (jsonElement.TryGetProperty("AlternateItemId", out JsonElement alternateItemIdElement)
                                    && int.Parse(alternateItemIdElement.ToString()) == posItem.AlternateItemId)
                            {
                                posItem.Price = pw.RSPPrice;
                                break;
                            }
                        }
                        catch (Exception ex) 
                        {
                            // Keywords that fail JSON parsing, or a key that fails int parsing, are
                            // reported, and only that entry is skipped. The scan then moves on to the next price value.
                            Context.Report(ex.Message);
                            continue;
                        }
                   }
                }
                // Lines keep the order of the loaded rows.
                response.Entities.Add(new Pos() { PosItem = posItem });
            }
        }
        return response;
    }
}
