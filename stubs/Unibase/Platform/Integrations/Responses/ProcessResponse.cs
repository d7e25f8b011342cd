namespace Unibase.Platform.Integrations.Responses
{
    /// <summary>Stand-in (Unibase platform): the answer of IIntegratorManager.ProcessAsync.</summary>
    public class ProcessResponse
    {
        public Unibase.Core.Enums.Status Status { get; set; }
        public string ErrorCode { get; set; }
        public string Message { get; set; }
    }
}
