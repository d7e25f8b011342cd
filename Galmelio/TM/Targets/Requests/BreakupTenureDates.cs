/*
 * Carries one breakup tenure date record as a request, with its dates held as strings; Validate
 * accepts every request by always returning a success response.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.TM.Targets.Requests
{
    public class BreakupTenureDates : BaseRequest, IRequest
    {
        public long BreakupTenureDateId { get; set; }
        public String BreakupTenureId { get; set; }
        public String FromDate { get; set; }
        public String Todate { get; set; }
        public bool IsPortabilityData { get; set; }
        public string BreakupTenureDateName { get; set; }

        public ActionResponse Validate(ActionRequest request)
        { 
            return ActionResponse.CreateSuccessResponse("Success", null);
        }
    }
}
