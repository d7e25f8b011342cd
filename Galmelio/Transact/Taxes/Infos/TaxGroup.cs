/*
 * Represents a tax group with its series name and the name of its reverse tax group. GetQuery
 * reads the tax groups table and left-joins both the series table and a second copy of the tax
 * groups table. A group with no series, or whose reverse group id matches no group, is still
 * returned with that name null. GetDefaultSort orders rows by TaxGroupId. The Taxes list,
 * ApplyType, ApplyTypeId, TaxType, TaxClassId and TaxClassName get no column from the select.
 */
using System;
using System.Collections.Generic;
using Unibase.Data.Schema;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Taxes.Enums;

namespace Galmelio.Transact.Taxes.Infos
{
    [Serializable]
    public class TaxGroup : BaseInfo, IInfo
    {
        #region Properties
        public long TaxGroupId { get; set; }
        public long TaxClassId { get; set; }
        public string TaxGroupName { get; set; }
        public string TaxGroupCode { get; set; }
        public string Notes { get; set; }
        public int TaxTypeId { get; set; }
        /// <summary>
        /// Nullable, so a group can hold no apply type at all instead of a zero.
        /// </summary>
        public int? ApplyTypeId { get; set; }
        public string TaxClassName { get; set; }
        public string DisplayText { get; set; }
        public string DisplayPercent { get; set; }
        public long ReverseTaxGroupId { get; set; }
        public string ReverseTaxGroupName { get; set; }
        public decimal Rate { get; set; }
        public string ApplyTypeName { get; set; }
        public InvoiceApplyType ApplyType { get; set; }
        public TaxType TaxType { get; set; }
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }
        /// <summary>
        /// The class gives this list no initial value, so it is null until assigned.
        /// </summary>
        public List<Tax> Taxes { get; set; }

        public bool TCSApplicable { get; set; }
        public int AppliedOn { get; set; }
        #endregion

        #region IInfo Members

        public enum Property
        {
            TaxGroupId,
            TaxGroupName,
            Applyon,
            Description,
            TenantId,
            TaxTypeId,
            ApplyTypeId,
            VersionGuid,
            LastUpdatedDate,
            ReverseTaxGroupName,
            Taxes,
            DisplayPercent,
            Rate,
            Notes,
            TCSApplicable,
            AppliedOn

        }

        public string __TableName
        {
            get { return "vw_GalmelioTransact_TaxGroupInfo"; }
        }


        public SortList GetDefaultSort()
        {
            SortList list = new SortList();
            // Sorts by the group id alone.
            list.Add(new Sort("TaxGroupId"));
            return list;
        }

        /// <summary>
        /// The reverse group's name comes from a second copy of the taxgroups table under the alias
        /// galmeliotransact_taxgroups_1. The alias inside the column text and the one in the join
        /// must stay the same. The group id is also returned a second time as pk_id.
        /// </summary>
        public override Select GetQuery()
        {
            // Only SeriesName and reversetaxgroupname come from joined tables; every other column
            // belongs to the group itself.
            string[] columns = new string[] 
            { 
                DbSeries.TaxGroup.TaxGroupId,
                DbSeries.TaxGroup.TaxGroupName,
                DbSeries.TaxGroup.Notes,
                DbSeries.TaxGroup.TaxTypeId,
                DbSeries.TaxGroup.VersionGuid,
                DbSeries.TaxGroup.TenantId,
                DbSeries.TaxGroup.DisplayText,
                DbSeries.TaxGroup.DisplayPercent,
                DbSeries.TaxGroup.ReverseTaxGroupId,
                "galmeliotransact_taxgroups_1.taxgroupname AS reversetaxgroupname",
                DbSeries.TaxGroup.Rate,
                DbSeries.TaxGroup.StatusId,
                DbSeries.TaxGroup.CreatedDate,
                DbSeries.TaxGroup.CreatedBy,
                DbSeries.TaxGroup.LastupdatedDate,
                DbSeries.TaxGroup.LastupdatedBy,
                DbSeries.TaxGroup.LatId,
                DbSeries.TaxGroup.LngId,
                DbSeries.TaxGroup.SourceId,
                DbSeries.TaxGroup.OwnerId,
                DbSeries.TaxGroup.RemoteId,
                DbSeries.TaxGroup.SeriesId,
                DbSeries.TaxGroup.TaxGroupId + " AS pk_id",
                DbSeries.TaxGroup.TaxGroupCode,
                DbSeries.TaxGroup.TCSApplicable,
                DbSeries.TaxGroup.AppliedOn,
                DbSeries.Series.SeriesName
                
            };
            // Both joins are left outer joins, so neither removes a group from the result. The
            // series join matches on SeriesId, and the self-join matches ReverseTaxGroupId against
            // the aliased copy's taxgroupid.
            return new Select(DbSeries.TaxGroup.__TableName)
                .Columns(columns)
                .LeftOuterJoin(DbSeries.Series.__TableName,
                Exp.EqColumns(DbSeries.TaxGroup.SeriesId, DbSeries.Series.SeriesId))
                .LeftOuterJoin(DbSeries.TaxGroup.__TableName + " galmeliotransact_taxgroups_1",
                Exp.EqColumns(DbSeries.TaxGroup.ReverseTaxGroupId, "galmeliotransact_taxgroups_1.taxgroupid"));
        }
        #endregion
    }
}
