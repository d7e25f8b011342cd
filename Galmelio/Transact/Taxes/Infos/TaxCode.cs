/*
 * Represents a tax code together with the names of its agency and class. GetQuery reads every
 * column of the tax codes table and adds taxagencyname and taxclassname through two left outer
 * joins. Codes without a matching agency or class therefore still come back, with those names
 * null. GetDefaultSort orders rows by TaxCodeId. The joins add only those two names, so properties
 * such as TaxCodes, Applyon, TaxGroupId and TaxStatusId have no joined column to come from.
 */
using System;
using Unibase.Data.Expressions;
using Unibase.Data.Schema;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Taxes.Infos
{
    [Serializable]
    public class TaxCode : BaseInfo, IInfo
    {
        #region Properties

        public long TaxCodeId { get; set; }
        public long AgencyId { get; set; }
        public string TaxAgencyName { get; set; }
        public string TaxCodeName { get; set; }
        public string Notes { get; set; }
        public int TaxTypeId { get; set; }
        public long TaxClassId { get; set; }
        public string TaxCodes { get; set; }
        public string TaxClassName { get; set; }
        public string Applyon { get; set; }
        public long LedgerId { get; set; }
        public long TaxGroupId { get; set; }
        public int TaxStatusId { get; set; }
        #endregion

        #region IInfo Members
        public enum Property
        {
            TaxCodeId,
            AgencyId,
            TaxAgencyName,
            TaxCodeName,
            Notes,
            TaxTypeId,
            CreatedDate,
            LastUpdatedDate,
            StatusId,
            ApplyTypeId,
            TaxClassId,
            TaxClassName,
            LedgerId,
            LedgerName,
            CreatedByName,
            CreatedByAliasName,
            LastUpdatedByName,
            LastUpdatedByAliasName,
            TaxGroupId,
            TaxId

        }

        /// <summary>
        /// Unlike most records here, this name is the base table itself, not a view, so the joined
        /// names (agency, class) come from GetQuery; a code has no ledger of its own.
        /// </summary>
        public string __TableName
        {
            get { return "GalmelioTransact_TaxCodes"; }
        }

        /// <summary>
        /// The tax code with its agency's and class's names.
        /// </summary>
        public override Select GetQuery()
        {
            // galmeliotransact_taxcodes.* selects every column of the code table, so a column
            // added to that table appears in the result without changing this list.
            return new Select("galmeliotransact_taxcodes")
                .Columns("galmeliotransact_taxcodes.*", "galmeliotransact_taxagencies.taxagencyname", "galmeliotransact_taxclassifications.taxclassname")
                .LeftOuterJoin("galmeliotransact_taxagencies", Exp.EqColumns("galmeliotransact_taxcodes.agencyid", "galmeliotransact_taxagencies.taxagencyid"))
                .LeftOuterJoin("galmeliotransact_taxclassifications", Exp.EqColumns("galmeliotransact_taxcodes.taxclassid", "galmeliotransact_taxclassifications.taxclassid"));
        }

        public SortList GetDefaultSort()
        {
            SortList list = new SortList();
            // Sorts by the code id alone.
            list.Add(new Sort("TaxCodeId"));
            return list;
        }
        #endregion
    }
}
