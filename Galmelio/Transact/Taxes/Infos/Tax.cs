/*
 * Represents a tax rate row enriched with its code, agency, class, status, group and ledger.
 * GetQuery joins these tables through the column names kept in DbSeries and computes two display
 * columns in SQL, a ledger name and a rate type name. GetDefaultSort orders rows by DisplayIndex.
 * __TableName returns a separate name, vw_GalmelioTransact_TaxesInfo, rather than the table
 * GetQuery starts from. Several properties, such as BranchList, Branches, TaxType and ApplyTypeId,
 * get no column from the select.
 */
namespace Galmelio.Transact.Taxes.Infos
{
    using Galmelio.Transact.Invoices.Enums;
    using Galmelio.Transact.Taxes.Enums;
    using Galmelio.Transact.Taxes.Requests;
    using System;
    using System.Collections.Generic;
    using Unibase.Data.Expressions;
    using Unibase.Data.Schema;
    using Unibase.Data.Sorting;
    using Unibase.Data.Sql;
    using Unibase.Platform.Data;

    /// <summary>
    /// This class denote as Business ovject for Tax table.
    /// </summary>


    public class Tax : BaseInfo, IInfo
    {
        public long TaxId { get; set; }
        public long TaxGroupId { get; set; }
        public long TaxCodeId { get; set; }
        public string TaxGroupName { get; set; }
        public string TaxCodeName { get; set; }
        public long TaxAgencyId { get; set; }
        public long TaxClassId { get; set; }
        public string TaxAgencyName { get; set; }
        public int TaxStatusId { get; set; }
        public int StatusId { get; set; }
        public int TaxRateTypeId { get; set; }
        public decimal AmountPercent { get; set; }
        public long ParentId { get; set; }
        public TaxRateType TaxRateType { get; set; }
        public InvoiceApplyType ApplyTypeId { get; set; }
        public long ReverseTaxGroupId { get; set; }
        public string ReverseTaxGroupName { get; set; }
        public string ApplyTypename { get; set; }
        public decimal Rate { get; set; }
        public int DisplayIndex { get; set; }
        public TaxType TaxType { get; set; }
        public int TaxTypeId { get; set; }
        public int ApplyType { get; set; }
        public int TaxApplyOn { get; set; }
        public string DisplayText { get; set; }
        public string DisplayPercent { get; set; }
        public string TaxClassName { get; set; }
        public string Branches { get; set; }
        public long LedgerId { get; set; }
        public bool IsBranchWiseLedger { get; set; }
        public string LedgerName { get; set; }
        public string Notes { get; set; }
        public string Parentname { get; set; }
        public bool TCSPANNoAvail { get; set; }
        public bool TDSApplicable { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        /// <summary>
        /// GetQuery has no column for this list and the class gives it no initial value, so it is
        /// null until assigned.
        /// </summary>
        public List<BranchWiseLedger> BranchList { get; set; }

        #region IInfo Members


        /// <summary>
        /// This enum denotes as property for Tax module.
        /// </summary>

        public enum Property
        {
            TaxId,
            TaxGroupId,
            TaxGroupName,
            AmountPercent,
            TaxAgencyId,
            TaxCodeId,
            DisplayIndex,
            TaxApplyOn,
            Rate,
            TaxCodeName,
            TCSPANNoAvail,
            StatusId,
            FromDate,
            ToDate,
            TDSApplicable
        }

        public string __TableName
        {
            get { return "vw_GalmelioTransact_TaxesInfo"; }
        }


        public SortList GetDefaultSort()
        {
            SortList list = new SortList();
            // Sorts by DisplayIndex alone, so taxes with equal DisplayIndex values have no further
            // ordering key here.
            list.Add(new Sort("DisplayIndex"));
            return list;
        }

        /// <summary>
        /// This method denote as query of the Tax details.
        /// </summary>
        /// <returns>this method return the sql query of the tax details.</returns>
        public override Select GetQuery()
        {
            // Two columns are computed in PostgreSQL-style SQL. ledgername is the text Multiple
            // when IsBranchWiseLedger is true and otherwise the joined ledger's name.
            // taxratetypename maps TaxRateTypeId 1 to Percent, 2 to Flat and any other value, such
            // as 3, to NA. The group's DisplayText and DisplayPercent are aliased because the
            // tax's own columns with the same names are also selected and would otherwise share a
            // name.
            string[] columns = new string[] 
            { 
                DbSeries.Taxes.TaxId,
                DbSeries.Taxes.TaxGroupId,
                DbSeries.Taxes.TaxCodeId,
                DbSeries.Taxes.TaxStatusId,
                DbSeries.Taxes.ValidFrom,
                DbSeries.Taxes.ValidTo,
                DbSeries.Taxes.TaxRateTypeId,
                DbSeries.Taxes.AmountPercent,
                DbSeries.Taxes.ParentId,
                DbSeries.Taxes.Rate,
                DbSeries.Taxes.LedgerId,
                DbSeries.Taxes.IsBranchWiseLedger,
                DbSeries.TaxCode.TaxCodeName,
                DbSeries.TaxAgency.TaxAgencyName,
                DbSeries.TaxAgency.TaxAgencyId,
                DbSeries.TaxCode.TaxClassId,
                DbSeries.Status.StatusName,
                DbSeries.Taxes.VersionGuid,
                DbSeries.Taxes.DisplayIndex,
                DbSeries.Taxes.TaxApplyOn,
                DbSeries.Taxes.DisplayText,
                DbSeries.Taxes.DisplayPercent,
                DbSeries.Taxes.StatusId,
                DbSeries.Taxes.CreatedDate,
                DbSeries.Taxes.CreatedBy,
                DbSeries.Taxes.LastupdatedDate,
                DbSeries.Taxes.LastupdatedBy,
                DbSeries.Taxes.LatId,
                DbSeries.Taxes.LngId,
                DbSeries.Taxes.SourceId,
                DbSeries.Taxes.OwnerId,
                DbSeries.Taxes.RemoteId,
                DbSeries.Taxes.FromDate,
                DbSeries.Taxes.ToDate,
                DbSeries.TaxClass.TaxClassName,
                "CASE WHEN " + DbSeries.Taxes.IsBranchWiseLedger + " = true THEN 'Multiple'::character varying ELSE " + DbSeries.Ledger.LedgerName + " END AS ledgername",
                "CASE WHEN " + DbSeries.Taxes.TaxRateTypeId + " = 1 THEN 'Percent'::text WHEN " + DbSeries.Taxes.TaxRateTypeId + " = 2  THEN 'Flat'::text ELSE 'NA'::text END AS taxratetypename",
                DbSeries.TaxGroup.TaxGroupName,
                DbSeries.TaxGroup.Notes,
                DbSeries.TaxGroup.ReverseTaxGroupId,
                DbSeries.TaxGroup.DisplayText + " AS taxgroupdisplaytext",
                DbSeries.TaxGroup.DisplayPercent + " AS taxgroupdisplaypercent",
                DbSeries.Taxes.TenantId,
                DbSeries.Taxes.TCSPANNoAvail,
                DbSeries.TaxGroup.TDSApplicable,
               
            };
            // Inner joins connect each tax to its code, its agency (through the code's AgencyId),
            // its status, its class (through the code's TaxClassId) and its group, so a tax
            // missing any of these matches is dropped. The ledger is a left outer join, which
            // keeps taxes with no matching ledger; their ledgername is then null unless
            // IsBranchWiseLedger is true. The agency and class joins read columns of the code
            // table, so the code join has to come before them.
            return new Select(DbSeries.Taxes.__TableName)
                    .Columns(columns)
                    .InnerJoin(DbSeries.TaxCode.__TableName,
                    Exp.EqColumns(DbSeries.Taxes.TaxCodeId, DbSeries.TaxCode.TaxCodeId))
                    .InnerJoin(DbSeries.TaxAgency.__TableName,
                    Exp.EqColumns(DbSeries.TaxCode.AgencyId, DbSeries.TaxAgency.TaxAgencyId))
                    .InnerJoin(DbSeries.Status.__TableName,
                    Exp.EqColumns(DbSeries.Taxes.StatusId, DbSeries.Status.StatusId))
                    .InnerJoin(DbSeries.TaxClass.__TableName,
                    Exp.EqColumns(DbSeries.TaxCode.TaxClassId , DbSeries.TaxClass.TaxClassId))
                    .InnerJoin(DbSeries.TaxGroup.__TableName,
                    Exp.EqColumns(DbSeries.Taxes.TaxGroupId, DbSeries.TaxGroup.TaxGroupId))
                    .LeftOuterJoin(DbSeries.Ledger.__TableName,
                    Exp.EqColumns(DbSeries.Taxes.LedgerId, DbSeries.Ledger.LedgerId));

        }

        #endregion
    }
}
