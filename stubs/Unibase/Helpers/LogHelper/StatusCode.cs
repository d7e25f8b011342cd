namespace Unibase.Helpers.LogHelper
{
    /// <summary>Stand-in (Unibase platform): the status codes an API log records for a call that
    /// succeeded or failed.</summary>
    public static class StatusCode
    {
        public const int OK = 200;
        public const int Exception = 500;
    }
}
