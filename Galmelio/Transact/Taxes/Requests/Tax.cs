/*
 * Serializable request carrying one tax definition: its group, code, rate type and status, the
 * validity dates, the rate and percentage, and the ledger it posts to. The ledger can be given
 * either as a single LedgerId or as a BranchList of branch-to-ledger mappings. The request also
 * carries display strings and string copies of dates next to their typed values.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Taxes.Requests
{
    [Serializable]
    public class Tax : BaseRequest
    {
        public long TaxId { get; set; }
        public long TaxGroupId { get; set; }
        public long TaxCodeId { get; set; }
        public int TaxApplyon { get; set; }
        public int TaxStatusId { get; set; }
        public Int32 TaxRateTypeId { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
        public int DisplayIndex { get; set; }
        public decimal AmountPercent { get; set; }
        public long ParentId { set; get; }
        public decimal Rate { set; get; }
        /// <summary>
        /// Text forms of rate and percentage, set independently of the decimal Rate and
        /// AmountPercent; nothing here keeps them in step.
        /// </summary>
        public String TaxRate { set; get; }
        public String DisplayPercent { set; get; }

        public String DisplayText { set; get; }
        public String Branches { set; get; }
        /// <summary>
        /// Per-branch ledger mappings, each a Requests.BranchWiseLedger, kept beside the single
        /// LedgerId.
        /// </summary>
        public List<BranchWiseLedger> BranchList { set; get; }

        public long LedgerId { get; set; }
        public bool IsBranchWiseLedger { set; get; }

        public long BranchWiseLedgerId { set; get; }
        public string UpdateGuid { set; get; }
        public string LedgerName { set; get; }
        public String TaxCodeName { set; get; }
        public bool IsPortabilityProvider { set; get; }
        public bool TCSPANNoAvail { set; get; }
        public DateTime FromDate { set; get; }
        public DateTime ToDate { set; get; }
        /// <summary>
        /// String copies of FromDate and ToDate; they are separate auto-properties, not derived
        /// from the DateTime values.
        /// </summary>
        public String _FromDate { set; get; }
        public String _ToDate { set; get; }
        public String TaxRateType { set; get; }
    }
}
