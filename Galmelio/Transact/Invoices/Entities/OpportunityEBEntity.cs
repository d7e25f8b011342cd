/*
 * Maps one row of the GalmelioTransact_Eb table, linking an order, invoice, item and contact with
 * a volume under a database-generated key.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Invoices.Entities
{
	[Table("GalmelioTransact_Eb")]
	[Serializable]
	public class OpportunityEBEntity : BaseEntity, IEntity<long>
	{
		[Column("EbId")]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public long __Id { get; set; }
		public long OrderId { get; set; }
		public long EBContactId { get; set; }
		public decimal Volume { get; set; }
		public long ItemId { get; set; }
		public long InvoiceId { get; set; }
		public int FillType { get; set; }
		public string Notes { get; set; }
		public long InstalledAppid { get; set; }
		public string __PkColumn { get { return "EbId"; } }
		public string __TableName { get { return "GalmelioTransact_Eb"; } }
		/// <summary>
		/// Marks the key as an identity, matching the DatabaseGenerated attribute on __Id, just as
		/// the two strings above must match the Column and Table attributes.
		/// </summary>
		public override bool __IsIdentity => true;
	}
}
