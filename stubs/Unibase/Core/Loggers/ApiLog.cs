using Unibase.Core.Loggers.Enums;

namespace Unibase.Core.Loggers
{
    /// <summary>Stand-in (Unibase platform): one entry of the API log.</summary>
    public class ApiLog
    {
        public string ApiName { get; set; }
        public ApiType ApiTypeId { get; set; }
        public LogSource LogSourceId { get; set; }
        public int StatusCode { get; set; }
        public bool IsNew { get; set; }
        public int TotalCount { get; set; }
        public int ErrorCount { get; set; }
        public string ErrorCode { get; set; }
        public string RefColumnName1 { get; set; }
        public string RefColumnValue1 { get; set; }
        public string RefColumnName2 { get; set; }
        public string RefColumnValue2 { get; set; }
        public string TenantName { get; set; }
        public string StackTrace { get; set; }
        public string InnerException { get; set; }
        public string ExceptionMessage { get; set; }
        public string RequestObject { get; set; }
        public string ResponseObject { get; set; }
        public string RefGuid { get; set; }
        public long RefId { get; set; }
        /// <summary>The data API log the call belongs to.</summary>
        public string ParentId { get; set; }
        public string Identity { get; set; }
    }
}
