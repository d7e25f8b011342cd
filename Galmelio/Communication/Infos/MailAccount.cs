/*
 * Info model for a user's login on a mail server. GetQuery selects the account columns and joins
 * the servers table on mailserverid to fill ServerName, and GetDefaultSort lists accounts
 * alphabetically by UserName.
 */
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace  Galmelio.Communication.Infos
{
	public class MailAccount : BaseInfo, IInfo
	{
		#region Properties
		public long MailAccountId { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public bool IsDefault { get; set; }
		public long MailServerId { get; set; }
		public string ServerName { get; set; }
		public long UserId { get; set; }
		#endregion
		public enum Property
		{
			MailAccountId,
			Name,
			IsDefault,
			MailServerId,
			UserName,
			UserId,
		}
		public string __TableName { get { return "galmeliocommunications_mailaccounts"; } }
		#region Default Sort
		public SortList GetDefaultSort()
		{
			SortList sortList = new SortList{new Sort("UserName", Unibase.Data.Enums.SortOrder.Ascending)};
			return sortList;
		}
		#endregion
		public override Select GetQuery()
		{
			// The query also selects tenantid, versionguid and statusid, which this class does not
			// declare as properties; servername is the only column taken from the joined table.
			var mailAccountColumns=new string[]{"galmeliocommunications_mailaccounts.mailaccountid",
				"galmeliocommunications_mailaccounts.username",
				"galmeliocommunications_mailaccounts.password",
				"galmeliocommunications_mailaccounts.isdefault",
				"galmeliocommunications_mailaccounts.mailserverid",
				"galmeliocommunications_mailaccounts.tenantid",
				"galmeliocommunications_mailaccounts.versionguid",
				"galmeliocommunications_mailaccounts.statusid",
				"galmeliocommunications_mailaccounts.userid",
				"galmeliocommunications_mailservers.servername" };
			// The inner join drops any account whose mailserverid has no row in
			// galmeliocommunications_mailservers, so such accounts never appear in results built
			// on this query.
			Select selQuery = new Select("galmeliocommunications_mailaccounts").Columns(mailAccountColumns)
			.InnerJoin("galmeliocommunications_mailservers", Exp.EqColumns("galmeliocommunications_mailaccounts.mailserverid", "galmeliocommunications_mailservers.mailserverid"));
			return selQuery;
		}
	}
}
