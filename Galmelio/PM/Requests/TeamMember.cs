/*
 * Request object linking a member id to a project team through its own id.
 */
namespace Galmelio.PM.Requests
{
    using Unibase.Platform.Data;

    public class TeamMember: BaseRequest
    {
        public long TeamMemberId { get; set; }
        public long ProjectTeamId { get; set; }
        public long MemberId { get; set; }
    }
}
