/*
 * Serializable request form of a tax's branch-to-ledger mapping: ids, display names and an update
 * guid. BranchList nests further instances of this same type, so one request can carry several
 * mappings.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Taxes.Requests
{
    [Serializable]
    public class BranchWiseLedger : BaseRequest
    {
        #region "-- Properties --"
        public long BranchWiseLedgerId { get; set; }
        public long TaxId { get; set; }
        public long BranchId { get; set; }
        public long LedgerId { get; set; }
        public string BranchName { get; set; }
        public string LedgerName { get; set; }
        public string UpdateGuid { get; set; }
        public List<BranchWiseLedger> BranchList { get; set; }
        #endregion
    }
}
