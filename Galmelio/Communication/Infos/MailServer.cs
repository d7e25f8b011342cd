/*
 * Info model for a mail server's settings: separate incoming and outgoing host names,
 * authentication types and ports, with distinct SSL port numbers and flags for SSL and default
 * credentials. The default sort lists servers by ServerName ascending.
 */
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using System.Collections.Generic;

namespace  Galmelio.Communication.Infos
{
	public class MailServer : BaseInfo, IInfo
	{
		#region Properties
		public long MailServerId { get; set; }
		public string ServerName { get; set; }
		public string OutServerName { get; set; }
		public string InServerName { get; set; }
		public int OutAuthTypeId { get; set; }
		public int InAuthTypeId { get; set; }
		public int InPortNo { get; set; }
		public int OutPortNo { get; set; }
		public int InSslPortNo { get; set; }
		public int OutSslPortNo { get; set; }
		public bool RequiresSsl { get; set; }
		public int ServerTypeId { get; set; }
		public bool IsDefaultCredentials { get; set; }
		#endregion
		/// <summary>
		/// Name is an enum entry without a matching property; the property is called ServerName.
		/// </summary>
		public enum Property
		{
			MailServerId,
			Name,
			OutServerName,
			InServerName,
			ServerTypeId
		}
		/// <summary>
		/// This is the same table that MailAccount.GetQuery joins to read servername.
		/// </summary>
		public string __TableName { get { return "galmeliocommunications_mailservers"; } }
		#region Default Sort
		/// <summary>
		/// Get Default Sort
		/// </summary>
		/// <returns>Sort List</returns> 
		public SortList GetDefaultSort()
		{
			SortList sortList = new SortList
			{
				new Sort("ServerName", Unibase.Data.Enums.SortOrder.Ascending)
			};
			return sortList;
		}
		#endregion
	}
}
