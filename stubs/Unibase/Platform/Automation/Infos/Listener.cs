namespace Unibase.Platform.Automation.Infos
{
    /// <summary>Stand-in (Unibase platform): who an action goes to. ListenerTypeId: 1 a user (Value is
    /// the user id), 2 a token column holding a user id, 3 a token column holding a contact id,
    /// 4 a mail address.</summary>
    public class Listener
    {
        public long ListenerId { get; set; }
        public int ListenerTypeId { get; set; }
        public string Value { get; set; }
    }
}
