/*
 * Saves each requested work order operation as a row in the work order operations table, with
 * planned and actual windows running from the current UTC time for the operation's time allowance.
 * Rows are written one at a time through the repository, and the first failed save ends the method
 * with an error response. After the loop, the first request's flag decides whether the order's
 * task save runs as a follow-up step.
 */
#nullable enable
using Galmelio.Transact.Orders.Infos;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using Unibase.Helpers.NumberHelper;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        #region ActionResponse
        #region WorkOrderOperation
        /// <summary>
        /// Returns an error response with code "1" and the failing step's message, or a success
        /// response whose data is null.
        /// </summary>
        private async Task<ActionResponse<List<WorkOrderOperation>>> AddWorkOrderOperationsTaskAsync(ActionRequest request, long OrderId, string OrderVersionGuid, List<Requests.WorkOrderOperation> obj)
        {
            for (int i = 0; i < obj.Count; i++)
            {
                dynamic dataDict = new Dictionary<string, dynamic>();
                var allowance = Convert.ToInt64(obj[i].Time);
                var timeUnit = obj[i].TimeUnit;
                var date = DateTime.UtcNow;
                var newDate = DateTime.UtcNow;
                // Any unit other than "days" or "hrs", including null, counts as minutes; for
                // example Time 90 with unit "mins" gives an end date 90 minutes after now.
                if (timeUnit == "days")
                {
                    newDate = newDate.AddDays(allowance);
                }
                else if(timeUnit == "hrs")
                {
                    newDate = newDate.AddHours(allowance);
                }
                else
                {
                    newDate = newDate.AddMinutes(allowance);
                }
                dataDict.Add("operationid", obj[i].OperationId);
                dataDict.Add("orderid", OrderId);
                dataDict.Add("workstation", obj[i].WorkStation);
                dataDict.Add("resourceid", obj[i].ResourceId);
                dataDict.Add("time", obj[i].Time);
                dataDict.Add("timeunit", obj[i].TimeUnit);
                dataDict.Add("cost", obj[i].Cost);
                // New and updated rows alike are written with status 0 and a fresh version GUID.
                dataDict.Add("statusid", 0);
                dataDict.Add("versionguid", Guid.NewGuid().ToString());
                dataDict.Add("installedappid", obj[i].InstalledAppId);
                dataDict.Add("parentoperationids", obj[i].ParentOperationIds);
                dataDict.Add("operationindex", obj[i].OperationIndex);
                dataDict.Add("workorderoperationid", obj[i].WorkOrderOperationId);
                dataDict.Add("startdate", date);
                dataDict.Add("enddate", newDate);
                // Actual dates, time and cost start out equal to the planned values.
                dataDict.Add("actualstartdate", date);
                dataDict.Add("actualenddate", newDate);
                dataDict.Add("actualtime", obj[i].Time);
                dataDict.Add("actualtimeunit", obj[i].TimeUnit);
                dataDict.Add("actualcost", obj[i].Cost);
                var isNewEntity = true;
                var workOrderOperationId = 0L;
                // A positive id marks an existing row to update by that key; zero or less inserts
                // a new row whose key the identity column assigns.
                if (obj[i].WorkOrderOperationId > 0)
                {
                    isNewEntity = false;
                    workOrderOperationId = obj[i].WorkOrderOperationId;
                }
                var entityOpt = new EntityOptions
                {
                    IsIdentity = true,
                    IsNewEntity = isNewEntity,
                    TableName = "galmeliotransact_workorderoperations",
                    PkColumn = "workorderoperationid",
                    IsExcludeFromAudit = false,
                    Id = workOrderOperationId
                };
                var r = await _repository.SaveAsync(request, entityOpt, dataDict);
                // Rows saved earlier in the loop are not undone by this method when a later save
                // fails.
                if (r.Status == ResponseStatus.Error)
                {
                    return ActionResponse<List<WorkOrderOperation>>.CreateErrorResponse("1", r.Message);
                }
            }
            if(obj.Count > 0)
            {
                // Only the first request's flag is read, and an empty list skips the follow-up
                // entirely.
                if (obj[0].IsSaveWorkOrderTask)
                {
                    var operationTask = await SaveWorkOrderOperationsTaskAsync(request, OrderId, OrderVersionGuid, false);
                    if (operationTask.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<List<WorkOrderOperation>>.CreateErrorResponse("1", operationTask.Message);
                    }
                }
            }
            return ActionResponse<List<WorkOrderOperation>>.CreateSuccessResponse("Operations Saved Successfully", null);
        }
        #endregion
        #endregion
    }
}
#pragma warning restore CS0105
