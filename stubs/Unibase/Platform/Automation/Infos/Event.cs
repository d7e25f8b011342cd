namespace Unibase.Platform.Automation.Infos
{
    /// <summary>Stand-in (Unibase platform): an event an action can raise for a follow-up step.</summary>
    public class Event
    {
        public string EventName { get; set; }
        public string SystemName { get; set; }
        public int EventTypeId { get; set; }
    }
}
