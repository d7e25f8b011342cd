namespace Unibase.Platform.Apps.Infos
{
    /// <summary>Stand-in (Unibase platform): a stage status of an app key (row of unibase_stagestatus).</summary>
    public class StageStatus
    {
        public long StageStatusId { get; set; }
        public int RefStatusId { get; set; }
        public string StageStatusName { get; set; }
        public long AppKeyId { get; set; }
        /// <summary>The older form's names of the status's id and name.</summary>
        public long StatusId { get => StageStatusId; set => StageStatusId = value; }
        public string Title { get => StageStatusName; set => StageStatusName = value; }
    }
}
