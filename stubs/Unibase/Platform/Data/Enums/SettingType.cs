namespace Unibase.Platform.Data.Enums
{
    /// <summary>Stand-in (Unibase platform): the kind of an app permission.</summary>
    public enum SettingType
    {
        RoleSetting,
        VisibilitySetting,
        ActionSetting,
        AccessSetting,
        ApplicationSettings
    }
}
