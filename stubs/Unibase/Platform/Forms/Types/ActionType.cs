namespace Unibase.Platform.Forms.Types
{
    /// <summary>Stand-in (Unibase platform): the kind of a form action provider.</summary>
    public enum ActionType
    {
        SaveProvider = 1
    }
}
