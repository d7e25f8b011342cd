namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the kind of an action provider, as its int ActionType: 1 runs before
    /// the save, 2 after it; the other kinds are run on their own.</summary>
    public enum DocActionType
    {
        ResourceRequest = 3,
    }
}
