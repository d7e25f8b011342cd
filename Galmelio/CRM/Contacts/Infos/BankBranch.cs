/*
 * Holds one bank branch row: its own id, the id of its bank, the branch address, the IFSC code,
 * and the city and bank names as text, with __TableName naming the source it maps to. No GetQuery
 * override is declared here. Row order comes only from GetDefaultSort.
 */
using System;
using System.Data.Common;

using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;

using Unibase.Platform.Common;
using Unibase.Platform.Data;
using Unibase.Platform;

using Unibase.Data;
namespace Galmelio.CRM.Contacts.Infos
{
    /// <summary>
    ///   Represents a entity - BankBranch. It is a serializable object and schema. 
    /// </summary>
    [Serializable]
    public class BankBranch : BaseInfo, IInfo
    {
        public long BankBranchId { get; set; }
        public long BankId { get; set; }
        public string BranchAddress { get; set; }
        public string IFSCCode { get; set; }
        public string CityName { get; set; }
        public string BankName { get; set; }

        
        public string __TableName 
        {
            get
            {
                return "vw_galmeliotransact_bankbranches";
            }
        }
        /// <summary>
        /// Builds a fresh one-entry SortList on each call, keyed on the bankbranchId column. The
        /// string is handed to Sort exactly as written.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            sorts.Add(new Sort("bankbranchId"));
            return sorts;
        }
        

        /// <summary>
        ///   Represents the schema properties of the BankBranch entity.
        /// </summary>
        public enum Property
        {
            BankBranchId,
            BankId,
            IFSCCode
        }
		

    }
}
