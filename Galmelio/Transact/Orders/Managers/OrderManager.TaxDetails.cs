/*
 * Turns an item and an amount into a tax breakdown. The item manager supplies the item's tax
 * group, the tax manager splits the amount across that group's taxes, and the first four tax
 * amounts are copied into an ItemTaxDetails.
 */
using System;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Taxes.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Orders.Managers
{
    partial class OrderManager
    {
        /// <summary>
        /// The taxes of the item's tax group on the amount (exclusive of tax, today's rates); an item
        /// without a tax group gives no details.
        /// </summary>
        public async Task<SelectResponse<ItemTaxDetails>> GetTaxDetailsAsync(ActionRequest request, long ItemId, decimal Amount)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var item = await DependencyConfig.Resolve<IItemManager>().GetItemAsync(srequest, ItemId);
            if (item.Result == null || item.Result.TaxGroupId == 0)
                return new SelectResponse<ItemTaxDetails> { Result = null };
            // The taxes are worked out for quantity 1, tax-exclusive, at today's date and for
            // branch 0. A fresh SelectRequest is built here because the tax lookups call Filter on
            // the request they are given.
            var taxes = await DependencyConfig.Resolve<ITaxManager>().GetTaxAmountAsync(SelectRequest.FromRequest(request), item.Result.TaxGroupId, Amount, 1, false, false, DateTime.Now, 0);
            ItemTaxDetails details = new ItemTaxDetails { TaxGroupId = item.Result.TaxGroupId };
            if (taxes.Result != null)
            {
                // Taxes arrive ordered by DisplayIndex, so TaxAmount1 holds the tax with the
                // lowest DisplayIndex; a fifth or later tax is left out.
                if (taxes.Result.Count > 0) details.TaxAmount1 = taxes.Result[0].TaxAmount;
                if (taxes.Result.Count > 1) details.TaxAmount2 = taxes.Result[1].TaxAmount;
                if (taxes.Result.Count > 2) details.TaxAmount3 = taxes.Result[2].TaxAmount;
                if (taxes.Result.Count > 3) details.TaxAmount4 = taxes.Result[3].TaxAmount;
            }
            return new SelectResponse<ItemTaxDetails> { Result = details };
        }
    }
}
