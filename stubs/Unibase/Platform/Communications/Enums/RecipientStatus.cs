namespace Unibase.Platform.Communications.Enums
{
    /// <summary>Stand-in (Unibase platform): RecipientStatus of a message recipient (its callers name no member yet).</summary>
    public enum RecipientStatus
    {
    }
}
