/*
 * Reads tax groups with their tax class id and name through an inner join on taxclassid, giving
 * one row per group that has a class. GetDefaultSort puts the highest TaxClassId first.
 * LedgerEntry holds one of these as Tax, beside its own TaxGroupId.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Integrations.Tally.Infos
{
    public class Tax : BaseInfo, IInfo
    {
        public long TaxClassId { get; set; }

        //Other fields
        public string TaxClassName { get; set; }
        public long TaxGroupId { get; set; }

        //Helpers
        public string __TableName { get { return String.Empty; } }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sl = new Unibase.Data.Sorting.SortList();
            sl.Add(new Unibase.Data.Sorting.Sort("TaxClassId", Unibase.Data.Enums.SortOrder.Desc));
            return sl;
        }

        public override Unibase.Data.Sql.Select GetQuery()
        {
            string[] keys = new string[]{
               "tc.taxclassid",
               "tc.taxclassname",
               "galmeliotransact_taxgroups.taxgroupid",
            };

            // A group whose taxclassid matches no tax class is left out by the inner join.
            return new Unibase.Data.Sql.Select("galmeliotransact_taxgroups").Columns(keys)
                .InnerJoin("galmeliotransact_taxclasses tc", Unibase.Data.Expressions.Exp.EqColumns("tc.taxclassid", "galmeliotransact_taxgroups.taxclassid"));
        }

        /// <summary>
        /// Lists only TaxGroupId, which matches the group id selected by the query.
        /// </summary>
        public new enum Property
        {
            TaxGroupId
        }
    }
}
