/*
 * Maps one row of the GalmelioTransact_InvoiceTaxAllocs table, tying a tax code and its amounts to
 * an invoice item under a database-generated key.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Invoices.Entities
{
	[Table("GalmelioTransact_InvoiceTaxAllocs")]
	[Serializable]
	internal class InvoiceTaxAllocEntity : BaseEntity, IEntity<long>
	{
		[Column("InvoiceTaxAllocId")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public long __Id { get; set; }
		public long InvoiceItemId { get; set; }
		public long TaxCodeId { get; set; }
		public decimal TaxAmount { get; set; }
		public decimal AssessableAmt { get; set; }
		public decimal Adjustment { get; set; }
		public decimal AssesableAdjustment { get; set; }
		public string Notes { get; set; }
		public bool IsExcise { get; set; }
		/// <summary>
		/// These strings repeat the Column and Table attribute values, so renaming the table or key
		/// column means changing both places.
		/// </summary>
		public string __PkColumn { get { return "InvoiceTaxAllocId"; } }
		public string __TableName { get { return "GalmelioTransact_InvoiceTaxAllocs"; } }
	}
}
