using Unibase.Platform.Communications.Enums;

namespace Unibase.Platform.Communications.Requests
{
    /// <summary>Stand-in (Unibase platform): one resolved recipient of an automation action.</summary>
    public class Recipient
    {
        public long ToUserId { get; set; }
        public string ToUserMailAddress { get; set; }
        public ToRecipientType ToRecipientType { get; set; }
        public string RefGuid { get; set; }
        public string AddlDetails { get; set; }
    }
}
