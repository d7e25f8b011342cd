namespace Unibase.Platform.Integrations.Infos
{
    /// <summary>Stand-in (Unibase platform): one setting of an integration service (name, type and value),
    /// handed to the integration's provider and managers.</summary>
    public class ServiceSetting
    {
        public long SettingTypeId { get; set; }
        public string SettingName { get; set; }
        public string SettingValue { get; set; }

        /// <summary>The setting types by name, as the providers read them by number: 26 the remote
        /// primary key column.</summary>
        public static class Property
        {
            public const long PrimaryKey = 26;
        }
    }
}
