/*
 * Request carrying a token string linked to a template by TemplateId.
 */
using Unibase.Platform.Data;

namespace Galmelio.Communication.Requests
{
    public class AdditionalToken : BaseRequest, IRequest
    {
        public long AdditionalTokenId { get; set; }
        public string token { get; set; }
        public long TemplateId { get; set; }
        public ActionResponse Validate(ActionRequest request)
        {
            // Reads neither request nor the properties, so each call returns a new default
            // response.
            ActionResponse response = new ActionResponse();
            return response;
        }
    }
}
