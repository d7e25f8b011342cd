/*
 * Maps one template row: its name and text under a template provider, a system-defined flag, a
 * reference string, and optional image, file, apply-type, data-list and series values; the
 * database assigns TemplateId.
 */
using System.Collections.Generic;
using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galmelio.Communication.Entities
{
	[Table("GalmelioCommunications_Templates")]
	[Audit(false)]
	internal class TemplateEntity:BaseEntity, IEntity<long>
	{
		// Column Id
		[Column("TemplateId")]
		[Key]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public long __Id { get; set; }

		[Required]
		public long TemplateProviderId { get; set; }

		[Required]
		public string TemplateName { get; set; }
		[Required]
		public string TemplateText { get; set; }

		[Required]
		public bool IsSystemDefined { get; set; }

		[Required]
		public string RefGuid { get; set; }
		public string TemplateImageUrl{ get; set; }
		/// <summary>
		/// Stored as a plain int; Template.GetQuery labels 1 as Print, 2 as PDF and any other
		/// value, including an unset 0, as Print &amp; PDF.
		/// </summary>
		public int TemplateApplyType { get; set; }
		public string TemplateFileName { get; set; }
		public long DataListId { get; set; }

		public string Code { get; set; }
		public long SeriesId { get; set; }

		// column definitions
		public string __PkColumn{ get { return "TemplateId"; } }
		public string __TableName{ get{
			return "GalmelioCommunications_Templates";
		} }
		[NotMapped]
		public List<string> ContactColumns {
			get { return new List<string> { "CreatedBy"};}
		}
	}

}
