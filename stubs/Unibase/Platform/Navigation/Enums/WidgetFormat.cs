namespace Unibase.Platform.Navigation.Enums
{
    /// <summary>Stand-in (Unibase platform): how a widget renders.</summary>
    public enum WidgetFormat
    {
        Html,
        Table
    }
}
