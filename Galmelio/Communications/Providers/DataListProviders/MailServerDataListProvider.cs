/*
 * Lists the mailboxes of one mail account as an API-type data list. Its properties return fixed
 * values: empty query, search, contact and sort strings, null parameters and no stored procedure.
 * Only GetData does real work, using the username and password it is given.
 */
using Galmelio.Communications.Resources;
using System.Collections.Generic;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Enums;
using Unibase.Platform.DataSources.Providers;
using Unibase.Platform.Keys;

namespace Galmelio.Communications.Providers.DataListProviders
{
    public class MailServerDataListProvider : BaseDataListProvider, IDataListProvider
    {
        #region  Public Properties
        public Package ClassPackage
        {
            get
            {
                return new Package("Galmelio.MailServer.DataListProviders.MailServerDataListProvider, Galmelio.MailServer");
            }
        }
        public string DataListName
        {
            get
            {
                return "MailServer";
            }
        }
        public string QueryString
        {
            get
            {
                return "";
            }
        }
        /// <summary>
        /// PlatformProvider, together with the empty QueryString, means the rows come from GetData
        /// rather than from a query text.
        /// </summary>
        public QueryType QueryType
        {
            get
            {
                return QueryType.PlatformProvider;
            }
        }
        public UniqueKey UniqueKey
        {
            get
            {
                return DataLists.MailServer;
            }
        }
        public DataListType DataListType
        {
            get
            {
                return DataListType.API;
            }
        }
        public string SearchColumns
        {
            get
            {
                return "";
            }
        }
        public string ContactColumns
        {
            get
            {
                return "";
            }
        }
        public string SortBy
        {
            get
            {
                return "";
            }
        }
        public string Parameters
        {
            get
            {
                // Null rather than an empty string, unlike the other text properties here.
                return null;
            }
        }
        public bool IsStoredProcedure
        {
            get
            {
                return false;
            }
        }
        #endregion
        #region GetData
        /// <summary>
        /// The selectRequest argument is not used, so paging or sorting it carries does not change
        /// the returned list.
        /// </summary>
        public override object GetData(SelectRequest selectRequest, IDictionary<string, object> parameters)
        {
            // The provider is resolved again on each call, using the registration name "UniMail".
            UniMail.Providers.IMailProvider mailProvider = Unibase.Dependency.DependencyConfig.Resolve<UniMail.Providers.IMailProvider>("UniMail");
            // Both "username" and "password" keys must be present with non-null values, or the
            // lookup or ToString call throws before any mail access happens.
            UniMail.Security.User mailUser = new UniMail.Security.User
            (
                parameters["username"].ToString(),
                parameters["password"].ToString()
            );
            // The provider's result is returned exactly as it came back, without copying or
            // filtering.
            var list = mailProvider.ListOfMailBoxes(mailUser);
            return list;
        }
        #endregion
    }
}
