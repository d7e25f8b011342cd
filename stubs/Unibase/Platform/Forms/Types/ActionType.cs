namespace Unibase.Platform.Forms.Types
{
    /// <summary>Stand-in (Unibase platform): the kind of a form action provider, as its int ActionType (1 runs before the save,
    /// 2 after it): a save provider runs after the save, on the saved record (017 SubScriptionUser tags and confirms it by its key).</summary>
    public enum ActionType
    {
        SaveProvider = 2
    }
}
