/*
 * Maps one row of the galmeliotransact_subscriptionorders table, keyed by the subscriptionorderid
 * column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Subscriptions.Entities
{
	/// <summary>
	/// A subscription order: the plan item, tenure and organisation a subscribed user bought.
	/// </summary>
	[Serializable]
	[Table("galmeliotransact_subscriptionorders")]
	public class SubscriptionOrderDetails : BaseEntity, IEntity<long>
	{
		/// <summary>
		/// __Id carries the key. __PkColumn and __TableName repeat the same column and table names
		/// as text, so they must change together with these attributes.
		/// </summary>
		[Key]
		[Column("subscriptionorderid")]
		public long __Id { get; set; }
		public string __PkColumn => "subscriptionorderid";
		public string __TableName => "galmeliotransact_subscriptionorders";
		public long SubscriptionOrderId { get; set; }
		public long BranchId { get; set; }
		public long OrganizationId { get; set; }
		public long PlanItemId { get; set; }
		public long BizOrderId { get; set; }
		public int TenureId { get; set; }
		public int TenurePeriod { get; set; }
		public long SubscriptionsUserId { get; set; }

		/// <summary>
		/// Returns false even when __Id is still 0.
		/// </summary>
		public bool IsTransient()
		{
			return false;
		}
	}
}
