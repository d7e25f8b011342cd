/*
 * Holds a call's outcome: Success as text rather than a bool, a message and a numeric code.
 */
using Unibase.Platform.Data;


namespace Galmelio.Integrations.GST.Requests
{
    public class JsonResult
    {
        public string Success { get; set; }
        public string Message { get; set; }
        public int Code { get; set; }
    }
}
