namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the log of one call to an outside system: the integrator it
    /// belongs to, its outcome and, on failure, the error (table unibase_dataapilogs).</summary>
    public class DataApiLog
    {
        public string DataApiLogId { get; set; }
        public long RefId { get; set; }
        public int StatusCode { get; set; }
        public string ExceptionMessage { get; set; }
        public string StackTrace { get; set; }
        public string InnerException { get; set; }
    }
}
