/*
 * Read model of a target definition row, loaded through a custom query that adds four joined
 * values to the stored columns. Every join is a left outer join, so a definition whose tenure
 * type, stage or tag is missing still comes back, with those joined properties left empty or zero.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.TM.Targets.Infos
{
    /// <summary>
    /// A target definition stored in galmeliotm_targetdefinitions, read with the names of its tenure
    /// and breakup tenure types, the ref status of its stage and the name of its parent tag.
    /// </summary>
    public class TargetDefinition : BaseInfo, IInfo
    {
        //------- table props ----------
        public long TargetDefinitionId { get; set; }
        public string TargetDefinitionName { get; set; }
        public long ProviderId { get; set; }
        public long LobId { get; set; }
        public long TagParentId { get; set; }
        public long ContactTagParentId { get; set; }
        public int AllowOtherContacts { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public long TenureTypeId { get; set; }
        public int BreakupTenureId { get; set; }
        public string BreakupColumns { get; set; }
        public string BreakupAchievedColumns { get; set; }
        public long StageId { get; set; }
        public long InstalledAppId { get; set; }

        //------- joined props ----------
        public string TenureTypeName { get; set; }
        /// <summary>
        /// Holds the breakup tenure's name; the query aliases that column as breakuptenuretype
        /// because the first tenure join already returns a column named tenuretypename.
        /// </summary>
        public string BreakupTenureType { get; set; }
        /// <summary>
        /// Reached in two steps: from the definition's stage to that stage's status row.
        /// </summary>
        public int RefStatusId { get; set; }
        public string TagName { get; set; }

        public string __TableName { get { return "galmeliotm_targetdefinitions"; } }

        public override Unibase.Data.Sql.Select GetQuery()
        {
            // The tenure type table is joined twice, as tt on tenuretypeid and as bt on
            // breakuptenureid, so both TenureTypeId and BreakupTenureId point at rows of
            // galmeliotm_tenuretypes.
            return new Unibase.Data.Sql.Select("galmeliotm_targetdefinitions")
                .Columns("galmeliotm_targetdefinitions.*",
                    "tt.tenuretypename",
                    "bt.tenuretypename AS breakuptenuretype",
                    "unibase_stagestatus.refstatusid",
                    "unibasecmn_tags.tagname")
                .LeftOuterJoin("galmeliotm_tenuretypes tt", Unibase.Data.Expressions.Exp.EqColumns("tt.tenuretypeid", "galmeliotm_targetdefinitions.tenuretypeid"))
                .LeftOuterJoin("galmeliotm_tenuretypes bt", Unibase.Data.Expressions.Exp.EqColumns("bt.tenuretypeid", "galmeliotm_targetdefinitions.breakuptenureid"))
                .LeftOuterJoin("unibase_stages", Unibase.Data.Expressions.Exp.EqColumns("unibase_stages.stageid", "galmeliotm_targetdefinitions.stageid"))
                .LeftOuterJoin("unibase_stagestatus", Unibase.Data.Expressions.Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid"))
                .LeftOuterJoin("unibasecmn_tags", Unibase.Data.Expressions.Exp.EqColumns("unibasecmn_tags.tagid", "galmeliotm_targetdefinitions.tagparentid"));
        }

        public enum Property
        {
            TargetDefinitionId,
            TargetDefinitionName,
            /// <summary>
            /// RefStatusId comes from the joined stage status rather than from the definition
            /// table's own columns.
            /// </summary>
            RefStatusId,
        }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sorts = new Unibase.Data.Sorting.SortList();
            sorts.Add(new Unibase.Data.Sorting.Sort("TargetDefinitionId", Unibase.Data.Enums.SortOrder.Ascending));
            return sorts;
        }
    }
}
