/*
 * Saves the raw materials and operations of a work order through a form action. It reads
 * "RequestObj" and "DocParameters" from the provider's request object and takes the order id,
 * installed app id and version guid from the orders doc parameters. It then parses the
 * "WorkOrderItems" JSON and requires at least one raw-type item and at least one operation. Next
 * it stamps every row with the installed app id and calls the order manager to save items, delete
 * items and save operations, in that order, stopping at the first failure. On success it returns
 * the incoming object with the default primary key value.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Orders.Requests;
using Unibase.Core;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Enums;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Orders.ActionProviders
{
    public class WorkOrderItemsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Orders.WorkOrderItemsActionProvider";

        public string FormActionName => "WorkOrderItems";

        public string Description => "WorkOrderItems ActionProvider";

        /// <summary>
        /// Ties this provider to the Actions.WorkOrderItems key.
        /// </summary>
        public UniqueKey UniqueId => Actions.WorkOrderItems;

        /// <summary>
        /// The enum is exposed as its integer value.
        /// </summary>
        public int ActionType => (int)FormActionTypes.FormAction;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            var _orderManager = DependencyConfig.Resolve<IOrderManager>();
            var _itemManager = DependencyConfig.Resolve<IItemManager>();

            IDictionary<string, object> dictObj = obj;
            // Throws KeyNotFoundException if "RequestObj" is absent, or InvalidCastException if it
            // is not an ExpandoObject.
            var req = (ExpandoObject)dictObj["RequestObj"];


            var srequest = SelectRequest.FromRequest(request);
            IDictionary<string, object> req1 = req;
            // A direct cast, so any other type stored under "DocParameters" throws.
            var docParameters = (List<Unibase.Platform.Forms.Requests.DocParameter>)dictObj["DocParameters"];
            // The order id, installed app id and version guid all come from the
            // "galmeliotransact_orders" doc parameters. If that entry is missing, Find returns
            // null and the lookups below throw.
            var workOrderDocParams = docParameters.Find(x => x.DocType == "galmeliotransact_orders");
            string data = "";
            long orderId = 0;
            long branchId = 0;
            long InstalledAppId = 0;
            string VersionGuid = "";
            List<OrderItem> rawMaterials = new List<OrderItem>();
            List<WorkOrderOperation> operations = new List<WorkOrderOperation>();
            object pkid = 0;
            object workorderparameters = new Dictionary<string, object>();


            // Convert.ToInt64 turns a null parameter value into 0, so a null order id is passed on
            // as 0 without an error.
            orderId = Convert.ToInt64(workOrderDocParams.Parameters["orderid"]);
            InstalledAppId = Convert.ToInt64(workOrderDocParams.Parameters["installedappid"]);
            // A null version guid throws NullReferenceException here, before any saving starts.
            VersionGuid = workOrderDocParams.Parameters["versionguid"].ToString();
            // Without a "WorkOrderItems" key, nothing is validated or saved and the method still
            // returns success.
            if (req1.ContainsKey("WorkOrderItems"))
            {
                data = req1["WorkOrderItems"].ToString();
                var Mainresult = JsonHelper.DeserializeJson<List<ExpandoObject>>(data);
                // Only the first element of the array is used. An empty array makes this index
                // throw ArgumentOutOfRangeException.
                IDictionary<string, object> result = Mainresult[0];
                // Both nested values are turned back into text with ToString and deserialized a
                // second time into typed lists.
                rawMaterials = JsonHelper.DeserializeJson<List<OrderItem>>(result["RawMaterials"].ToString());
                operations = JsonHelper.DeserializeJson<List<WorkOrderOperation>>(result["Operations"].ToString());
                // Only raw-type items count toward this rule. For example, two items of other
                // types and none of type Raw give this error, even though the list is not empty.
                if (rawMaterials.FindAll(x => x.ItemTypeId == (int)OrderItemType.Raw).Count == 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("500", "RawMaterial is mandatory"); ;
                }

                if (operations.Count == 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("500", "Operation is mandatory");
                }

                // The Raw check above ensures the list is non-empty, so this branch always runs
                // when execution reaches it.
                if (rawMaterials.Count > 0)
                {
                    rawMaterials.ForEach(x => { x.InstalledAppId = InstalledAppId; });
                    var RawMaterialsInfo = await _orderManager.SaveWorkOrderItemsAsync(request, rawMaterials, orderId);
                    if (RawMaterialsInfo.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("500", RawMaterialsInfo.Message);
                    }

                    // Runs only if the save succeeded, and gets the same list and order id as the
                    // save.
                    var RawMaterials_del = await _orderManager.DeleteWorkOrderItemsAsync(request, rawMaterials, orderId);
                    if (RawMaterials_del.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("500", RawMaterials_del.Message);
                    }
                }
                // The empty check above ensures this branch always runs at this point.
                if (operations.Count > 0)
                {
                    operations.ForEach(x => { x.InstalledAppId = InstalledAppId; });
                    // Unlike the item calls, the operations save also receives the version guid.
                    var OperationsInfo = await _orderManager.SaveWorkOrderOperationsAsync(request, operations, orderId, VersionGuid);
                    if (OperationsInfo.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("500", OperationsInfo.Message);
                    }
                }
            }
            // The response carries the original outer object, not the parsed rows, with
            // defaultPKValue as the key.
            var formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }

        /// <summary>
        /// Each read returns a new empty list.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();
    }
}
