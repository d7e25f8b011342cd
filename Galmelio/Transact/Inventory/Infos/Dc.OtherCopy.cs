/*
 * Defines the Dc data model on the platform's Model base, holding a record's key, number, date,
 * type, branch, account and cancel and transfer flags. DcManager reads DcTypeId and IsTransfer
 * from it to pick the stock status for serial numbers.
 */
namespace Galmelio.Transact.Inventory.Infos
{
	public class Dc
		: Unibase.Platform.Data.Model
	{
		/// <summary>
		/// Enum of Dc field names. It does not match the properties one for one: it has DcDate
		/// where the property below is DCDate, and it lists names with no property here.
		/// </summary>
		public enum Property
		{
			DcId,
			DcNo,
			DcDate,
			DcTypeId,
			Reference,
			OurBankAccountId,
			SkyId,
			BranchId,
			CustomerOrVendorId,
			ContractId,
			CurrencyId,
			CurrencyRate,
			IsFinalized,
			FinalizedOn,
			FinalizedBy,
			IsCancelled,
			CancelledOn,
			CancelledBy,
			IsMigrated,
			RefDcId,
			CanceledRemarks,
			AccountId
		}

		public long DcId
		{
			get;
			set;
		}

		public string? DcNo
		{
			get;
			set;
		}

		public long SkyId
		{
			get;
			set;
		}

		public string? Reference
		{
			get;
			set;
		}

		public string? Remarks
		{
			get;
			set;
		}

		public long? RemarksId
		{
			get;
			set;
		}

		public long BranchId
		{
			get;
			set;
		}

		public long AccountId
		{
			get;
			set;
		}

		public System.DateTime? DCDate
		{
			get;
			set;
		}

		/// <summary>
		/// DcManager branches on the values 1 and 2 of this field.
		/// </summary>
		public int DcTypeId
		{
			get;
			set;
		}

		public bool IsCancelled
		{
			get;
			set;
		}

		/// <summary>
		/// ChangeSerialNoStageAsync combines this flag with DcTypeId to choose between stock status
		/// 9 and status 1.
		/// </summary>
		public bool IsTransfer
		{
			get;
			set;
		}
	}
}
