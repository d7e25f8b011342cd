namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the form modes an action runs in.</summary>
    public enum FormActionTypes
    {
        AddEdit = 1
    }
}
