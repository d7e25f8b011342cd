/*
 * Describes a galmeliotm_contacttargets row and replaces the default select with one that returns
 * all table columns plus a computed targetno. The subquery reads galmeliotm_breakuptenuredates for
 * the row's targetdefinitionid, so TargetNo is worked out by the database at read time rather than
 * stored in a column.
 */
using System;
using System.Web;
using System.Xml.Serialization;
using Unibase.Platform.Data;
using UnibaseApps = Unibase.Platform.Apps;
using UnibaseCrmContact = Galmelio.CRM.Contacts;

namespace Galmelio.TM.Targets.Infos
{
    /// <summary>
    /// A per-contact target stored in galmeliotm_contacttargets. The fields declared below
    /// __TableName carry tree-grid and achievement data alongside the table columns.
    /// </summary>
    public class ContactTarget : BaseInfo, IInfo
    {
        //------- table props ----------

        public long ContactTargetId { get; set; }
        public long TagId { get; set; }
        public int BreakupTenureId { get; set; }
        public long TargetDefinitionId { get; set; }
        public decimal TargetValue { get; set; }
        public long ContactId { get; set; }
        public string ContactName { get; set; }
        public string TagName { get; set; }
        public string BreakupTenureName { get; set; }
        public long TagCategoryId { get; set; }
        public string TargetDefinitionName { get; set; }
        public string TenureTypeName { get; set; }
        public int TenureTypeId { get; set; }
        public decimal AssignedValue { get; set; }
      

        public string __TableName { get { return "galmeliotm_contacttargets"; } }

        /// <summary>
        /// EmployeeId is a string, while ContactId above is a long.
        /// </summary>
        public string EmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public long ParentId { get; set; }
        public string ParentName { get; set; }
        public int level { get; set; }
        public string parent { get; set; }
        public bool isLeaf { get; set; }
        public bool expanded { get; set; }
        public bool loaded { get; set; }
        public decimal AchievedTarget { get; set; }
        public decimal Percentage { get; set; }
        /// <summary>
        /// The position (from 1) of the target's breakup tenure among the definition's breakup
        /// tenure dates, in BreakupTenureDateId order; 0 when the definition has no such date.
        /// </summary>
        public int TargetNo { get; set; }

        public override Unibase.Data.Sql.Select GetQuery()
        {
            // Example: definition 5 has dates with ids 10, 11 and 12 for tenures A, B and C. A
            // target on tenure B gets a min id of 11, and two of the definition's ids are at or
            // below 11, so targetno is 2. When no date matches, the min is NULL, no comparison
            // holds and the count is 0. The ::int cast turns PostgreSQL's bigint count into an int
            // for TargetNo.
            return new Unibase.Data.Sql.Select("galmeliotm_contacttargets")
                .Columns("galmeliotm_contacttargets.*",
                    "(SELECT count(*) FROM galmeliotm_breakuptenuredates b2 WHERE b2.targetdefinitionid = galmeliotm_contacttargets.targetdefinitionid AND b2.breakuptenuredateid <= (SELECT min(b1.breakuptenuredateid) FROM galmeliotm_breakuptenuredates b1 WHERE b1.targetdefinitionid = galmeliotm_contacttargets.targetdefinitionid AND b1.breakuptenureid = galmeliotm_contacttargets.breakuptenureid))::int AS targetno");
        }

        /// <summary>
        /// PotentialDefinitionId is listed even though this class has no such property.
        /// TargetValue, AssignedValue and the fields after __TableName are not listed.
        /// </summary>
        public enum Property
        {
            ContactTargetId,
            TagId,
            BreakupTenureId,
            TargetDefinitionId,
            ContactId,
            ContactName,
            TagName,
            BreakupTenureName,
            TagCategoryId,
            PotentialDefinitionId,
            TargetDefinitionName,
            TenureTypeName,
            TenureTypeId,
        }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sorts = new Unibase.Data.Sorting.SortList();
            // The default listing is by ascending ContactTargetId.
            sorts.Add(new Unibase.Data.Sorting.Sort("ContactTargetId", Unibase.Data.Enums.SortOrder.Ascending));
            return sorts;
        }
    }
}
