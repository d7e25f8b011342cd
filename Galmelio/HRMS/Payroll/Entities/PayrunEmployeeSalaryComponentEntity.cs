/*
 * Holds one salary component line for an employee within a pay run, stored in
 * galmeliopayroll_payrunemployeesalarycomponents and linked through PayRunEmployeeId. It keeps
 * BaseAmount and Amount side by side with a Reason text, and no code here computes one amount from
 * the other.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Hrms.Payroll.Entities
{
    [Serializable]
    [Table("galmeliopayroll_payrunemployeesalarycomponents")]

    public class PayrunEmployeeSalaryComponentEntity : BaseEntity, IEntity<long>
    {
        public long InstalledAppId { get; set; }
        public long PayRunEmployeeId { get; set; }
        public long SalaryComponentId { get; set; }
        /// <summary>
        /// This is long, while the property of the same name on EmployeeSalaryComponentEntity is
        /// int, so copying a value from here into that one needs an explicit cast.
        /// </summary>
        public long SalaryComponentTypeId { get; set; }
        public decimal Amount { get; set; }
        public decimal BaseAmount { get; set; }
        public string Reason { get; set; }
        /// <summary>
        /// Must stay equal to the Column attribute on __Id below.
        /// </summary>
        public string __PkColumn => "payrunempsalarycomponentid";

        /// <summary>
        /// Maps the generic key to the payrunempsalarycomponentid column, which matches __PkColumn.
        /// </summary>
        [Column("payrunempsalarycomponentid")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long __Id { get; set; }

        public string __TableName => "galmeliopayroll_payrunemployeesalarycomponents";

        public override bool __IsIdentity => true;
    }
}
