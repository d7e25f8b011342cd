using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galmelio.Communication.Entities
{
	/// <summary>
	/// The table prefix is Unibase rather than Galmelio, and the info class keeps this same table
	/// name.
	/// </summary>
	[Table("UnibaseCommunications_AdditionalTokens")]
	[Audit(false)]
	internal class AdditionalTokenEntity:BaseEntity, IEntity<long>
	{
		// Column Id
		[Column("AdditionalTokenId")]
		[Key]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public long __Id { get; set; }

		/// <summary>
		/// Both fields are required; TemplateId links the token to its template.
		/// </summary>
		[Required]
		public string Token { get; set; }

		[Required]
		public long TemplateId { get; set; }

		// column definitions
		public string __PkColumn{ get { return "AdditionalTokenId"; } }
		public string __TableName{ get{
			return "UnibaseCommunications_AdditionalTokens";
		} }
	}
}
