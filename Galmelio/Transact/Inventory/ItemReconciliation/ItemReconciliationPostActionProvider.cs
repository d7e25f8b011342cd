/*
 * Runs a follow-up step for an item reconciliation record. It reads the branch, LOB and
 * reconciliation date from the submitted request and loads the LOB record. If the date falls
 * before that record's invoice lock date, the action is refused. Otherwise it calls a stored
 * procedure keyed by the provider's default primary key. A rejected procedure result or a thrown
 * exception becomes an error response; success returns only that key.
 */
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using System;

namespace Galmelio.Transact.Inventory.ItemReconciliation
{
    internal class ItemReconciliationPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Inventory.ItemReconciliationPostActionProvider";
        public string FormActionName => "Item Reconciliation";
        public string Description => "Item Reconciliation Post ActionProvider";
        public UniqueKey UniqueId => Actions.ItemReconciliation;
        public int ActionType => 2;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>(){
            Actions.ItemReconciliation
        };
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
            SelectRequest srequest = SelectRequest.FromRequest(request);
            ILobManager _LobManager = DependencyConfig.Resolve<ILobManager>();

            // The request object must hold a "RequestObj" expando. Branchid, lobid and recdate are
            // read from it by key, so a missing entry throws before the guarded call.
            IDictionary<string, object> dictObj = obj;
            long ItemRecId = (long)(defaultPKValue);
            ExpandoObject obj1 = (dynamic)dictObj["RequestObj"];
            IDictionary<string, object> req = obj1;
            long BranchId = Convert.ToInt64(req["branchid"].ToString());

            long LoBId = Convert.ToInt64(req["lobid"].ToString());

            var LobInfo = await _LobManager.GetLobAsync(srequest, LoBId);
            DateTime recdate = Convert.ToDateTime(req["recdate"].ToString());
            // A minimum or year-1901 date counts as unset and becomes the current UTC time. For
            // example, 1901-01-01 is checked against the lock date as now.
            if (recdate == DateTime.MinValue || recdate.Year == 1901) { recdate = DateTime.UtcNow; }
            // When no LOB record is found, the lock check is skipped entirely.
            if (LobInfo.Result != null) { 
                DateTime? LockDate = LobInfo.Result.InvoiceLockDate; 
                // The lock applies only when a non-minimum lock date exists. A date strictly
                // earlier than it is rejected with code "1"; an equal date passes.
                if (LockDate!=null && LockDate != DateTime.MinValue && recdate < LockDate)
            	{
                	return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Reconcil Locked ");
            	}
            }

            List<Parameter> parameters = new List<Parameter>();
            string procedure = "sp_InsertItemsRecsDetails";
            parameters.Add(new Parameter("p_branchid", BranchId));
            parameters.Add(new Parameter("p_itemrecid", ItemRecId));
            parameters.Add(new Parameter("p_lobid", LoBId));
            // Only the procedure call is guarded. An error status and an exception both return
            // code "417" with their message.
            try
            {
                var result = await BaseManager._repository.ExecuteProcedureAsync(request, procedure, parameters);
                if (result.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", result.Message.ToString());
                }

            }
            catch (Exception ex)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", ex.Message.ToString());
            }
            FormActionResponse returnresponse = new FormActionResponse();   
            returnresponse.Obj = null;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("417", returnresponse);
        }
    }
}
