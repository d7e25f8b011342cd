/*
 * Info model for an SMS sender account under a provider, with its credentials, API key and default
 * flag. GetQuery reads the senders table joined to the providers table, so each row also carries
 * the provider's name and URLs. The default sort is by smssendername descending, Z before A.
 */
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;

namespace  Galmelio.Communication.Infos
{
	public class SmsSender : BaseInfo, IInfo
	{
		#region Properties
		public long SmsSenderId { get; set; }
		public string SmsSenderName { get; set; }
        public string OutGoingUrl { get; set; }
        public string InComingUrl { get; set; }
        public bool IsDefault { get; set; }
        public string SmsProviderName { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public string ApiKey { get; set; }
		public long SmsProviderId { get; set; }
		#endregion
		public enum Property
		{
			SmsSenderId,
			SmsTypeId,
			Username,
			password,
			ApiKey,
			IsDefault,
			Name,
			TenantId,
			SmsProviderId,
			SmsSenderName
		}
		/// <summary>
		/// __TableName names a view, whereas GetQuery builds its own join from the base tables.
		/// </summary>
		public string __TableName { get { return "vw_galmeliocommunications_smssendersinfo"; } }
		public SortList GetDefaultSort()
		{
			SortList sortList = new SortList
			{
				new Sort("smssendername", Unibase.Data.Enums.SortOrder.Descending)
			};
			return sortList;
		}
		public override Select GetQuery()
		{
			// The last three columns come from the providers table and match SmsProviderName,
			// InComingUrl and OutGoingUrl by name.
			string[] smssenderColumns =
			{
				"galmeliocommunications_smssenders.smssenderid",
				"galmeliocommunications_smssenders.smssendername",
				"galmeliocommunications_smssenders.username",
				"galmeliocommunications_smssenders.password",
				"galmeliocommunications_smssenders.apikey",
				"galmeliocommunications_smssenders.isdefault",
				"galmeliocommunications_smssenders.smsproviderid",
				"galmeliocommunications_smssenders.tenantid",
				"galmeliocommunications_smssenders.versionguid",
				"galmeliocommunications_smssenders.statusid",
				"galmeliocommunications_smsproviders.smsprovidername",
				"galmeliocommunications_smsproviders.incomingurl",
				"galmeliocommunications_smsproviders.outgoingurl"
			};

			// Because this is an inner join, a sender whose smsproviderid has no provider row is
			// left out of the results.
			Select selQuery = new Select("galmeliocommunications_smssenders").Columns(smssenderColumns)
				.InnerJoin("galmeliocommunications_smsproviders", Exp.EqColumns("galmeliocommunications_smssenders.smsproviderid", "galmeliocommunications_smsproviders.smsproviderid"));
			return selQuery;
		}
	}
}
