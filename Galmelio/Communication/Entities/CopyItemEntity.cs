/*
 * Maps one row of the copy-item table, tying a named item and an integer index to a template by
 * TemplateId; the database assigns CopyItemId as an identity.
 */
using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galmelio.Communication.Entities
{
	[Table("GalmelioCommunications_CopyItems")]
	[Audit(false)]
	internal class CopyItemEntity:BaseEntity, IEntity<long>
	{
		// Column Id
		[Column("CopyItemId")]
		[Key]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public long __Id { get; set; }

		[Required]
		public long TemplateId { get; set; }

		[Required]
		public string CopyItemName { get; set; }

		/// <summary>
		/// Required does not reject 0 on a non-nullable int, so an unset index is saved as 0.
		/// </summary>
		[Required]
		public int ItemIndex { get; set; }

		// column definitions
		public string __PkColumn{ get { return "CopyItemId"; } }
		public string __TableName{ get{
			return "GalmelioCommunications_CopyItems";
		} }

	}
}
