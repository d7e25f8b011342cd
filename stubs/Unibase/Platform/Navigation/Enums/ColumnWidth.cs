namespace Unibase.Platform.Navigation.Enums
{
    /// <summary>Stand-in (Unibase platform): the width a widget takes.</summary>
    public enum ColumnWidth
    {
        Full,
        Twelve
    }
}
