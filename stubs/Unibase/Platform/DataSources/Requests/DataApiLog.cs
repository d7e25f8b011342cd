namespace Unibase.Platform.DataSources.Requests
{
    /// <summary>Stand-in (Unibase platform): a data API (import/sync) log: the header a run writes first
    /// (IsNew) and the items it adds under the header's DataApiLogId.</summary>
    public class DataApiLog
    {
        /// <summary>The header's key; callers give it as text (read back from a response) or as a number.</summary>
        public object DataApiLogId { get; set; }
        public bool IsNew { get; set; }
        public string ApiName { get; set; }
        public int ApiTypeId { get; set; }
        public int StatusCode { get; set; }
        public int TotalCount { get; set; }
        public int ErrorCount { get; set; }
        public string TenantName { get; set; }
        public string RefGuid { get; set; }
        public long RefId { get; set; }
        public string RefColumnName1 { get; set; }
        public string RefColumnValue1 { get; set; }
        public string RefColumnName2 { get; set; }
        public string RefColumnValue2 { get; set; }
        public string ErrorCode { get; set; }
        public string RequestObject { get; set; }
        public string ResponseObject { get; set; }
        public string ExceptionMessage { get; set; }
        public string InnerException { get; set; }
        public string StackTrace { get; set; }
    }
}
