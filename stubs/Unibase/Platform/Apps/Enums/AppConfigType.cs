namespace Unibase.Platform.Apps.Enums
{
    /// <summary>Stand-in (Unibase platform): whether an app configuration is a setting or an action on a record.</summary>
    public enum AppConfigType
    {
        Setting,
        Action
    }
}
