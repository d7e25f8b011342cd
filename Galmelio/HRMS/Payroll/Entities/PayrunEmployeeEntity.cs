/*
 * Holds one employee's place in a pay run, stored in galmeliopayroll_payrunemployees, linking
 * EmployeeId to PayRunId with a date range, status, reason and payment flag. The key column
 * payrunemployeeid is named twice: in the Column attribute on __Id and in __PkColumn.
 */
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galmelio.Hrms.Payroll.Entities
{
    [Serializable]
    [Table("galmeliopayroll_payrunemployees")]
    public class PayrunEmployeeEntity : BaseEntity, IEntity<long>
    {
        [Column("payrunemployeeid")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long __Id { get; set; }
        public long InstalledAppId { get; set; }
        public long EmployeeId { get; set; }
        public long PayRunId { get; set; }
        public string Reason { get; set; }
        public int PayRunStatusId { get; set; }
        /// <summary>
        /// FromDate and ToDate are non-nullable, so an unset value is DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string FirstName { get; set; }
        public bool IsPayment { get; set; }
        /// <summary>
        /// Repeats the column name from the attribute on __Id, so renaming the column means
        /// changing both.
        /// </summary>
        public string __PkColumn => "payrunemployeeid";

        public string __TableName => "galmeliopayroll_payrunemployees";

        public override bool __IsIdentity => true;
    }
}
