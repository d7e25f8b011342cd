namespace Unibase.Platform.Integrations.Infos
{
    /// <summary>Stand-in (Unibase platform): one setting of an integration provider (its address,
    /// credentials, export switches), by type, name and value.</summary>
    public class ProviderSetting
    {
        public long SettingTypeId { get; set; }
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
    }
}
