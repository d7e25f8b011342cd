namespace Unibase.Platform.Apps.Enums
{
    /// <summary>Stand-in (Unibase platform): how an app configuration's url opens.</summary>
    public enum SettingUrlType
    {
        Sheet,
        EmbeddedScript
    }
}
