namespace Unibase.Platform.Common.Managers
{
    /// <summary>Stand-in (Unibase platform): the settings a location (or user) carries, by name.</summary>
    public enum SettingTypes
    {
        OrganizationEmail
    }
}
