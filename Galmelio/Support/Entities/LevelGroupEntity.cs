/*
 * Entity for the galmeliosupport_levelgroups table keyed by levelgroupid through __Id.
 * IssueGroupId is the column the LevelMemberUsers query joins to issue groups.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Support.Entities
{
	public class LevelGroupEntity : BaseEntity, IEntity<long>, IEntity
	{
		#region Public Variables

		public long __Id { get; set; }

		public string LevelGroupName { get; set; }
		public long SeriesId { get; set; }
		public string Code { get; set; }
		public long IssueGroupId { get; set; }
		public string Description { get; set; }
		#endregion

		public string __TableName => "galmeliosupport_levelgroups";

		public string __PkColumn => "levelgroupid";
	}


}
