/*
 * Holds a tax group item: a named, coded entry for a country and its states that carries ten id
 * and name pairs. The pairs cover the input and output sides, same-state and other-state cases
 * with their reverse variants, and C-form. Only the data-layer hooks are declared here:
 * __TableName returns a view name and GetDefaultSort orders rows by TaxGroupItemId, with no
 * GetQuery of its own.
 */
using System;
using Unibase.Data.Sql;
using Unibase.Data.Schema;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Taxes.Infos
{
    [Serializable]
    public class TaxGroupItem : BaseInfo, IInfo
    {
        #region Properties

        public long TaxGroupItemId { get; set; }
        public string TaxGroupItemName { get; set; }
        /// <summary>
        /// StateIds is held as one string, not as a list of ids.
        /// </summary>
        public string StateIds { get; set; }
        public string StateName { get; set; }
        public int CountryId { get; set; }
        public string CountryName { get; set; }
        public string Description { get; set; }
        public long InputStateTaxGroupId { get; set; }
        public string InputStateTaxGroupName { get; set; }
        public long OutputStateTaxGroupId { get; set; }
        public string OutputStateTaxGroupName { get; set; }
        public long InputOtherStateTaxGroupId { get; set; }
        public string InputOtherStateTaxGroupName { get; set; }
        public long OutputOtherStateTaxGroupId { get; set; }
        public string OutputOtherStateTaxGroupName { get; set; }

        /// <summary>
        /// Input and output C-form pairs. Unlike the state pairs, they have no reverse
        /// counterparts.
        /// </summary>
        public long InputCFormTaxGroupId { get; set; }
        public string InputCFormTaxGroupName { get; set; }
        public long OutputCFormTaxGroupId { get; set; }
        public string OutputCFormTaxGroupName { get; set; }
        
        /// <summary>
        /// Reverse counterparts of the four same-state and other-state pairs above, named the same
        /// way with Reverse added.
        /// </summary>
        public long InputStateReverseTaxGroupId { get; set; }
        public string InputStateReverseTaxGroupName { get; set; }
        public long OutputStateReverseTaxGroupId { get; set; }
        public string OutputStateReverseTaxGroupName { get; set; }
        public long InputOtherStateReverseTaxGroupId { get; set; }
        public string InputOtherStateReverseTaxGroupName { get; set; }
        public long OutputOtherStateReverseTaxGroupId { get; set; }
        public string OutputOtherStateReverseTaxGroupName { get; set; }
        public string Code { get; set; }
        #endregion

        #region IInfo Members
        public enum Property
        {
            TaxGroupItemId,
            TaxGroupItemName,
            StateId,
            InputStateTaxGroupId,
            OutputStateTaxGroupId,
            InputOtherStateTaxGroupId,
            OutputOtherStateTaxGroupId,
            CountryId,
            InputStateReverseTaxGroupId,
            OutputStateReverseTaxGroupId,
            InputOtherStateReverseTaxGroupId,
            OutputOtherStateReverseTaxGroupId,
            TenantId
        }

        public string __TableName
        {
            get { return "vw_GalmelioTransact_TaxGroupItemInfo"; }
        }

        public SortList GetDefaultSort()
        {
            SortList list = new SortList();
            // Sorts by the item id alone.
            list.Add(new Sort("TaxGroupItemId"));
            return list;
        }
        #endregion

      
      
    }
}
