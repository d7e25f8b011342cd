/*
 * Holds one row of galmeliopayroll_employeesalarycomponents, which is an amount tied to an
 * employee salary and a salary component, along with monthly and annual figures. The row key
 * appears twice, as EmployeeSalaryComponentId and as __Id, and both point at the same column.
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
    [Table("galmeliopayroll_employeesalarycomponents")]
    public class EmployeeSalaryComponentEntity : BaseEntity, IEntity<long>
    {

        public long EmployeeSalaryId { get; set; }
        public long SalaryComponentId { get; set; }
        public long EmployeeSalaryComponentId { get; set; }
        public int SalaryComponentTypeId { get; set; }
        /// <summary>
        /// Amount, AmountMonthly and AmountAnnually are separate stored values, and nothing here
        /// derives one from another.
        /// </summary>
        public decimal Amount { get; set; }
        public decimal AmountMonthly { get; set; }
        public decimal AmountAnnually { get; set; }
        public string deviceid { get; set; }
        /// <summary>
        /// This plain string must stay equal to the Column attribute on __Id.
        /// </summary>
        public string __PkColumn => "EmployeeSalaryComponentId";
        /// <summary>
        /// Maps the generic key to the EmployeeSalaryComponentId column, which matches __PkColumn.
        /// </summary>
        [Column("EmployeeSalaryComponentId")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long __Id { get; set; }
        public string __TableName => "galmeliopayroll_employeesalarycomponents";
        public override bool __IsIdentity => true;

    }

}
