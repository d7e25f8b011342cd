/*
 * Runs the work order operations form action: it finds the order named in the request, asks the
 * order manager to save that order's work order operations, and returns the submitted form data.
 * The order manager is resolved from the dependency container on each call rather than injected.
 * The saved outcome decides only between an error and a success reply.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Dependency;
using Galmelio.Transact.Orders.Managers;

namespace Galmelio.Transact.Orders.ActionProviders
{
    public class WorkOrderOperationsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.Transact.Providers.ActionProviders.Orders.WorkOrderOperationsActionProvider"; }
        }
        public string FormActionName
        {
            get { return "WorkOrderOperations"; }
        }
        public string Description
        {
            get { return "WorkOrderOperations ActionProvider"; }
        }
        public UniqueKey UniqueId
        {
            get
            {
                return Actions.WorkOrderOperations;
            }
        }
        public int ActionType
        {
            get
            {
                return 2;
            }
        }
        /// <summary>
        /// The order id is read from the request object's "DocParameters" entry, not from the
        /// provider object's IdValue or DocParametersList.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<Unibase.Platform.Forms.Requests.DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            var _orderManager = DependencyConfig.Resolve<IOrderManager>();
            var dictObj = (IDictionary<string, dynamic>)obj;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            List<Unibase.Platform.Forms.Requests.DocParameter> docParameters = dictObj["DocParameters"];
            // Only the doc parameter entry with this DocType is used, and its "orderid" parameter
            // is converted to a long.
            Unibase.Platform.Forms.Requests.DocParameter workOrderOprDocParams = docParameters.Find(x => x.DocType == "galmeliotransact_workorderoperations");

            long orderId = Convert.ToInt64(workOrderOprDocParams.Parameters["orderid"]);
            var orderInfo = await _orderManager.GetOrderAsync(srequest, orderId);
            // If no order is found, nothing is saved and the action still returns success.
            if (orderInfo.Result != null)
            {
                // The OrderId and VersionGuid passed here both come from the loaded order record.
                var workOrderOperationTask_res = await _orderManager.SaveWorkOrderOperationsTaskAsync(request, orderInfo.Result.OrderId, orderInfo.Result.VersionGuid, true);
                if (workOrderOperationTask_res.Status == ResponseStatus.Failed)
                {
                    // A failed save stops the action here with error code "500" and the manager's
                    // message.
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("500", workOrderOperationTask_res.Message);
                }
            }
            FormActionResponse formAction_res = new FormActionResponse();
            // The reply carries back the incoming request object and the provider's default
            // primary key value.
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // A new empty list is built on every read of this property.
                List<UniqueKey> appliedAppsList = new List<UniqueKey>();
                return appliedAppsList;
            }
        }
    }
}
