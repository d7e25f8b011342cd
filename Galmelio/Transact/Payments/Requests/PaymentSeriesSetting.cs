/*
 * Serializable request holding one named setting for a payment series, with the series, journal
 * type, branch, ledger and payment mode it relates to. Value is a string, so any typed setting has
 * to be parsed by whoever reads it.
 */
using System;
using Unibase.Platform.Data;
namespace Galmelio.Transact.Payments.Requests
{
    [Serializable]
    public class PaymentSeriesSetting : BaseRequest
    {
        public long PaymentSeriesId { get; set; }
        public long SeriesId { get; set; }
        public int JournalTypeId { get; set; }
        public long BranchId { get; set; }
        public long LedgerId { get; set; }
        public int PaymentModeId { get; set; }
        public string SettingName { get; set; }
        public string LedgerName { get; set; }
        public string VersionGuid { get; set; }
        public string Value { get; set; }
    }
}
