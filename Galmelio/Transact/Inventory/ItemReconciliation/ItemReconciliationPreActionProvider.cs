/*
 * Checks and fills in an item reconciliation entry before the form acts on it. It reads itemid,
 * price and itemrecid from the submitted object and looks up the reconciliation header for that
 * id. It then looks up the detail for that item and rejects the request if that detail is already
 * reconciled. Otherwise it copies the existing detail id onto the object and, when the price is
 * zero, takes the first entry from the latest prices for the header's LobId. The object, possibly
 * modified, is returned with the default primary key in a success response.
 */
using System;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using System.Collections.Generic;
using Galmelio.Transact.PriceLists.Managers;
using Unibase.Dependency;
using Unibase.Data.Expressions;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using System.Dynamic;
using System.Collections;

namespace Galmelio.Transact.Inventory.ItemReconciliation
{
    class ItemReconciliationPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Inventory.ItemReconciliationPreActionProvider";
        public string FormActionName => "Item Reconciliation Pre Action Provider";
        public string Description => "Item Reconciliation Pre ActionProvider";
        public UniqueKey UniqueId => Actions.ItemReconciliationPreAction;

        public int ActionType => 1;

        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey> { Actions.ItemReconciliationPreAction }; } }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var parentObj = providerObject.RequestObject;
            var pkValue = providerObject.DefaultPKValue;
            var fieldRequest = SelectRequest.FromRequest(request);

            IDictionary<string, dynamic> obj = parentObj;
            // Each value is turned to text and then parsed, so numeric or string input both work,
            // while text that is not a number throws a FormatException.
            var itemId = Convert.ToInt64(Convert.ToString(obj["itemid"]));
            var price = Convert.ToDecimal(Convert.ToString(obj["price"]));
            long itemRecDetailId = Convert.ToInt64(Convert.ToString(obj["itemrecid"]));

            var _itemManager = DependencyConfig.Resolve<IItemManager>();
            // This filter stays on fieldRequest, which is passed again to the detail and price
            // lookups below.
            fieldRequest.Filter(Exp.Eq(ItemReconcilation.Property.ItemRecId.ToString(), itemRecDetailId));

            var itemReconcilationDetails =await _itemManager.GetItemReconcilationAsync(fieldRequest, "");

            // With no header found, the object is returned unchanged.
            if (itemReconcilationDetails.Result != null)
            {
                var itemReconDetails = await _itemManager.GetItemRecDetailsAsync(fieldRequest, itemReconcilationDetails.Result.ItemRecId, itemId);
                if (itemReconDetails.Result.Count > 0)
                {
                    // Only the first matching detail is checked.
                    var item = itemReconDetails.Result[0];
                    if (item.IsReconcil)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Item Already Exists");
                    }
                    else
                    {
                        obj["itemrecdetailid"] = item.ItemRecDetailId;
                    }
                }

                // A zero price is replaced: with a first list entry of 12.50, the object leaves
                // with price 12.50, while a non-zero price is kept as sent.
                if (price == 0)
                {
                    var _priceListManagger = DependencyConfig.Resolve<IPriceListManager>();
                    var itemPriceListDetails = await _priceListManagger.GetLatestPricesAsync(fieldRequest, itemId.ToString(), itemReconcilationDetails.Result.LobId, 0, 2);
                    if (itemPriceListDetails.Result.Count > 0)
                    {
                        obj["price"] = itemPriceListDetails.Result[0].ListPrice;
                    }
                }
            }

            var response = new FormActionResponse();
            // The cast uses as, so Obj is null if the request object is not an ExpandoObject.
            response.Obj = parentObj as ExpandoObject;
            response.PkValue = pkValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess",response);
        }
    }
}
