/*
 * Describes the tax class behind a tax group, with the class id, class name and group id.
 * LedgerEntry holds one of these. GetQuery joins tax groups to their tax classes and lists no
 * columns. GetDefaultSort puts the highest class id first.
 */
using System;

using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.Integrations.Infos
{
    public class Tax:BaseInfo, IInfo
    {
        public long TaxClassId { get; set; }
        public string TaxClassName { get; set; }

        public long TaxGroupId { get; set; }
        public enum Property
        {
            TaxGroupId
        }
        public String __TableName
        {
            get
            {
                return "";
            }
        }
        public SortList GetDefaultSort()
        {
            SortList sortOrder = new SortList();
            sortOrder.Add(new Sort("TaxClassId", Unibase.Data.Enums.SortOrder.Descending));

            return sortOrder;
        }
        public override Select GetQuery()
        {
            // This is an inner join, so a tax group with no matching tax class gives no row.
            Select query = new Select("galmeliotransact_taxgroups")
                            .InnerJoin("galmeliotransact_taxclasses tc", Exp.EqColumns("tc.taxclassid", "galmeliotransact_taxgroups.taxclassid"));

            return query;
        }

        public Tax()
        {
        }
    }
}
