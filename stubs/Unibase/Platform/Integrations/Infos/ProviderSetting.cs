namespace Unibase.Platform.Integrations.Infos
{
    /// <summary>Stand-in (Unibase platform): one setting of an integration provider (its address,
    /// credentials, export switches), by type, name and value.</summary>
    public class ProviderSetting
    {
        public long SettingTypeId { get; set; }
        public string SettingName { get; set; }
        public string SettingValue { get; set; }

        /// <summary>The setting types by name, as the providers read them by number: 32 the
        /// service's address, 3 the vendor key (user and password).</summary>
        public static class Property
        {
            public const long Endpoint = 32;
            public const long VendorKey = 3;
        }
    }
}
