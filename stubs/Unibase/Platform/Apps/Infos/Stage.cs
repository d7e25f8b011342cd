using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Unibase.Platform.Apps.Infos
{
    /// <summary>Stand-in (Unibase platform): a workflow stage of an installed app (table
    /// unibase_stages); RefStatusId is the kind of stage, the same in every app, as its stage status holds it.</summary>
    public class Stage : BaseInfo, IInfo
    {
        public long StageId { get; set; }
        public long InstalledAppId { get; set; }
        /// <summary>The app (not the installation) the stage belongs to.</summary>
        public long AppId { get; set; }
        /// <summary>The name code looks the stage up by (e.g. POS_SALE).</summary>
        public string UniqueName { get; set; }
        public string StageName { get; set; }
        public int RefStatusId { get; set; }
        public int StageIndex { get; set; }
        public long StageStatusId { get; set; }
        public string StageStatusName { get; set; }

        public string __TableName => "unibase_stages";

        /// <summary>The stages with the name and kind of their stage status (unibase_stagestatus).</summary>
        public override Select GetQuery() => new Select("unibase_stages")
            .Columns("unibase_stages.*", "unibase_stagestatus.stagestatusname", "unibase_stagestatus.refstatusid")
            .LeftOuterJoin("unibase_stagestatus", Exp.EqColumns("unibase_stages.stagestatusid", "unibase_stagestatus.stagestatusid"));

        public SortList GetDefaultSort() => new SortList { new Sort("stageindex"), new Sort("stageid") };
    }
}
