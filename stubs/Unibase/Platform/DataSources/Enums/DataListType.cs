namespace Unibase.Platform.DataSources.Enums
{
    /// <summary>Stand-in (Unibase platform): the kind of a data list.</summary>
    public enum DataListType
    {
        Running
    }
}
