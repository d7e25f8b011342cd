namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the kind of a form action provider (its ActionType).</summary>
    public enum FormActionTypes
    {
        PreAction,
        Post,
        SaveAction,
        FormAction,
        AddEdit,
        DocPropertyChanged,
        Custom
    }
}
