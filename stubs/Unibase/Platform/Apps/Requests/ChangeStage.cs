namespace Unibase.Platform.Apps.Requests
{
    /// <summary>Stand-in (Unibase platform): moves a record of an installed app (named by its
    /// VersionGuid) from OldStageId to StageId.</summary>
    public class ChangeStage
    {
        public long StageId { get; set; }
        public long InstalledAppId { get; set; }
        public long OldStageId { get; set; }
        public string VersionGuid { get; set; }
    }
}
