namespace Unibase.Platform.Constants
{
    /// <summary>Stand-in (Unibase platform): the error codes a response carries (their HTTP numbers).</summary>
    public enum ResponseCode
    {
        ExpectationFailed = 417,
        InternalServerError = 500
    }
}
