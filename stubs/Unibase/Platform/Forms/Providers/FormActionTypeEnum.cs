namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): another name of a form action provider's kind, as its int
    /// ActionType: 1 runs before the save, 2 after it.</summary>
    public enum FormActionTypeEnum
    {
        Pre = 1,
        Post = 2
    }
}
