/*
 * Entity for the galmeliosupport_issuegroups table: __TableName and __PkColumn give the data layer
 * the table and its key column issuegroupid, and __Id carries that key's value.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Support.Entities
{
	public class IssueGroupEntity : BaseEntity, IEntity<long>, IEntity
	{
		#region Public Variables

		public long __Id { get; set; }

		public string IssueGroupName { get; set; }
		public string Code { get; set; }
		public int ShowTypeId { get; set; }
		public long SeriesId { get; set; }
		public string Description { get; set; }
		#endregion

		public string __TableName => "galmeliosupport_issuegroups";

		public string __PkColumn => "issuegroupid";
	}


}
