/*
 * Request object holding a topic, payload text, string timestamp, quality-of-service level and a
 * retained flag.
 */
namespace Galmelio.PM.Requests
{
    using Unibase.Platform.Data;

    public class SurveillanceTask : BaseRequest
    {
        public string Topic { get; set; }
        public string Payload { get; set; }
        public string Timestamp { get; set; }
        public int QualityOfService { get; set; }
        public bool Retained { get; set; }
    }
}
