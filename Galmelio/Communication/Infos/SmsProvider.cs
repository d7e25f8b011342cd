/*
 * Info model for an SMS provider: its name, outgoing and incoming URLs, a series id and a code,
 * listed with the most recently updated first.
 */
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace  Galmelio.Communication.Infos
{
	public class SmsProvider : BaseInfo, IInfo
	{
		#region Properties
		public long SmsProviderId { get; set; }
		public string SmsProviderName { get; set; }
        public string OutGoingUrl { get; set; }
        public string InComingUrl { get; set; }
		public long SeriesId { get; set; }
		public string Code { get; set; }

		#endregion
		/// <summary>
		/// The enum uses OutUrlFormat and InUrlFormat where the properties are OutGoingUrl and
		/// InComingUrl, and has no entries for SeriesId or Code.
		/// </summary>
		public enum Property
		{
			SmsProviderId,
			SmsProviderName,
			VersionGuid,
			OutUrlFormat,
			InUrlFormat,
			TenantId,
			UniqueId,
			StatusId
		}
		public string __TableName { get { return "galmeliocommunications_smsproviders"; } }
		#region Default Sort
		public SortList GetDefaultSort()
		{
			SortList sortList = new SortList{new Sort("LastUpdatedDate", Unibase.Data.Enums.SortOrder.Descending)};
			return sortList;
		}
		#endregion
	}
}
