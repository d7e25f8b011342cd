namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the form modes an action runs in.</summary>
    public enum FormActionTypes
    {
        AddEdit = 1,
        PreAction = 1, Post = 2, Custom = 3, DocPropertyChanged = 4, FormAction = 5, SaveAction = 6
    }
}
