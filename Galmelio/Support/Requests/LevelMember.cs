/*
 * Carries the values of one level-group member, such as the user or role, the level, the
 * designation and the installed app, as a request object.
 */
using Unibase.Platform.Data;

namespace Galmelio.Support.Requests
{
    public class LevelMember : BaseRequest, IRequest
    {
        public long LevelMemberId { get; set; }
        public long RoleId { get; set; }
        public long UserId { get; set; }
        public long LevelGroupId { get; set; }
        public long LevelId { get; set; }
        public long Status { get; set; }
        public long DesignationId { get; set; }
        public string DesignationName { get; set; }
        public string UserName { get; set; }
        public int LevelMemberTypeId { get; set; }
        public long InstalledappId { get; set; }
        public bool IsRole { get; set; }
        public long UserInstalledAppId { get; set; }
        /// <summary>
        /// Always returns success and checks none of the properties, so zero ids or a null user
        /// name get through.
        /// </summary>
        public ActionResponse Validate(ActionRequest request)
        {
            return ActionResponse.CreateSuccessResponse("Success", null);
        }
    }
}
