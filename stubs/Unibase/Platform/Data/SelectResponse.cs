namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the answer of a read.</summary>
    public class SelectResponse
    {
        public ResponseStatus Status { get; set; } = ResponseStatus.Success;
        public string Code { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
        public long TotalRecords { get; set; }

        public static SelectResponse CreateSuccessResponse(string message, object result = null) =>
            new SelectResponse { Message = message, Result = result };

        public static SelectResponse CreateErrorResponse(object code, string message) =>
            new SelectResponse { Status = ResponseStatus.Error, Code = code?.ToString(), Message = message };
    }

    /// <summary>Stand-in (Unibase platform): the answer of a read, typed.</summary>
    public class SelectResponse<T>
    {
        public ResponseStatus Status { get; set; } = ResponseStatus.Success;
        public string Code { get; set; }
        public string Message { get; set; }
        public T Result { get; set; }
        /// <summary>The older name of the result.</summary>
        public T Data { get => Result; set => Result = value; }
        public long TotalRecords { get; set; }

        /// <summary>The entity (table, key column) the result's rows come from.</summary>
        public ResponseSchema Schema => ResponseSchema.Of(typeof(T));

        public static SelectResponse<T> CreateSuccessResponse(string message, T result = default) =>
            new SelectResponse<T> { Message = message, Result = result };

        public static SelectResponse<T> CreateSuccessResponse(string message, T result, long totalRecords) =>
            new SelectResponse<T> { Message = message, Result = result, TotalRecords = totalRecords };

        public static SelectResponse<T> CreateErrorResponse(object code, string message) =>
            new SelectResponse<T> { Status = ResponseStatus.Error, Code = code?.ToString(), Message = message };

        /// <summary>Awaiting a read's answer gives its result (004 AutoAllocateFollowerPost awaits the tag and branch reads' answers).</summary>
        public System.Runtime.CompilerServices.TaskAwaiter<T> GetAwaiter() => System.Threading.Tasks.Task.FromResult(Result).GetAwaiter();
    }
}
