/*
 * Read model for support settings. GetQuery is a plain select on galmeliosupport_settings with no
 * joins, and GetDefaultSort orders by settingid ascending.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Unibase.Platform.Data;
using Unibase.Core;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace Galmelio.Support.Infos
{
	public class Setting : BaseInfo, IInfo
	{
		#region Property Enum

		[Serializable]
		public enum Property
		{
			SettingId,
			SettingName,
			OrgTypeId,
			StatusId,
			TagIds
		}
		#endregion

		#region Public Variables

		public long SettingId { get; set; }
		public string SettingName { get; set; }
		public int OrgTypeId { get; set; }

		public long TagCategoryId { get; set; }
		public long TagGroupId { get; set; }
		/// <summary>
		/// TagIds is a single string, while TagList holds Tag objects from the forms platform.
		/// GetQuery joins no tag table, so the query itself does not fill TagList.
		/// </summary>
		public string TagIds { get; set; }
		public string Tagids_Text { get; set; }
		public long DefaultTicketGroupId { get; set; }
		public long RootParentId { get; set; }
		public List<Unibase.Platform.Forms.Infos.Tag> TagList { get; set; }

		#endregion

		public string __TableName => "galmeliosupport_settings";

		public SortList GetDefaultSort()
		{
			SortList sort = new SortList();
			sort.Add(new Sort("settingid", Unibase.Data.Enums.SortOrder.Ascending));
			return sort;
		}

		public override Select GetQuery()
		{
			return new Select("galmeliosupport_settings");
		}
	}
}
