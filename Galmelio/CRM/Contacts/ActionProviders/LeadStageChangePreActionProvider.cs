/*
 * Blocks a lead from changing stage while no manager is assigned to it. OnChangingAsync loads the
 * lead by its version GUID through the lead manager. It fails with code "4" when ManagerId is 0.
 * The other three handlers have no logic and return null.
 */
using Galmelio.CRM.Leads.Managers;
using System;
using System.Threading.Tasks;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common.Managers;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Platform.Forms.Requests;
using Unibase.Dependency;
using Unibase.Platform.Keys;
namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class LeadStageChangePreActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "LeadStageChange";

        public string Description => "Unassigned Lead cannot move to further stage until lead is mapped to concern person";

        public UniqueKey UniqueId => Actions.LeadStageChange;

        public int ActionType => (int)UniqueEventType.PreActionProvider;

        /// <summary>
        /// Synchronous hook with no logic; the manager check lives only in OnChangingAsync.
        /// </summary>
        public ActionResponse OnChanging(ActionRequest request, string Versionguid, long OldId, long NewId)
        {
            return null;
        }

        async Task<ActionResponse> IDocPropertyActionProvider.OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            string Versionguid = obj.Versionguid;
            ILeadManager _leadManager = DependencyConfig.Resolve<ILeadManager>();
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var leadinfo = await _leadManager.GetLeadByVersionGuidAsync(srequest, obj.Versionguid);
            // Result is read without a null check, so the version GUID must resolve to an existing
            // lead.
            var managerid = leadinfo.Result.ManagerId;
            // A ManagerId of 0 means no manager is mapped; any other id lets the stage change go
            // ahead.
            if (managerid == 0)
            {
                return ActionResponse.CreateErrorResponse("4", "Lead not assigned to concern person");
            }
            return ActionResponse.CreateSuccessResponse("Success");
        }

        public ActionResponse OnChanged(ActionRequest request, string Versionguid, long OldId, long NewId)
        {
            return null;
        }

        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            // Nothing happens after the change; the zero delay only makes the method await
            // something.
            await Task.Delay(0);
            return null;
        }
    }
}
