/*
 * Request object carrying one surveillance event: its type, a path, a timestamp string and
 * content.
 */
namespace Galmelio.PM.Requests
{
    using Unibase.Platform.Data;

    public class SurveillancePayload : BaseRequest
    {
        public string EventType { get; set; }
        public string Path { get; set; }
        public string Timestamp { get; set; }
        public string Content { get; set; }
    }
}
