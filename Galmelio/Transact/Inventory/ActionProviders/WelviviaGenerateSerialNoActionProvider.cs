/*
 * Queues serial-number generation for a saved DC record as a background task and answers at once
 * with a notice, but only when the record's parameters carry a dctypeid of 1. Execute and
 * ExecuteAsync follow the same path. Each reads the "DocParameters" list from the request object
 * and finds the galmeliotransact_dcs entry. It takes the ship-to address id and DC type from that
 * entry, then hands GenerateSerialNo or GenerateSerialNoAsync to the reminder manager's task
 * runner. Those two methods call the DC manager to do the actual generation.
 */
using Galmelio.Transact.Inventory.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Apps.Managers;
using Unibase.Dependency;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using Unibase.Platform.Apps;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.ObjectPool;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Reminders.Managers;
using Unibase.Platform.Reminders.Requests;

namespace Galmelio.Transact.Inventory.ActionProviders
{
    public class WelviviaGenerateSerialNoActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Inventory.WelviviaGenerateSerialNoActionProvider";
        public string FormActionName => "WelviviaGenerateSerialNumbers";
        public string Description => "WelviviaGenerateSerialNumbers";
        public int ActionType => 2;
        public UniqueKey UniqueId => Actions.WelviviaGenerateSerialNo;

        /// <summary>
        /// Builds a new list on every read, holding the same key as UniqueId.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>
        {
           Actions.WelviviaGenerateSerialNo
        };

        /// <summary>
        /// Field initializers resolve these managers once per provider instance; only _dcManager is
        /// used by the methods shown.
        /// </summary>
        private IDcManager _dcManager = DependencyConfig.Resolve<IDcManager>();
        private IItemManager _itemManager = DependencyConfig.Resolve<IItemManager>();
        private ISeriesManager _seriesManager = DependencyConfig.Resolve<SeriesManager>();
        private IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
        private IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
        /// <summary>
        /// The ref defaultPKValue is read but never changed, and a value of 0 means there is no
        /// saved record, so nothing is queued. IdValue and docParametersList are ignored, and the
        /// document parameters are read from obj instead.
        /// </summary>
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            var srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            var controlResult = new ActionResponse<ExpandoObject>();
            if (defaultPKValue != 0)
            {
                var dictObj = (IDictionary<string, dynamic>)obj;

                // obj must hold a "DocParameters" entry; the dynamic value is converted to a list
                // of DocParameter at runtime.
                List<DocParameter> docParameters = dictObj["DocParameters"];

                dynamic parameters = "";
                long BranchId = 0;
                int DctypeId = 0;
                // Find returns the first matching entry or null, so only one DC entry is used.
                var dcinfo = docParameters.Find(x => x.DocType == "galmeliotransact_dcs");
                if (dcinfo != null)
                {
                    // Both keys must be present, because the casts run through dynamic conversion
                    // and fail at runtime on a missing or incompatible value.
                    parameters = (IDictionary<string, object>)dcinfo.Parameters;
                    BranchId = (long)parameters["shiptoaddressid"];
                    DctypeId = (int)parameters["dctypeid"];

                    // Any other DC type falls through to the empty response, so no work is queued.
                    if (DctypeId == 1)
                    {

                        IReminderManager _reminderManager = DependencyConfig.Resolve<IReminderManager>();

                        // The background request carries only the caller's identity, not
                        // request.Transaction.
                        var arequest = new ActionRequest()
                        {
                            Identity = request.Identity
                        };
                        // A local copy is captured by the lambda, since a ref parameter cannot be
                        // captured.
                        var dcid = defaultPKValue;
                        long InstalledAppId = 0;

                        // The runner's return value is not read, so the success message below is
                        // sent whatever happens to the task.
                        _reminderManager.RunUnibaseTask<ActionResponse<ExpandoObject>>(
                             arequest,
                             "Serial Number Genaration",
                             () => GenerateSerialNo(arequest, BranchId, dcid),
                             true, InstalledAppId);
                        return ActionResponse<ExpandoObject>.CreateSuccessResponse("You will get notification once serial numbers generated");

                    }

                }
            }


            // Reached when the key is 0, no DC entry exists, or the DC type is not 1. The response
            // is returned with nothing set on it.
            return controlResult;
        }
        /// <summary>
        /// This is the callback the task runner invokes. It returns the same notice text no matter
        /// what BravetoGenerateSerialNos did.
        /// </summary>
        public ActionResponse<ExpandoObject> GenerateSerialNo(ActionRequest request, long BranchId, long DcId)
        {
            _dcManager.BravetoGenerateSerialNos(request, BranchId, DcId);
             return ActionResponse<ExpandoObject>.CreateSuccessResponse("You will get notification once serial numbers generated");
        }

        /// <summary>
        /// Mirrors Execute, but takes its inputs from providerObject and wraps the outcome in a
        /// FormActionResponse that echoes the record key.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            var srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            var controlResult = new ActionResponse<ExpandoObject>();
            if (defaultPKValue != 0)
            {
                var dictObj = (IDictionary<string, dynamic>)obj;

                List<DocParameter> docParameters = dictObj["DocParameters"];

                dynamic parameters = "";
                long BranchId = 0;
                int DctypeId = 0;
                // Only the first entry of type galmeliotransact_dcs is used; without one, nothing
                // is queued.
                var dcinfo = docParameters.Find(x => x.DocType == "galmeliotransact_dcs");
                if (dcinfo!=null)
                {
                    parameters = (IDictionary<string, object>)dcinfo.Parameters;
                    BranchId = (long)parameters["shiptoaddressid"];
                    DctypeId = (int)parameters["dctypeid"];

                    if (DctypeId == 1)
                    {

                        IReminderManager _reminderManager = DependencyConfig.Resolve<IReminderManager>();

                        var arequest = new ActionRequest()
                        {
                            Identity = request.Identity
                        };
                        var dcid = defaultPKValue;
                        long InstalledAppId = 0;

                        // The type argument is a Task, so the lambda hands the runner the pending
                        // generation task.
                        await _reminderManager.RunUnibaseTaskAsync<Task<ActionResponse<ExpandoObject>>>(
                             arequest,
                             "Serial Number Genaration",
                             async () => await GenerateSerialNoAsync(arequest, BranchId, dcid),
                             true,InstalledAppId);
                        // When work is queued, the response carries no object, only the record's
                        // key.
                        FormActionResponse returnresponse = new FormActionResponse();
                        returnresponse.Obj = null;
                        returnresponse.PkValue = defaultPKValue;
                        return ActionResponse<FormActionResponse>.CreateSuccessResponse("You will get notification once serial numbers generated", returnresponse);

                    }

                }
            }
            // The skipped case also reports success, but with an empty message. A caller can tell
            // it apart from the queued case only by the text.
            FormActionResponse response = new FormActionResponse();
            response.Obj = null;
            response.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("", response);
        }

        /// <summary>
        /// This is the async counterpart of GenerateSerialNo. It returns the notice text only after
        /// the DC manager's task completes.
        /// </summary>
        public async Task<ActionResponse<ExpandoObject>> GenerateSerialNoAsync(ActionRequest request, long BranchId, long DcId)
        {
            await _dcManager.BravetoGenerateSerialNosAsync(request, BranchId, DcId);

            return ActionResponse<ExpandoObject>.CreateSuccessResponse("You will get notification once serial numbers generated");
        }
    }
}
