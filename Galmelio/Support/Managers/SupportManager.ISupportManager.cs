using Galmelio.Support.Infos;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using ComInfo = Galmelio.CRM.Contacts.Infos.Contact;
using Setting = Galmelio.Support.Infos.Setting;
namespace Galmelio.Support.Managers
{
    public interface ISupportManager : IManager
    {
        #region Task
        /// <summary>
        /// Get TicketByGuidAsync
        /// </summary>
        /// <param name="request">VersionGuid</param>
        /// <returns>Returns SelectResponse</returns>
        Task<SelectResponse<Ticket>> GetTicketByGuidAsync(SelectRequest request, string VersionGuid);


        /// <summary>
        /// Get TicketAsync
        /// </summary>
        /// <param name="request">TicketId</param>
        /// <returns>Returns SelectResponse</returns>
        Task<SelectResponse<Ticket>> GetTicketAsync(SelectRequest request, long TicketId);

        /// <summary>
        /// Get TicketByTicketGroupAsync
        /// </summary>
        /// <param name="TicketGroupId">TicketGroupId</param>
        /// <returns>Returns SelectResponse of Ticket</returns>
        Task<SelectResponse<List<Ticket>>> GetTicketByTicketGroupAsync(SelectRequest request, long TicketGroupId);

        /// <summary>
        /// Get TicketIssueAsync
        /// </summary>
        /// <param name="TicketId">TicketId</param>
        /// <returns>Returns SelectResponse of TicketIssue</returns>
        Task<SelectResponse<List<TicketIssue>>> GetTicketIssuesbyTicketIdAsync(SelectRequest srequest, long TicketId);

        /// <summary>
        /// Get TicketIssueAsync
        /// </summary>
        /// <param name="TicketId">TicketId</param>
        /// <returns>Returns SelectResponse of TicketIssue</returns>
        Task<SelectResponse<List<TicketIssue>>> GetTicketIssuesAsync(SelectRequest srequest, long TicketId, long IssueId);
        /// <summary>
        /// Get TicketsAsync
        /// </summary>
        /// <param name="CreatedBy">CreatedBy</param>
        /// <returns>Returns SelectResponse of Ticket</returns>
        Task<SelectResponse<List<Ticket>>> GetTicketsAsync(SelectRequest srequest, long CreatedBy, int Refstatusid);

        /// <summary>
        /// Get TicketsAsync
        /// </summary>
        /// <param name="CreatedBy">CreatedBy</param>
        /// <returns>Returns SelectResponse of Ticket</returns>
        Task<SelectResponse<List<Ticket>>> GetTicketsAsync(SelectRequest srequest, long CreatedBy, long AcceptedBy, int Refstatusid);

        /// <summary>
        /// SaveTicketIssueAsync
        /// </summary>
        /// <returns>Returns ActionResponse of TicketIssue</returns>
        Task<ActionResponse<TicketIssue>> SaveTicketIssueAsync(ActionRequest request, Requests.TicketIssue req);

        /// <summary>
        /// UpdateTicketGroupAsync
        /// </summary>
        /// <param name="request">obj</param>
        /// <returns>Returns ActionResponse </returns>
        Task<ActionResponse> UpdateTicketGroupAsync(ActionRequest request, ServiceCall info, Ticket ticketinfo);

        /// <summary>
        /// GetTicketGroupAsync
        /// </summary>
        /// <param name="TicketGroupId">TicketGroupId</param>
        /// <returns>Returns TicketGroup</returns>
        Task<SelectResponse<TicketGroup>> GetTicketGroupAsync(SelectRequest request, long TicketGroupId);

        /// <summary>
        /// Task GetUsersTicketGroupAsync
        /// </summary>
        /// <param name="srequest">ticketgroupid</param>
        /// <returns>Returns List of Contact</returns>
        Task<List<ComInfo>> GetUsersTicketGroupAsync(SelectRequest srequest, long ticketgroupid);

        /// <summary>
        /// Task GetTicketMemberAsync
        /// </summary>
        /// <param name="srequest">SelectRequest</param>
        /// <returns>Returns SelectResponse of TicketMember</returns>
        Task<SelectResponse<List<TicketMember>>> GetTicketMembersAsync(SelectRequest srequest);

        /// <summary>
        /// GetLevelMemberUsersAsync
        /// </summary>
        /// <param name="request">issuegroupids</param>
        /// <returns>Returns SelectResponse of LevelMemberUsers</returns>
        Task<SelectResponse<List<LevelMemberUsers>>> GetLevelMemberUsersAsync(SelectRequest request, string issuegroupids);

        /// <summary>
        /// Get SettingsAsync
        /// </summary>
        /// <param name="request"></param>
        /// <returns>Returns SelectResponse of Setting</returns>
        Task<SelectResponse<List<Setting>>> GetSettingAsync(SelectRequest request);

        /// <summary>
        /// Get SettingAsync
        /// </summary>
        /// <param name="request"></param>
        /// <returns>Returns SelectResponse of Setting</returns>
        Task<SelectResponse<Setting>> GetSupportSettingAsync(SelectRequest request, long SettingId);

        /// <summary>
        /// Get SettingByNameAsync
        /// </summary>
        /// <param name="request"></param>
        /// <returns>Returns SelectResponse of Setting</returns>
        Task<SelectResponse<Setting>> GetSupportSettingAsync(SelectRequest request);

        /// <summary>
        /// Get IssueAsync
        /// </summary>
        /// <param name="request"></param>
        /// <returns>Returns SelectResponse of Issue</returns>
        Task<SelectResponse<Issue>> GetIssueAsync(SelectRequest request, string IssueName);

        /// <summary>
        /// Get LevelsAsync
        /// </summary>
        /// <param name="srequest">roleid</param>
        /// <returns>Returns SelectResponse of Level</returns>
        Task<SelectResponse<List<Level>>> GetLevelsByRoleIdAsync(SelectRequest srequest, string roleid);

        /// <summary>
        /// Get Level MembersAsync
        /// </summary>
        /// <param name="srequest">levelid, userid</param>
        /// <returns>Returns SelectResponse of LevelMember</returns>
        Task<SelectResponse<LevelMember>> GetLevelMembersAsync(SelectRequest srequest, long levelid, long userid);

        /// <summary>
        /// Get LevelMembersAsync
        /// </summary>
        /// <param name="srequest"></param>
        /// <returns>Returns SelectResponse of LevelMember</returns>
        Task<SelectResponse<List<LevelMember>>> GetLevelMembersAsync(SelectRequest srequest);



        /// <summary>
        /// Get LevelMembersAsync
        /// </summary>
        /// <param name="srequest">levelid</param>
        /// <returns>Returns SelectResponse of LevelMember</returns>
        Task<SelectResponse<List<LevelMember>>> GetLevelMembersByLevelIdAsync(SelectRequest srequest, long levelid);

        /// <summary>
        /// Get LevelMembersAsync
        /// </summary>
        /// <param name="srequest">levelgroupid</param>
        /// <returns>Returns SelectResponse of LevelMember</returns>
        Task<SelectResponse<List<LevelMember>>> GetLevelMembersByLevelGroupIdAsync(SelectRequest srequest, long levelgroupid);


        /// <summary>
        /// SaveLevelMemberAsync
        /// </summary>
        /// <param name="request">obj</param>
        /// <returns>Returns ActionResponse </returns>
        Task<ActionResponse<List<LevelMember>>> SaveLevelMemberAsync(ActionRequest request, List<Requests.LevelMember> obj);

        /// <summary>
        /// Get ServiceCall
        /// </summary>
        /// <param name="ServiceCallId">ServiceCallId</param>
        /// <returns>Returns SelectResponse of ServiceCall</returns>
        Task<SelectResponse<ServiceCall>> GetServiceCallAsync(SelectRequest request, long ServiceCallId);


        /// <summary>
        /// Get GetServiceCallTicketIdAsync
        /// </summary>
        /// <param name="TicketId">TicketId</param>
        /// <returns>Returns SelectResponse of ServiceCall list</returns>
        Task<SelectResponse<List<ServiceCall>>> GetServiceCallTicketIdAsync(SelectRequest request,long TicketId);


        /// <summary>
        /// Get GetServiceCallTicketIdAndAgentIdAsync
        /// </summary>
        /// <param name="TicketId">TicketId</param>
        /// <param name="ServiceAgentId">ServiceAgentId</param>
        /// <returns>Returns SelectResponse of ServiceCall list</returns>
        Task<SelectResponse<List<ServiceCall>>> GetServiceCallAsync(SelectRequest request, long TicketId, long ServiceAgentId);

        /// <summary>
        /// Get ServiceCallAsync
        /// </summary>
        /// <param name="request">VersionGuid</param>
        /// <returns>Returns SelectResponse of ServiceCall</returns>
        Task<SelectResponse<ServiceCall>> GetServiceCallByGuidAsync(SelectRequest request, string VersionGuid);


        /// <summary>
        /// DeleteFollowerLevelMembersAsync
        /// </summary>
        /// <param name="srequest">UserIds</param>
        /// <returns>Returns SelectResponse</returns>
        Task<SelectResponse> DeleteFollowerLevelMembersAsync(SelectRequest srequest, List<long> UserIds, Ticket ticketinfo);

        /// <summary>
        /// SaveFollowerLevelMembersAsync
        /// </summary>
        /// <param name="request">obj</param>
        /// <returns>Returns ActionResponse </returns>
        Task<ActionResponse> SaveFollowerLevelMembersAsync(ActionRequest request, List<TicketMember> ticketmemberinfo);

        /// <summary>
        /// Takes nothing but the request and returns one HelpSetting rather than a list, so the
        /// implementation must choose the record from the request alone.
        /// </summary>
        Task<SelectResponse<HelpSetting>> GetHelpSettingAsync(SelectRequest request);



        #endregion
    }
}
