namespace Unibase.Platform.Automation.Infos
{
    /// <summary>Stand-in (Unibase platform): the rule firing being executed: the record's guid and the
    /// changed value before and after.</summary>
    public class ActiveRule
    {
        public string RefGuId { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }
}
