/*
 * Carries the ticket, issue and installed-app ids that link an issue to a ticket, as a request
 * object.
 */
using Unibase.Platform.Data;

namespace Galmelio.Support.Requests
{
    public class TicketIssue : BaseRequest, IRequest
    {
        public long TicketIssueId { get; set; }
        public long TicketId { get; set; }
        public long IssueId { get; set; }

        public long InstalledappId { get; set; }
        /// <summary>
        /// Returns success whatever the ids hold.
        /// </summary>
        public ActionResponse Validate(ActionRequest request)
        {
            return ActionResponse.CreateSuccessResponse("Success", null);
        }
    }
}
