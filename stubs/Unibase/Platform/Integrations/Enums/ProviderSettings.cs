namespace Unibase.Platform.Integrations.Enums
{
    /// <summary>Stand-in (Unibase platform): the setting type ids of an integration provider's settings (ProviderSetting.SettingTypeId).</summary>
    public enum ProviderSettings
    {
        Url = 32
    }
}
