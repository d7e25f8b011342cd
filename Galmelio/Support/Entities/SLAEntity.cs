using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Support.Entities
{
    /// <summary>
    /// Internal entity with only the __Id key from IEntity&lt;long&gt;, plus the table and
    /// key-column names; it maps no other columns.
    /// </summary>
    class SLAEntity : BaseEntity, IEntity<long>, IEntity
    {
        #region Public Variables

		public long __Id { get; set; }

		#endregion

		public string __TableName => "galmeliosupport_issuegroups";

		public string __PkColumn => "issuegroupid";
	}


}
