/*
 * Maps one row of the galmeliotransact_subscriptionsuser table to a serializable, audited entity.
 * The entity holds a subscriber's contact details, plan and tenure, order identifiers, total
 * amount and payment flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Subscriptions.Entities
{
	[Serializable]
	[Table("galmeliotransact_subscriptionsuser")]
	[Audit(true)]
	public class SubscriptionUserEntities : BaseEntity, IEntity<long>
	{
		/// <summary>
		/// The key column subscriptionsuserid uses DatabaseGeneratedOption.None, so the database
		/// does not produce it and the value must be set before insert.
		/// </summary>
		[Key]
		[Column("subscriptionsuserid")]
		[DatabaseGenerated(DatabaseGeneratedOption.None)]
		public long __Id { get; set; }
		/// <summary>
		/// Both of these names repeat the literals in the Column and Table attributes, so a rename
		/// has to change each place.
		/// </summary>
		public string __PkColumn => "subscriptionsuserid";
		public string __TableName => "galmeliotransact_subscriptionsuser";

		public long SubscriptionsUserId { get; set; }
		public string UserName { get; set; }
		public string Email { get; set; }
		public string ContactNumber { get; set; }
		public string Organigationname { get; set; }
		public long PlanId { get; set; }
		public int TenureId { get; set; }
		public string OrderObject { get; set; }
		public string OrderId { get; set; }
		public string OrderToken { get; set; }
		public decimal TotalAmount { get; set; }
		public long Installedappid { get; set; }
		public string AddressLine1 { get; set; }
		public string City { get; set; }
		public string GSTNO { get; set; }
		public int TenurePeriod { get; set; }
		public int SubscriptionUserCount { get; set; }
		public bool PaymentStatus { get; set; }

		/// <summary>
		/// Always false, so every instance is treated as not transient, whatever __Id holds.
		/// </summary>
		public bool IsTransient()
		{
			return false;
		}
		

	}

}
