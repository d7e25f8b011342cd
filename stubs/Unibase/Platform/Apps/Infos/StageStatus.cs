namespace Unibase.Platform.Apps.Infos
{
    /// <summary>Stand-in (Unibase platform): a stage status of an app key (row of unibase_stagestatus).</summary>
    public class StageStatus
    {
        public long StageStatusId { get; set; }
        public int RefStatusId { get; set; }
        public string StageStatusName { get; set; }
        public long AppKeyId { get; set; }
    }
}
