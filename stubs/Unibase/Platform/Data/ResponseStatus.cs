namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the outcome of a call; the code names each outcome in
    /// several spellings.</summary>
    public enum ResponseStatus
    {
        Success, SUCCESS = Success, OK = Success, Ok = Success, EXECUTED = Success, RecordOperationSuccess = Success,
        Error, ERROR = Error, error = Error, Failure = Error, Failed = Error, Fail = Error, Exception = Error, DataError = Error,
        Exists
    }
}
