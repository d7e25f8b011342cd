namespace Unibase.Core.Loggers.Enums
{
    /// <summary>Stand-in (Unibase platform): which part of the platform wrote a log.</summary>
    public enum LogSource { DefaultLogger, ErrorLogger, Import_Activity, Backend }
}
