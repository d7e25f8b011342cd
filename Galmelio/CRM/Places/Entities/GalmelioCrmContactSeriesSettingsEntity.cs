namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of the numbering series of the contacts of an app: the table's name and the columns the address manager names.
    /// </summary>
    public static class GalmelioCrmContactSeriesSettingsEntity
    {
        public const string ObjectName = "galmeliocrm_contactseriessettings";

        public enum Property { ContactSeriesId, AppInstalledAppId, CreatedDate }
    }
}
