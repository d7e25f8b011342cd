/*
 * Carries a ledger group's id, name, code, series, installed app and an int ledger type, each as a
 * plain settable property.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Accounting.Requests
{
    [Serializable]
    public class LedgerGroup : BaseRequest
    {
        public long LedgerGroupId { get; set; }
        public long SeriesId { get; set; }
        public long InstalledAppId { get; set; }
        public string LedgerGroupName { get; set; }
        public string Code { get; set; }
        public int LedgerTypeId { get; set; }
    }
}
