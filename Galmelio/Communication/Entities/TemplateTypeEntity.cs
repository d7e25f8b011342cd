/*
 * Maps a template type whose int key the database does not generate, so each insert must supply
 * TemplateTypeId itself.
 */
using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galmelio.Communication.Entities
{
	[Table("GalmelioCommunications_TemplateTypes")]
	[Audit(false)]
	internal class TemplateTypeEntity : BaseEntity, IEntity<int>
	{
		// Column Id
		[Key]
		[Column("TemplateTypeId")]
		[DatabaseGenerated(DatabaseGeneratedOption.None)]
		public int __Id { get; set; }

		[Required]
		public string TemplateTypeName { get; set; }

		// column definitions
		public string __PkColumn { get { return "TemplateTypeId"; } }
		/// <summary>
		/// Reports false to match DatabaseGeneratedOption.None on __Id, and NotMapped keeps it out
		/// of the column set.
		/// </summary>
		[NotMapped]
		public override bool __IsIdentity { get { return false; } }
		
		public string __TableName { get { return "GalmelioCommunications_TemplateTypes"; } }
	}
}
