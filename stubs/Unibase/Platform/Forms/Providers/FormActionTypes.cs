namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the form modes an action runs in (the kind of a form action provider).</summary>
    public enum FormActionTypes
    {
        AddEdit = 1,
        PreAction,
        Post,
        SaveAction,
        FormAction,
        DocPropertyChanged,
        Custom
    }
}
