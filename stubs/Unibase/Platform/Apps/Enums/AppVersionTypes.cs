namespace Unibase.Platform.Apps.Enums
{
    /// <summary>Stand-in (Unibase platform): the kinds of an app's stage flow a caller asks the first stage of.</summary>
    public enum AppVersionTypes
    {
        DeliveryPage = 1
    }
}
