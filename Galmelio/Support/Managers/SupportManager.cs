/*
 * Support data access built on the inherited GetSingleAsync and GetListAsync helpers: most reads
 * add one to three equality conditions, joined with & so each must hold, to the caller's
 * SelectRequest. Saves go through _repository and then read the saved rows back as infos, so the
 * caller gets the stored values rather than the request objects. GetUsersTicketGroupAsync walks
 * from a ticket group to its issue group ids, then to level member users, then to contacts. The
 * two follower methods tie a ticket to unibase_followers rows by the ticket's VersionGuid.
 */
using Galmelio.Support.Entities;
using Galmelio.Support.Infos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;
using ComInfo = Galmelio.CRM.Contacts.Infos.Contact;
using Setting = Galmelio.Support.Infos.Setting;

namespace Galmelio.Support.Managers
{
    /// <summary>
    /// Reads and writes the support tickets, their issues, groups, levels, level members, service
    /// calls and settings. A method that takes only the request reads with the request's filter.
    /// </summary>
    internal class SupportManager : BaseManager, ISupportManager
    {
        /// <summary>
        /// Looks a ticket up by its VersionGuid, the same value the follower methods below match
        /// follower rows on as refguid.
        /// </summary>
        public async Task<SelectResponse<Ticket>> GetTicketByGuidAsync(SelectRequest request, string VersionGuid)
        {
            return await GetSingleAsync<Ticket>(request, Exp.Eq(Ticket.Property.Versionguid.ToString(), VersionGuid));
        }

        public async Task<SelectResponse<Ticket>> GetTicketAsync(SelectRequest request, long TicketId)
        {
            return await GetSingleAsync<Ticket>(request, Exp.Eq(Ticket.Property.TicketId.ToString(), TicketId));
        }

        public async Task<SelectResponse<List<Ticket>>> GetTicketByTicketGroupAsync(SelectRequest request, long TicketGroupId)
        {
            return await GetListAsync<Ticket>(request, Exp.Eq(Ticket.Property.TicketGroupId.ToString(), TicketGroupId));
        }

        public async Task<SelectResponse<List<TicketIssue>>> GetTicketIssuesbyTicketIdAsync(SelectRequest srequest, long TicketId)
        {
            return await GetListAsync<TicketIssue>(srequest, Exp.Eq(TicketIssue.Property.TicketId.ToString(), TicketId));
        }

        public async Task<SelectResponse<List<TicketIssue>>> GetTicketIssuesAsync(SelectRequest srequest, long TicketId, long IssueId)
        {
            // Matches on ticket and issue together; SaveTicketIssueAsync calls this to read back
            // the row it has just saved.
            return await GetListAsync<TicketIssue>(srequest, Exp.Eq(TicketIssue.Property.TicketId.ToString(), TicketId) & Exp.Eq(TicketIssue.Property.IssueId.ToString(), IssueId));
        }

        public async Task<SelectResponse<List<Ticket>>> GetTicketsAsync(SelectRequest srequest, long CreatedBy, int Refstatusid)
        {
            // Tickets one user created that sit in one ref status; the overload below adds the
            // accepting user as a third condition.
            return await GetListAsync<Ticket>(srequest, Exp.Eq(Ticket.Property.CreatedBy.ToString(), CreatedBy) & Exp.Eq(Ticket.Property.RefStatusId.ToString(), Refstatusid));
        }

        public async Task<SelectResponse<List<Ticket>>> GetTicketsAsync(SelectRequest srequest, long CreatedBy, long AcceptedBy, int Refstatusid)
        {
            return await GetListAsync<Ticket>(srequest, Exp.Eq(Ticket.Property.CreatedBy.ToString(), CreatedBy) & Exp.Eq(Ticket.Property.AcceptedBy.ToString(), AcceptedBy) & Exp.Eq(Ticket.Property.RefStatusId.ToString(), Refstatusid));
        }

        public async Task<ActionResponse<TicketIssue>> SaveTicketIssueAsync(ActionRequest request, Requests.TicketIssue req)
        {
            // Validation runs before any read or write, so a rejected request touches no data and
            // returns the validator's own code and message.
            var validation = req.Validate(request);
            if (validation.Status == ResponseStatus.Error) return ActionResponse<TicketIssue>.CreateErrorResponse(validation.Code, validation.Message);
            var srequest = SelectRequest.FromRequest(request);
            // A TicketIssueId of 0 means insert, using a fresh entity flagged new; any other id
            // loads the stored row, which may come back null.
            var entity = req.TicketIssueId == 0 ? new TicketIssueEntity { __IsNewEntity = true } : await _repository.GetAsync<TicketIssueEntity>(srequest, req.TicketIssueId);
            // An unknown non-zero id ends here with code "1", unlike SaveLevelMemberAsync, which
            // inserts a new row in that case.
            if (entity == null) return ActionResponse<TicketIssue>.CreateErrorResponse("1", "Ticket issue not found");
            entity.TicketId = req.TicketId;
            entity.IssueId = req.IssueId;
            entity.InstalledAppId = req.InstalledappId;
            var saved = await _repository.SaveAsync(request, entity);
            if (saved.Status == ResponseStatus.Error) return ActionResponse<TicketIssue>.CreateErrorResponse(saved.Code, saved.Message);
            // The issue is read back by ticket and issue id rather than by its own id, so when
            // several rows share that pair the first one listed is returned, and when none is
            // found the result is null.
            var info = await GetTicketIssuesAsync(SelectRequest.FromRequest(request), req.TicketId, req.IssueId);
            return ActionResponse<TicketIssue>.CreateSuccessResponse("Ticket issue saved successfully", info.Result.FirstOrDefault());
        }

        /// <summary>
        /// The ticket of a service call is allocated to the call's service agent.
        /// </summary>
        public async Task<ActionResponse> UpdateTicketGroupAsync(ActionRequest request, ServiceCall info, Ticket ticketinfo)
        {
            // Either argument being null gives code "1" before any update is built.
            if (info == null || ticketinfo == null) return ActionResponse.CreateErrorResponse("1", "Ticket not found");
            // Only the allocatedto column of the ticket's row changes, set to the call's
            // ServiceAgentId; no ticket group column is written.
            var update = new Update("galmeliosupport_tickets").Value("allocatedto", info.ServiceAgentId).Where(Exp.Eq("ticketid", ticketinfo.TicketId));
            return await _repository.ExecuteAsync(request, update);
        }

        public async Task<SelectResponse<TicketGroup>> GetTicketGroupAsync(SelectRequest request, long TicketGroupId)
        {
            return await GetSingleAsync<TicketGroup>(request, Exp.Eq(TicketGroup.Property.TicketGroupId.ToString(), TicketGroupId));
        }

        /// <summary>
        /// The contacts that are members of the levels of the ticket group's issue groups.
        /// </summary>
        public async Task<List<ComInfo>> GetUsersTicketGroupAsync(SelectRequest srequest, long ticketgroupid)
        {
            // A missing group or an empty IssueGroupId returns an empty list without querying
            // levels or contacts.
            var group = await GetTicketGroupAsync(SelectRequest.FromRequest(srequest), ticketgroupid);
            if (group.Result == null || string.IsNullOrEmpty(group.Result.IssueGroupId)) return new List<ComInfo>();
            var members = await GetLevelMemberUsersAsync(SelectRequest.FromRequest(srequest), group.Result.IssueGroupId);
            // Users who sit in several levels are collapsed: members with user ids 7, 7 and 9 give
            // the contact filter In(7, 9); each id is boxed to build the object array passed to
            // Exp.In.
            var userIds = members.Result.Select(m => (object)m.UserId).Distinct().ToArray();
            if (userIds.Length == 0) return new List<ComInfo>();
            var crequest = SelectRequest.FromRequest(srequest);
            // The contact filter is set on a request built with FromRequest, not on srequest
            // itself.
            crequest.Filter(Exp.In("contactid", userIds));
            return (await GetListAsync<ComInfo>(crequest)).Result;
        }

        public async Task<SelectResponse<List<TicketMember>>> GetTicketMembersAsync(SelectRequest srequest)
        {
            return await GetListAsync<TicketMember>(srequest);
        }

        /// <summary>
        /// issuegroupids is a comma or '|' separated list of issue group ids.
        /// </summary>
        public async Task<SelectResponse<List<LevelMemberUsers>>> GetLevelMemberUsersAsync(SelectRequest request, string issuegroupids)
        {
            // Splits on ',' and '|', drops empty pieces and trims each one, so "4|7,,9" becomes 4,
            // 7 and 9; a piece that is not a whole number makes Convert.ToInt64 throw.
            var ids = (issuegroupids ?? "").Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(s => (object)Convert.ToInt64(s.Trim())).ToArray();
            // Null or blank input returns a response holding an empty list without running a
            // query.
            if (ids.Length == 0) return new SelectResponse<List<LevelMemberUsers>> { Result = new List<LevelMemberUsers>() };
            return await GetListAsync<LevelMemberUsers>(request, Exp.In(LevelMemberUsers.Property.IssueGroupId.ToString(), ids));
        }

        public async Task<SelectResponse<List<Setting>>> GetSettingAsync(SelectRequest request)
        {
            return await GetListAsync<Setting>(request);
        }

        public async Task<SelectResponse<Setting>> GetSupportSettingAsync(SelectRequest request, long SettingId)
        {
            return await GetSingleAsync<Setting>(request, Exp.Eq(Setting.Property.SettingId.ToString(), SettingId));
        }

        public async Task<SelectResponse<Setting>> GetSupportSettingAsync(SelectRequest request)
        {
            return await GetSingleAsync<Setting>(request);
        }

        public async Task<SelectResponse<Issue>> GetIssueAsync(SelectRequest request, string IssueName)
        {
            return await GetSingleAsync<Issue>(request, Exp.Eq(Issue.Property.Issuename.ToString(), IssueName));
        }

        /// <summary>
        /// roleid is matched as a LIKE pattern against the level's role ids (callers pass "%id%").
        /// </summary>
        public async Task<SelectResponse<List<Level>>> GetLevelsByRoleIdAsync(SelectRequest srequest, string roleid)
        {
            return await GetListAsync<Level>(srequest, Exp.Like(Level.Property.RoleIds.ToString(), roleid));
        }

        public async Task<SelectResponse<LevelMember>> GetLevelMembersAsync(SelectRequest srequest, long levelid, long userid)
        {
            return await GetSingleAsync<LevelMember>(srequest, Exp.Eq(LevelMember.Property.LevelId.ToString(), levelid) & Exp.Eq(LevelMember.Property.UserId.ToString(), userid));
        }

        public async Task<SelectResponse<List<LevelMember>>> GetLevelMembersAsync(SelectRequest srequest)
        {
            return await GetListAsync<LevelMember>(srequest);
        }

        public async Task<SelectResponse<List<LevelMember>>> GetLevelMembersByLevelIdAsync(SelectRequest srequest, long levelid)
        {
            return await GetListAsync<LevelMember>(srequest, Exp.Eq(LevelMember.Property.LevelId.ToString(), levelid));
        }

        public async Task<SelectResponse<List<LevelMember>>> GetLevelMembersByLevelGroupIdAsync(SelectRequest srequest, long levelgroupid)
        {
            return await GetListAsync<LevelMember>(srequest, Exp.Eq(LevelMember.Property.LevelGroupId.ToString(), levelgroupid));
        }

        public async Task<ActionResponse<List<LevelMember>>> SaveLevelMemberAsync(ActionRequest request, List<Requests.LevelMember> obj)
        {
            // One transaction covers every member, so when this method started it a failure on any
            // member rolls back the members saved before it; when StartedLocal is false, rollback
            // and commit are left to whoever opened the transaction.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                var saved = new List<long>();
                // A null list is treated as empty: nothing is saved, the transaction commits and
                // an empty list is returned.
                foreach (var member in obj ?? new List<Requests.LevelMember>())
                {
                    var validation = member.Validate(request);
                    if (validation.Status == ResponseStatus.Error)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse<List<LevelMember>>.CreateErrorResponse(validation.Code, validation.Message);
                    }
                    // An id of 0, and a non-zero id that matches no stored row, both lead to
                    // inserting a new member.
                    var entity = member.LevelMemberId == 0 ? new LevelMemberEntity { __IsNewEntity = true }
                        : await _repository.GetAsync<LevelMemberEntity>(SelectRequest.FromRequest(request), member.LevelMemberId) ?? new LevelMemberEntity { __IsNewEntity = true };
                    entity.LevelMemberTypeId = member.LevelMemberTypeId;
                    entity.InstalledAppId = member.InstalledappId;
                    entity.LevelId = member.LevelId;
                    entity.UserId = member.UserId;
                    entity.RoleId = member.RoleId;
                    entity.DesignationId = member.DesignationId;
                    entity.Status = member.Status;
                    entity.LevelGroupId = member.LevelGroupId;
                    entity.IsRole = member.IsRole;
                    entity.UserInstalledAppId = member.UserInstalledAppId;
                    var res = await _repository.SaveAsync(request, entity);
                    if (res.Status == ResponseStatus.Error)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse<List<LevelMember>>.CreateErrorResponse(res.Code, res.Message);
                    }
                    // The entity's id is recorded after its save so that all saved members can be
                    // read back in one query.
                    saved.Add(entity.__Id);
                }
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                if (saved.Count == 0) return ActionResponse<List<LevelMember>>.CreateSuccessResponse("Level members saved successfully", new List<LevelMember>());
                var srequest = SelectRequest.FromRequest(request);
                // Reads back exactly the saved members by id, so the result shows what was stored
                // rather than the request objects.
                srequest.Filter(Exp.In(LevelMember.Property.LevelMemberId.ToString(), saved.Cast<object>().ToArray()));
                var list = await GetListAsync<LevelMember>(srequest);
                return ActionResponse<List<LevelMember>>.CreateSuccessResponse("Level members saved successfully", list.Result);
            }
        }

        public async Task<SelectResponse<ServiceCall>> GetServiceCallAsync(SelectRequest request, long ServiceCallId)
        {
            return await GetSingleAsync<ServiceCall>(request, Exp.Eq(ServiceCall.Property.ServiceCallId.ToString(), ServiceCallId));
        }

        public async Task<SelectResponse<List<ServiceCall>>> GetServiceCallTicketIdAsync(SelectRequest request, long TicketId)
        {
            return await GetListAsync<ServiceCall>(request, Exp.Eq(ServiceCall.Property.TicketId.ToString(), TicketId));
        }

        public async Task<SelectResponse<List<ServiceCall>>> GetServiceCallAsync(SelectRequest request, long TicketId, long ServiceAgentId)
        {
            return await GetListAsync<ServiceCall>(request, Exp.Eq(ServiceCall.Property.TicketId.ToString(), TicketId) & Exp.Eq(ServiceCall.Property.ServiceAgentId.ToString(), ServiceAgentId));
        }

        public async Task<SelectResponse<ServiceCall>> GetServiceCallByGuidAsync(SelectRequest request, string VersionGuid)
        {
            return await GetSingleAsync<ServiceCall>(request, Exp.Eq(ServiceCall.Property.VersionGuid.ToString(), VersionGuid));
        }

        /// <summary>
        /// The users stop following the ticket.
        /// </summary>
        public async Task<SelectResponse> DeleteFollowerLevelMembersAsync(SelectRequest srequest, List<long> UserIds, Ticket ticketinfo)
        {
            // With no ticket or no users, it reports success with a count of 0 and leaves the
            // table untouched.
            if (ticketinfo == null || UserIds == null || UserIds.Count == 0) return SelectResponse.CreateSuccessResponse("Nothing to delete", 0);
            var b = new SqlBuilder();
            // The condition is rendered through SqlBuilder, which collects the guid and ids as
            // parameters for the raw DELETE; only rows with this ticket's guid whose contactid is
            // in UserIds are removed.
            var where = (Exp.Eq("refguid", ticketinfo.VersionGuid) & Exp.In("contactid", UserIds.Cast<object>().ToArray())).ToSql(b);
            // Runs directly on srequest.Connection and returns the affected row count as the
            // response value.
            var count = await Db.ExecuteAsync(srequest.Connection, "DELETE FROM unibase_followers WHERE " + where, b.Parameters);
            return SelectResponse.CreateSuccessResponse("Followers deleted", count);
        }

        /// <summary>
        /// Each ticket member follows its ticket.
        /// </summary>
        public async Task<ActionResponse> SaveFollowerLevelMembersAsync(ActionRequest request, List<TicketMember> ticketmemberinfo)
        {
            var followerManager = DependencyConfig.Resolve<IFollowerManager>();
            // Members are grouped by ticket so each ticket gets one follower save: rows (ticket
            // 10, user 3), (10, 3), (10, 8) and (12, 5) give ticket 10 with contacts "3,8" and
            // ticket 12 with "5".
            foreach (var byTicket in (ticketmemberinfo ?? new List<TicketMember>()).GroupBy(m => m.TicketId))
            {
                var ticket = await GetTicketAsync(SelectRequest.FromRequest(request), byTicket.Key);
                // A ticket id with no stored ticket is skipped without an error.
                if (ticket.Result == null) continue;
                // The follower record is flagged as system generated and credited to the calling
                // identity's user, or to 0 when there is no identity.
                var res = await followerManager.SaveFollowerAsync(request, new Follower
                {
                    IsSystemGenerated = true,
                    UserId = request.Identity?.UserId ?? 0,
                    FollowId = ticket.Result.TicketId,
                    RefGuid = ticket.Result.VersionGuid,
                    ContactIds = string.Join(",", byTicket.Select(m => m.UserId).Distinct())
                });
                // The first failed save is returned as it is; no transaction wraps the loop, so
                // tickets handled before it keep their followers.
                if (res.Status == ResponseStatus.Error) return res;
            }
            return ActionResponse.CreateSuccessResponse("Followers saved successfully");
        }

        public async Task<SelectResponse<HelpSetting>> GetHelpSettingAsync(SelectRequest request)
        {
            return await GetSingleAsync<HelpSetting>(request);
        }
    }
}
