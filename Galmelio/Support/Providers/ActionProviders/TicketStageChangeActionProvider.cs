/*
 * Records or clears a ticket's closure details whenever its stage changes. OnChangedAsync loads
 * the ticket by its version guid and the new stage by NewId. It then reads the new stage's
 * reference status, writing the current user and UTC time into the ticket's closing columns when
 * that status is the closed one and resetting them otherwise. The synchronous and pre-change hooks
 * do no work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Forms.Providers;
using Galmelio.Support;
using Galmelio.Support.Managers;
using Unibase.Platform.Data;
using Galmelio.Support.Infos;
using Unibase.Platform.Keys;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Managers;
using Unibase.Platform.Common.Infos;

namespace Galmelio.Support.Providers.ActionProviders
{
    public class TicketStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        /// <summary>
        /// Status id that marks a stage as closed; it is also the default when the new stage cannot
        /// be loaded, so a missing stage counts as closing the ticket.
        /// </summary>
        private const int ClosedStatusId = 6;

        public string ControllerClass => "Galmelio.Support.Providers.ActionProviders.TicketStageChangeActionProvider";

        public string FormActionName => "TicketStageChange";

        public string Description => "Ticket Stage Change";

        public int ActionType => 2;

        public UniqueKey UniqueId => Actions.TicketStageChange;

        /// <summary>
        /// Reports success without touching data; the closure columns are only written by
        /// OnChangedAsync.
        /// </summary>
        public ActionResponse OnChanged(ActionRequest request, string Versionguid, long OldId, long NewId)
        {
            return ActionResponse.CreateSuccessResponse("Success");
        }

        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            var Versionguid = obj.Versionguid;
            var OldId = obj.OldId;
            var NewId = obj.NewId;           
          
            var manager = DependencyConfig.Resolve<ISupportManager>();
            IStageManager stagemamager = Unibase.Dependency.DependencyConfig.Resolve<IStageManager>();
            ICommonManager commonManager = DependencyConfig.Resolve<ICommonManager>();

            var sRequest = SelectRequest.FromRequest(request);

            var info = await manager.GetTicketByGuidAsync(sRequest, Versionguid.ToString());

            var newstageinfo = await stagemamager.GetStageAsync(sRequest, NewId);
            // For example, a new stage with RefStatusId 6 records the closer, while RefStatusId 3
            // clears the closure fields.
            int stagestatus = ClosedStatusId;
            if (newstageinfo.Result != null)
            {
                stagestatus = newstageinfo.Result.RefStatusId;
            }
         
            if(stagestatus == ClosedStatusId)
            {
                var update = new Update("galmeliosupport_tickets");     
                var Parameter = new Dictionary<string, object>();
                Parameter.Add("closedby", sRequest.Identity.UserId);
                Parameter.Add("closeddate", DateTime.UtcNow);
                // The update needs the ticket lookup to have returned a result, and it only
                // touches the row with that ticket id.
                update.Values(Parameter).Where(Exp.Eq("ticketid", info.Result.TicketId));
                var response = await BaseManager._repository.ExecuteAsync(request, update);
            }
            else if(stagestatus != ClosedStatusId)
            {
                var update = new Update("galmeliosupport_tickets");
                var Parameter = new Dictionary<string, object>();
                // Leaving a closed stage resets closedby to 0 and closeddate to DateTime.MinValue
                // rather than to null.
                Parameter.Add("closedby", 0);
                Parameter.Add("closeddate", DateTime.MinValue);
                update.Values(Parameter).Where(Exp.Eq("ticketid", info.Result.TicketId));
                var response = await BaseManager._repository.ExecuteAsync(request, update);
            }       
          

            // Success is returned whatever the update's response holds.
            return ActionResponse.CreateSuccessResponse("Success");
        }

        /// <summary>
        /// Returns null and so performs no check before the change.
        /// </summary>
        public ActionResponse OnChanging(ActionRequest request, string Versionguid, long OldId, long NewId)
        {
            return null;
        }

        public Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            return null;
        }
    }
}
