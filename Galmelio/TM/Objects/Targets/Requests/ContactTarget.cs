using Unibase.Platform.Data;

namespace Galmelio.TM.Objects.Targets.Requests
{
    /// <summary>
    /// A contact's target for one tag and breakup tenure of a target definition, as it is saved.
    /// </summary>
    public class ContactTarget : BaseRequest, IRequest
    {
        public long ContactTargetId { get; set; }
        public long ContactId { get; set; }
        public long TagId { get; set; }
        public int BreakupTenureId { get; set; }
        public long TargetDefinitionId { get; set; }
        public decimal TargetValue { get; set; }

        public ActionResponse Validate(ActionRequest request)
        {
            return ActionResponse.CreateSuccessResponse("Success", null);
        }
    }
}
