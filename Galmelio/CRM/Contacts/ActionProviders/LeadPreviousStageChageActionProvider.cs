/*
 * Guards moves of a lead between stages by comparing the status behind the old and new stage
 * before the change is applied. OnChangingAsync loads both stages through the stage manager and
 * rejects two kinds of move, each with error code "4". OnChangedAsync does nothing after the
 * change and returns null.
 */
using Galmelio.CRM.Leads.Enums;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Leads.Managers;
using Galmelio.CRM.Contacts.Infos;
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
using Unibase.Platform.Forms.Requests;
using Unibase.Dependency;
using Unibase.Platform.Keys;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class LeadPreviousStageChageActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "LeadPreviousStageChange";

        public string Description => "Confirmed Stage Cannot Be Moved To Previous Stages";

        public UniqueKey UniqueId => Actions.LeadPreviousStageChange;

        public int ActionType => (int)UniqueEventType.PreActionProvider;


        async Task<ActionResponse> IDocPropertyActionProvider.OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            // Nothing happens after the change; the awaited zero delay only keeps the method
            // asynchronous.
            await Task.Delay(0);
            return null;
        }

        async Task<ActionResponse> IDocPropertyActionProvider.OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            string Versionguid = obj.Versionguid;
            long OldId = obj.OldId;
            long NewId = obj.NewId;
            ILeadManager _leadManager = DependencyConfig.Resolve<ILeadManager>();
            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // Both results are read through Result without a null check, so OldId and NewId are
            // expected to name existing stages.
            var newStageInfo = await stageManager.GetStageAsync(srequest, NewId);
            var oldStageInfo = await stageManager.GetStageAsync(srequest, OldId);
            var leadinfo = await _leadManager.GetLeadByVersionGuidAsync(srequest, obj.Versionguid);
            var newRefStatusId = newStageInfo.Result.RefStatusId;
            // Once a lead is in a ConvertedtoCustomer stage, the only allowed target is a
            // ClosedUnwon stage. Moving from it to a ClosedUnwon stage passes this test, and any
            // other target fails.
            if (oldStageInfo.Result.RefStatusId == (int)LeadStage.ConvertedtoCustomer && newStageInfo.Result.RefStatusId != (int)LeadStage.ClosedUnwon)
            {
                return ActionResponse.CreateErrorResponse("4", "Confirmed Stage Cannot Be Moved To Previous Stages");
            }
           
            // A target with RefStatusId 3 is accepted only when the lead comes from a stage with
            // RefStatusId 4. Every other route into 3 is redirected to the confirm button.
            if (newRefStatusId==3 && oldStageInfo.Result.RefStatusId != 4)
            { 
                return ActionResponse.CreateErrorResponse("4", "To Convert Lead : Please Click On Confirm Button");
            }
            return ActionResponse.CreateSuccessResponse("Success");
        }
    }
}
