using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Infos
{
	/// <summary>
	/// A flow of a challan type within an installed app: what the app does with challans of that
	/// type (FlowActionId, a DCFlowAction) and how (ActionType; 0 is the scheduled auto invoice).
	/// </summary>
	public class DcTypeFlow : BaseInfo, IInfo
	{
		public enum Property
		{
			DcTypeFlowId,
			DcTypeId,
			InstalledAppId,
			FlowActionId,
			ActionType
		}
		public long DcTypeFlowId { get; set; }
		public long DcTypeId { get; set; }
		public long InstalledAppId { get; set; }
		public int FlowActionId { get; set; }
		public int ActionType { get; set; }
		public string __TableName
		{
			get
			{
				return "GalmelioTransact_DcTypeFlows";
			}
		}
		public SortList GetDefaultSort()
		{
			var sort = new SortList();
			sort.Add(new Sort(nameof(Property.DcTypeFlowId), SortOrder.ASC));
			return sort;
		}
	}
}
