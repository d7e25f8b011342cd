/*
 * Handles a form action for work order operations. It reads the order id from the request's
 * DocParameters and loads that order. When tasks already exist that reference the order's version
 * guid, it asks the order manager to save work order operation tasks. The request object is handed
 * back unchanged with the default primary key, and only a failed task save turns the result into
 * an error.
 */
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Unibase.Dependency;
using Unibase.Platform.Communications.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using System;
using System.Threading.Tasks;
using Unibase.Platform.Series;
using Unibase.Platform.Forms.Managers;
using System.Text.Json;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Infos;
using System.Collections.Generic;
using Galmelio.CRM.Contacts.Managers;
using System.Dynamic;
using static Galmelio.Transact.Actions;

namespace Galmelio.Transact.Orders.ActionProviders
{
    public class WorkOrderAutoTaskActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Orders.WorkOrderAutoTaskActionProvider";
        public string FormActionName => "WorkOrderAutoTask";

        public string Description => "WorkOrderAutoTask ActionProvider";

        public UniqueKey UniqueId => WorkOrderOperations;
        public int ActionType => 2;
        /// <summary>
        /// A missing order, or an order with no existing tasks, skips task saving and still returns
        /// success.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            var _orderManager = DependencyConfig.Resolve<IOrderManager>();
            var _taskManager = DependencyConfig.Resolve<ITaskManager>();
            // The request object is read as a dictionary so its DocParameters entry can be fetched
            // by key; the same object is later returned as Obj.
            IDictionary<string, object> dictObj = obj;
            var srequest = SelectRequest.FromRequest(request);

            // The request object must carry a "DocParameters" list containing an entry of DocType
            // "galmeliotransact_workorderoperations" with an "orderid" parameter; if the entry is
            // missing, Find returns null and the next line throws.
            List<DocParameter> docParameters = (dynamic)dictObj["DocParameters"];
            DocParameter workOrderOprDocParams = docParameters.Find(x => x.DocType == "galmeliotransact_workorderoperations");
            dynamic workorderparameters = new Dictionary<string, object>();
            // Convert.ToInt64 accepts the parameter whether it arrives as a number or as a numeric
            // string; a non-numeric value throws.
            var orderId = Convert.ToInt64(workOrderOprDocParams.Parameters["orderid"]);


            // Code to create auto task
            var orderInfo = await _orderManager.GetOrderAsync(srequest, orderId);
            if(orderInfo.Result != null)
            {

                // Tasks are looked up by the order's version guid in string form, which ties the
                // check to this order version.
                SelectResponse<List<Unibase.Platform.Communications.Infos.Task>> tasksInfo = await _taskManager.GetTasksByRefGuidAsync(srequest, orderInfo.Result.VersionGuid.ToString());
                if(tasksInfo.Result.Count > 0)
                {
                    // The final true is passed to the order manager as given; a failure is
                    // reported with code "500" and the manager's message.
                    var workOrderOperationTask_res = await _orderManager.SaveWorkOrderOperationsTaskAsync(request,orderInfo.Result.OrderId, orderInfo.Result.VersionGuid, true);
                    if(workOrderOperationTask_res.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("500", workOrderOperationTask_res.Message);
                    }
                }
                // End of code to create auto task
            }

            // The caller gets back its own request object and the default primary key value,
            // unchanged by this action.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);

        }
        /// <summary>
        /// No apps are listed; each read returns a new, empty list.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();

    }

}
