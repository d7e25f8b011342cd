/*
 * Maps one template-provider row: a required display name plus optional class, notes, code,
 * system, group and view names, a series id and a string AppProviderId; the database assigns
 * TemplateProviderId.
 */
using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;

namespace Galmelio.Communication.Entities
{
	[Table("GalmelioCommunications_TemplateProviders")]
	[Audit(false)]
	internal class TemplateProviderEntity:BaseEntity, IEntity<long>
	{
		// Column Id
		[Column("TemplateProviderId")]
		[Key]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public long __Id { get; set; }
		public string ProviderClass { get; set; }
		public string Notes { get; set; }
		public string Code { get; set; }

		public string SystemName { get; set; }

		[Required]
		public string TemplateProviderName { get; set; }

		public string GroupName { get; set; }

		public string ViewName { get; set; }
		public long SeriesId { get; set; }
		public string AppProviderId { get; set; }

		// column definitions
		public string __PkColumn{ get { return "TemplateProviderId"; } }
		public string __TableName{ get{
			return "GalmelioCommunications_TemplateProviders";
		} }
		/// <summary>
		/// Not mapped to a column; each read builds a new one-item list naming CreatedBy, so
		/// changes made to the returned list are lost.
		/// </summary>
		[NotMapped]
		public List<string> ContactColumns {
			get { return new List<string> { "CreatedBy"};}
		}
	}
}
