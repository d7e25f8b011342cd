/*
 * Maps a voucher row that holds only a stage and an installed app beside its key, with
 * __IsIdentity overridden to false, unlike JournalEntity.
 */
using Unibase.Platform.Data;
using System.Data.Common;

namespace Galmelio.Transact.Accounting.Entities
{
    public class VoucherEntity :BaseEntity, IEntity<long>
    {
        public long __Id { get; set; }
        public long StageId { get; set; }
        public long InstalledAppId { get; set; }
        public string __TableName => "GalmelioTransact_Vouchers";
        public string __PkColumn => "VoucherId";
        public override bool __IsIdentity => false;
    }
}
