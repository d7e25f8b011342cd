namespace Unibase.Platform.Forms.Constants
{
    /// <summary>Stand-in (Unibase platform): the kinds of form action by their older name; Change is a
    /// field change provider (DocPropertyActionType.DocProperyAction).</summary>
    public enum FormAction
    {
        PreAction = 1,
        PostAction = 2,
        Change = 3
    }
}
