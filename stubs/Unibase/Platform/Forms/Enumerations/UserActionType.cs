namespace Unibase.Platform.Forms.Enumerations
{
    /// <summary>Stand-in (Unibase platform): when a form action provider runs, given as its ActionType
    /// (1 before the master form is saved, as the form action providers' ActionType 1).</summary>
    public enum UserActionType
    {
        Master = 1
    }
}
