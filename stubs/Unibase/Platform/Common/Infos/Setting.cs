namespace Unibase.Platform.Common.Infos
{
    /// <summary>Stand-in (Unibase platform): a setting, a value under a key (of the tenant or of the signed-in user).</summary>
    public class Setting
    {
        public long SettingId { get; set; }
        public string SettingName { get; set; }
        public string SettingKey { get; set; }
        public string SettingValue { get; set; }

        /// <summary>The value, so that a setting reads as its value where text is wanted.</summary>
        public override string ToString() => SettingValue;
    }
}
