namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): when a field change provider runs (ActionType of a provider).</summary>
    public enum ActionTypes
    {
        Changing,
        Changed
    }
}
