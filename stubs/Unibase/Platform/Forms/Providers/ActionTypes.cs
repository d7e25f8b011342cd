namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the kind of an action provider, as its int ActionType: 1 runs before
    /// the save (an Action checks the posted values before they are written), 2 after it; the other kinds are run on their own.</summary>
    public enum ActionTypes
    {
        Pre = 1,
        PreAction = 1,
        Post = 2,
        PostActionHandler = 2,
        Action = 1,
        Changed = 4,
        Custom = 5,
        DataControlButton = 6,
        Service = 7,
        Changing
    }
}
