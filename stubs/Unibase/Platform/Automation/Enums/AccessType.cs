namespace Unibase.Platform.Automation.Enums
{
    /// <summary>Stand-in (Unibase platform): who may see an automated task (its callers name no member yet).</summary>
    public enum AccessType
    {
    }
}
