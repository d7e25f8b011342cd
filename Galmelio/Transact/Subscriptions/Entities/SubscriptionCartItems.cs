using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Subscriptions.Entities
{
	/// <summary>
	/// One item put in the cart, tied to the registration mail and token it was chosen under.
	/// </summary>
	[Serializable]
	[Table("galmeliotransact_subscriptioncartitems")]
	public class SubscriptionCartItems : BaseEntity, IEntity<long>
	{
		[Key]
		[Column("cartitemid")]
		public long __Id { get; set; }
		public string __PkColumn => "cartitemid";
		public string __TableName => "galmeliotransact_subscriptioncartitems";
		public long CartItemId { get; set; }
		public string RegisterMail { get; set; }
		public string RegisterToken { get; set; }
		public long ItemId { get; set; }
		public bool IsMail { get; set; }

		public bool IsTransient()
		{
			return false;
		}
	}
}
