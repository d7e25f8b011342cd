/*
 * Reacts to a stage change on a service-call document. It loads the service call by version guid,
 * then its ticket and the new stage, and casts the stage's RefStatusId to StageStatus. It then
 * writes status-specific date, status and agent columns to the service call row. For NotStarted
 * and Completed it also moves the ticket, through the stage manager, to the ticket app's Assigned
 * or Completed stage and updates the ticket row. For Assigned, Started, Arrived and Cancelled it
 * hands the ticket to UpdateTicketGroupAsync instead. The synchronous OnChanged and both
 * OnChanging hooks do no work.
 */
using Galmelio.Support.Infos;
using Galmelio.Support.Managers;
using Unibase.Data.Expressions;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using StageStatus = Unibase.Data.StageStatuses;

namespace Galmelio.Support.Providers.ActionProviders;

/// <summary>
/// This can be associate with form action
/// </summary>
public class ServiceCallStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
{
    /// <summary>
    /// Declared with new, these members hide the base class members. Because the class lists
    /// IDocPropertyActionProvider again, calls through that interface map to these versions, while
    /// calls through a base-class reference get the base ones.
    /// </summary>
    public new string ControllerClass => "Galmelio.Support.Providers.ActionProviders.ServiceCallStageChangeActionProvider";
    public new string FormActionName => "ServiceCallStageChange";
    public new string Description => "Service Call Stage Change";
    public new int ActionType => 2;

    public new UniqueKey UniqueId => Actions.ServiceCallStageChange;

    /// <summary>
    /// OnChanged
    /// </summary>
    /// <param name="request">action Request</param>
    /// <param name="Versionguid">request parameter</param>
    /// <param name="OldId">request parameter</param>
    /// <param name="NewId">request parameter</param>
    /// <returns></returns>
    public new ActionResponse OnChanged(ActionRequest request, string Versionguid, long OldId, long NewId) =>
        ActionResponse.CreateSuccessResponse("Success");

    /// <summary>
    /// OnChangedAsync
    /// </summary>
    /// <param name="request">action Request</param>
    /// <param name="obj">DocPropertyActionObj param object</param>
    /// <returns></returns>
    public new async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
    {
        // The version guid identifies the service call; it is passed to the lookup as a string.
        var Versionguid = obj.Versionguid;
        var OldId = obj.OldId;
        var NewId = obj.NewId;

        // Both managers are resolved from the dependency container on every call rather than
        // injected.
        ISupportManager supportmanager = Unibase.Dependency.DependencyConfig.Resolve<ISupportManager>();
        var stagemanager = Unibase.Dependency.DependencyConfig.Resolve<IStageManager>();
        // sRequest carries the caller's identity, which is used for every read and as the
        // ServiceAgentId, AcceptedBy and ClosedBy values written below.
        var sRequest = SelectRequest.FromRequest(request);

        var inforesul = await supportmanager.GetServiceCallByGuidAsync(sRequest, Versionguid.ToString());
        // The service call must exist, because info is dereferenced at once for TicketId with no
        // null check.
        var info = inforesul.Result;

        var ticketinfoRes = await supportmanager.GetTicketAsync(sRequest, info.TicketId);
        var ticketinfo = ticketinfoRes.Result;

        var newstageinfo = await stagemanager.GetStageAsync(sRequest, NewId);
        // If no stage is found for NewId, stagestatus stays null, no branch below matches, and the
        // method returns success without any writes.
        StageStatus? stagestatus = null;

        if (newstageinfo.Result != null)
        {
            // A RefStatusId that is not one of the handled StageStatus values also matches no
            // branch. At most one branch runs, since stagestatus holds a single value.
            stagestatus = (StageStatus)newstageinfo.Result.RefStatusId;
        }

        // NotStarted resets the call: CallDate becomes now, ClosedDate and StartDate become
        // DateTime.MinValue, and the current user becomes the agent.
        if (stagestatus == StageStatus.NotStarted)
        {
            var update = new Unibase.Data.Sql.Update("galmeliosupport_servicecalls");
            var Parameter = new Dictionary<string, object>
                {
                    { Galmelio.Support.Infos.ServiceCall.Property.CallDate.DbColumnName(),DateTime.UtcNow },
                    { Galmelio.Support.Infos.ServiceCall.Property.ClosedDate.DbColumnName(),DateTime.MinValue },
                    { Galmelio.Support.Infos.ServiceCall.Property.StartDate.DbColumnName(),DateTime.MinValue },
                    { Galmelio.Support.Infos.ServiceCall.Property.ServiceCallStatusId.DbColumnName(),(int)StageStatus.NotStarted},
                    { Galmelio.Support.Infos.ServiceCall.Property.ServiceAgentId.DbColumnName(),sRequest.Identity.UserId}
                };
            // The Where clause limits the update to this call's ServiceCallId row; the statement
            // is only built here and runs at the next ExecuteAsync.
            update.Values(Parameter).Where(Exp.Eq(Galmelio.Support.Infos.ServiceCall.Property.ServiceCallId.DbColumnName(), info.ServiceCallId));

            // The execute result is not inspected, so a failed update still leads to the success
            // response.
            var response = await _repository.ExecuteAsync(request, update);

            // Two steps find the ticket's target stage: the Assigned status record for the ticket
            // app key, then the stage with that status name in the ticket's installed app. Both
            // results are dereferenced, so both lookups must return a result.
            var stageid = await stagemanager.GeStageStatusByAppkeyAsync(sRequest, info.TicketAppkeyId, StageStatus.Assigned);
            var stagestatusid = await stagemanager.GetStageByStageStatusAsync(sRequest, info.TicketInstalledappid, stageid.Result.StageStatusName);
            var updateticket = new Unibase.Data.Sql.Update("galmeliosupport_tickets");
            // Marks the ticket accepted by the current user now, and clears the close fields with
            // ClosedBy 0 and ClosedDate MinValue.
            var ticparm = new Dictionary<string, object>
                {
                    { Galmelio.Support.Infos.Ticket.Property.AcceptedBy.DbColumnName(),sRequest.Identity.UserId },
                    { Galmelio.Support.Infos.Ticket.Property.AcceptedDate.DbColumnName(),DateTime.UtcNow},
                    { Galmelio.Support.Infos.Ticket.Property.ClosedBy.DbColumnName(),0 },
                    { Galmelio.Support.Infos.Ticket.Property.ClosedDate.DbColumnName(),DateTime.MinValue},
                    { Galmelio.Support.Infos.Ticket.Property.StageId.DbColumnName(), stagestatusid.Result.StageId }
                };
            updateticket.Values(ticparm).Where(Exp.Eq(Galmelio.Support.Infos.Ticket.Property.TicketId.DbColumnName(), info.TicketId));

            // OldStageId comes from ticketinfo as read before any update, so the stage manager
            // sees the ticket's previous stage.
            var changestage = new Unibase.Platform.Apps.Requests.ChangeStage
            {
                InstalledAppId = ticketinfo.Installedappid,
                VersionGuid = ticketinfo.VersionGuid,
                OldStageId = ticketinfo.StageId,
                StageId = stagestatusid.Result.StageId
            };
            // The stage manager runs the change first; the ticket row update that follows writes
            // the same StageId directly.
            var stagechange = await stagemanager.ChangeStageAsync(request, changestage);

            var resticket = await _repository.ExecuteAsync(request, updateticket);
        }

        // Assigned updates only CallDate, status and agent on the call; the ticket is left to
        // UpdateTicketGroupAsync, which receives info and ticketinfo as loaded before this update.
        if (stagestatus == StageStatus.Assigned)
        {
            var update = new Unibase.Data.Sql.Update("galmeliosupport_servicecalls");
            var Parameter = new Dictionary<string, object>
                {
                    { Galmelio.Support.Infos.ServiceCall.Property.CallDate.DbColumnName(),DateTime.UtcNow },
                    { Galmelio.Support.Infos.ServiceCall.Property.ServiceCallStatusId.DbColumnName(),(int)StageStatus.Assigned},
                    { Galmelio.Support.Infos.ServiceCall.Property.ServiceAgentId.DbColumnName(),sRequest.Identity.UserId}
                };
            update.Values(Parameter).Where(Exp.Eq(Galmelio.Support.Infos.ServiceCall.Property.ServiceCallId.DbColumnName(), info.ServiceCallId));
            var response = await _repository.ExecuteAsync(request, update);
            var restic = await supportmanager.UpdateTicketGroupAsync(request, info, ticketinfo);
        }

        // Started stamps StartDate with the current UTC time instead of CallDate.
        if (stagestatus == StageStatus.Started)
        {
            var update = new Unibase.Data.Sql.Update("galmeliosupport_servicecalls");
            var Parameter = new Dictionary<string, object>
                {
                    { Galmelio.Support.Infos.ServiceCall.Property.StartDate.DbColumnName(),DateTime.UtcNow },
                    { Galmelio.Support.Infos.ServiceCall.Property.ServiceCallStatusId.DbColumnName(),(int)StageStatus.Started},
                    { Galmelio.Support.Infos.ServiceCall.Property.ServiceAgentId.DbColumnName(),sRequest.Identity.UserId}
                };
            update.Values(Parameter).Where(Exp.Eq(Galmelio.Support.Infos.ServiceCall.Property.ServiceCallId.DbColumnName(), info.ServiceCallId));
            var response = await _repository.ExecuteAsync(request, update);
            var restic = await supportmanager.UpdateTicketGroupAsync(request, info, ticketinfo);
        }

        // Arrived stamps ArrivedDate with the current UTC time.
        if (stagestatus == StageStatus.Arrived)
        {
            var update = new Unibase.Data.Sql.Update("galmeliosupport_servicecalls");
            var Parameter = new Dictionary<string, object>
                {
                    { Galmelio.Support.Infos.ServiceCall.Property.ArrivedDate.DbColumnName(),DateTime.UtcNow },
                    { Galmelio.Support.Infos.ServiceCall.Property.ServiceCallStatusId.DbColumnName(),(int)StageStatus.Arrived},
                    { Galmelio.Support.Infos.ServiceCall.Property.ServiceAgentId.DbColumnName(),sRequest.Identity.UserId}
                };
            update.Values(Parameter).Where(Exp.Eq(Galmelio.Support.Infos.ServiceCall.Property.ServiceCallId.DbColumnName(), info.ServiceCallId));
            var response = await _repository.ExecuteAsync(request, update);
            var restic = await supportmanager.UpdateTicketGroupAsync(request, info, ticketinfo);
        }

        // Cancelled stamps CallDate. Unlike the Assigned, Started and Arrived branches, it calls
        // UpdateTicketGroupAsync before executing the call update.
        if (stagestatus == StageStatus.Cancelled)
        {
            var update = new Unibase.Data.Sql.Update("galmeliosupport_servicecalls");
            var Parameter = new Dictionary<string, object>
                {
                    { Galmelio.Support.Infos.ServiceCall.Property.CallDate.DbColumnName(),DateTime.UtcNow },
                    { Galmelio.Support.Infos.ServiceCall.Property.ServiceCallStatusId.DbColumnName(),(int)StageStatus.Cancelled},
                    { Galmelio.Support.Infos.ServiceCall.Property.ServiceAgentId.DbColumnName(),sRequest.Identity.UserId}
                };
            update.Values(Parameter).Where(Exp.Eq(Galmelio.Support.Infos.ServiceCall.Property.ServiceCallId.DbColumnName(), info.ServiceCallId));
            var restic = await supportmanager.UpdateTicketGroupAsync(request, info, ticketinfo);
            var response = await _repository.ExecuteAsync(request, update);
        }

        // Completed stamps ClosedDate on the call, then closes the ticket by the current user,
        // mirroring the NotStarted flow but with the Completed stage; AcceptedBy and AcceptedDate
        // stay untouched.
        if (stagestatus == StageStatus.Completed)
        {
            var update = new Unibase.Data.Sql.Update("galmeliosupport_servicecalls");
            var Parameter = new Dictionary<string, object>
                {
                    { Galmelio.Support.Infos.ServiceCall.Property.ClosedDate.DbColumnName(),DateTime.UtcNow },
                    { Galmelio.Support.Infos.ServiceCall.Property.ServiceCallStatusId.DbColumnName(),(int)StageStatus.Completed},
                    { Galmelio.Support.Infos.ServiceCall.Property.ServiceAgentId.DbColumnName(),sRequest.Identity.UserId}
                };
            update.Values(Parameter).Where(Exp.Eq(Galmelio.Support.Infos.ServiceCall.Property.ServiceCallId.DbColumnName(), info.ServiceCallId));
            var response = await _repository.ExecuteAsync(request, update);

            var stageid = await stagemanager.GeStageStatusByAppkeyAsync(sRequest, info.TicketAppkeyId, StageStatus.Completed);
            var stagestatusid = await stagemanager.GetStageByStageStatusAsync(sRequest, info.TicketInstalledappid, stageid.Result.StageStatusName);
            var updateticket = new Unibase.Data.Sql.Update("galmeliosupport_tickets");

            var ticparm = new Dictionary<string, object>
                {
                    { Galmelio.Support.Infos.Ticket.Property.ClosedBy.DbColumnName(),sRequest.Identity.UserId },
                    { Galmelio.Support.Infos.Ticket.Property.ClosedDate.DbColumnName(),DateTime.UtcNow },
                    { Galmelio.Support.Infos.Ticket.Property.StageId.DbColumnName(), stagestatusid.Result.StageId }
                };
            updateticket.Values(ticparm).Where(Exp.Eq(Galmelio.Support.Infos.Ticket.Property.TicketId.DbColumnName(), info.TicketId));

            var changestage = new Unibase.Platform.Apps.Requests.ChangeStage
            {
                InstalledAppId = ticketinfo.Installedappid,
                VersionGuid = ticketinfo.VersionGuid,
                OldStageId = ticketinfo.StageId,
                StageId = stagestatusid.Result.StageId
            };
            var stagechange = await stagemanager.ChangeStageAsync(request, changestage);

            var resticket = await _repository.ExecuteAsync(request, updateticket);
        }

        // OnHold changes only the service call row; the ticket is neither moved nor regrouped.
        if (stagestatus == StageStatus.OnHold)
        {
            var update = new Unibase.Data.Sql.Update("galmeliosupport_servicecalls");
            var Parameter = new Dictionary<string, object>
                {
                    { Galmelio.Support.Infos.ServiceCall.Property.CallDate.DbColumnName(),DateTime.UtcNow },
                    { Galmelio.Support.Infos.ServiceCall.Property.ServiceCallStatusId.DbColumnName(),(int)StageStatus.OnHold},
                    { Galmelio.Support.Infos.ServiceCall.Property.ServiceAgentId.DbColumnName(),sRequest.Identity.UserId}
                };
            update.Values(Parameter).Where(Exp.Eq(Galmelio.Support.Infos.ServiceCall.Property.ServiceCallId.DbColumnName(), info.ServiceCallId));

            var response = await _repository.ExecuteAsync(request, update);
        }
        // Success is returned whatever the branch results were.
        return ActionResponse.CreateSuccessResponse("Success");
    }

    /// <summary>
    /// The pre-change hooks do no validation and return a null response; the async one completes
    /// its task with null.
    /// </summary>
    public new ActionResponse OnChanging(ActionRequest request, string Versionguid, long OldId, long NewId) => null;
    public new async Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj) => null;
}
