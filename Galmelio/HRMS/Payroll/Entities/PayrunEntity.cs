/*
 * Maps one row of the galmeliopayroll_payrun table to a pay run, keyed by the payrunid column,
 * with its name, type, the date range it covers, payment date, stage, series and code.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.HRMS.Payroll.Entities
{
    [Serializable]
    [Table("galmeliopayroll_payrun")]
    public class PayrunEntity : BaseEntity, IEntity<long>
    {
        [Column("payrunid")]
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.None)]
        public long __Id { get; set; }

        public long InstalledAppId { get; set; }
        public long StageId { get; set; }
        public string Reason { get; set; }
        public string PayRunName { get; set; }
        public int PayRunTypeId { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public DateTime PaymentDate { get; set; }
        public long SeriesId { get; set; }
        public string Code { get; set; }
        public string deviceid { get; set; }
        /// <summary>
        /// __PkColumn and __TableName repeat the names in the Column and Table attributes, so a
        /// rename must change both places.
        /// </summary>
        public string __PkColumn => "payrunid";
        public string __TableName => "galmeliopayroll_payrun";
        public override bool __IsIdentity => true;
    }
	
}
