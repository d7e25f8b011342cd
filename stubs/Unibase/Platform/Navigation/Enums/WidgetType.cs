namespace Unibase.Platform.Navigation.Enums
{
    /// <summary>Stand-in (Unibase platform): the kind of a widget.</summary>
    public enum WidgetType
    {
        ObjectWidget,
        Detail
    }
}
