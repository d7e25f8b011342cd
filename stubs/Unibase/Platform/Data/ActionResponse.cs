namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the answer of an action.</summary>
    public class ActionResponse
    {
        /// <summary>The errors of a failed action (null when there are none).</summary>
        public System.Collections.Generic.List<string> Errors { get; set; }
        public ResponseStatus Status { get; set; } = ResponseStatus.Success;
        public string Code { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
        public object PkValue { get; set; }

        public static ActionResponse CreateSuccessResponse(string message = null, object result = null) =>
            new ActionResponse { Message = message, Result = result };

        public static ActionResponse CreateErrorResponse(object code, string message) =>
            new ActionResponse { Status = ResponseStatus.Error, Code = code?.ToString(), Message = message };
        public static ActionResponse CreateErrorResponse(object code, System.Collections.Generic.List<string> messages) =>
            CreateErrorResponse(code, string.Join("; ", messages));
        public static ActionResponse CreateErrorResponse(object code, string message, object result) =>
            new ActionResponse { Status = ResponseStatus.Error, Code = code?.ToString(), Message = message, Result = result };
    }

    /// <summary>Stand-in (Unibase platform): the answer of an action, typed.</summary>
    public class ActionResponse<T>
    {
        /// <summary>A new answer; a list result starts empty, for the caller to add to (021's GetRelatedOfferWithPriceAsync).</summary>
        public ActionResponse()
        {
            if (typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) Result = System.Activator.CreateInstance<T>();
        }

        /// <summary>A success carrying the result.</summary>
        public ActionResponse(T result) { Result = result; }

        /// <summary>A success carrying the value as its result when it is one (else no result).</summary>
        public static ActionResponse<T> Return(object value) => new ActionResponse<T> { Result = value is T result ? result : default };

        public ResponseStatus Status { get; set; } = ResponseStatus.Success;
        public string Code { get; set; }
        public string Message { get; set; }
        public T Result { get; set; }
        /// <summary>The older name of the result, for an entity read.</summary>
        public T Entity { get => Result; set => Result = value; }
        public object PkValue { get; set; }
        /// <summary>How many records the whole answer holds (for paging), as the action counts them.</summary>
        public long TotalRecords { get; set; }

        /// <summary>Sets the answer's status and message (the report is the message's detail, kept beside it).</summary>
        public void SetResponse(ResponseStatus status, string message, string report)
        {
            Status = status;
            Message = string.IsNullOrEmpty(report) ? message : message + " " + report;
        }
        /// <summary>The errors of a failed action (null when there are none).</summary>
        public System.Collections.Generic.List<string> Errors { get; set; }

        /// <summary>A failure whose message lists the given errors.</summary>
        public static ActionResponse<T> CreateErrorResponse(object code, System.Collections.Generic.List<string> errors) =>
            new ActionResponse<T> { Status = ResponseStatus.Error, Code = code?.ToString(), Errors = errors, Message = errors == null ? null : string.Join(", ", errors) };

        public static ActionResponse<T> CreateSuccessResponse(string message, T result = default) =>
            new ActionResponse<T> { Message = message, Result = result };

        /// <summary>Whether the action succeeded.</summary>
        public bool Succeeded => Status == ResponseStatus.Success;
        /// <summary>The older name of Succeeded.</summary>
        public bool Success => Status == ResponseStatus.Success;

        /// <summary>The older form: this answer made a success carrying the result.</summary>
        public ActionResponse<T> Ok(T result)
        {
            Status = ResponseStatus.Success;
            Result = result;
            return this;
        }

        /// <summary>The older form: this answer made a failure with the message.</summary>
        public ActionResponse<T> Fail(string message)
        {
            Status = ResponseStatus.Failure;
            Message = message;
            return this;
        }
        public static ActionResponse<T> CreateErrorResponse(object code, string message) =>
            new ActionResponse<T> { Status = ResponseStatus.Error, Code = code?.ToString(), Message = message };

        public static ActionResponse<T> CreateErrorResponse(object code, string message, T result) =>
            new ActionResponse<T> { Status = ResponseStatus.Error, Code = code?.ToString(), Message = message, Result = result };
        /// <summary>A typed answer read as an untyped one (same status, message and result).</summary>
        public static implicit operator ActionResponse(ActionResponse<T> response) =>
            response == null ? null : new ActionResponse { Status = response.Status, Code = response.Code, Message = response.Message, Result = response.Result, PkValue = response.PkValue };
        /// <summary>An answer made as an ExpandoObject's read as this type's (a form provider's refusal returned from
        /// dynamic code): same status, code and message.</summary>
        public static implicit operator ActionResponse<T>(ActionResponse<System.Dynamic.ExpandoObject> response) =>
            response == null ? null : new ActionResponse<T> { Status = response.Status, Code = response.Code, Message = response.Message, PkValue = response.PkValue };
    }
}
