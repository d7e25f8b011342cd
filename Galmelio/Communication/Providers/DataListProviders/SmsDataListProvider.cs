/*
 * Describes the Sms data list to the platform. Its rows come from a plain SQL select over the
 * galmeliocommunication_sms table, run against the report connection, searched and sorted by
 * sendername, with CreatedBy as the contact column.
 */
using Galmelio.Communications.Resources;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Enums;
using Unibase.Platform.DataSources.Providers;
using Unibase.Platform.Keys;
using System.Linq;

namespace Galmelio.Communication.Providers.DataListProviders
{
    public class SmsDataListProvider : BaseDataListProvider, IDataListProvider
    {
        /// <summary>
        /// Assembly-qualified type name in "type, assembly" form, under which the platform can
        /// locate this provider class.
        /// </summary>
        public Package ClassPackage { get { return new Package("Galmelio.Communication.Providers.DataListProviders.SmsDataListProvider, Galmelio.Communication.Objects"); } }

        public string DataListName { get { return "Sms"; } }

        public string QueryString { get { return "select * from galmeliocommunication_sms"; } }

        public QueryType QueryType { get { return QueryType.Sql; } }

        public UniqueKey UniqueKey { get { return DataLists.Sms; } }
        public DataListType DataListType { get { return DataListType.Running; } }

        public string SearchColumns { get { return "sendername"; } }
        public string ContactColumns { get { return "CreatedBy"; } }
        public string SortBy { get { return "sendername"; } }
        public string Parameters { get { return null; } }
        public bool IsStoredProcedure { get { return false; } }
        /// <summary>
        /// Overrides the base class's data source, so the query above runs against the report
        /// connection string.
        /// </summary>
        public override DataProvider DataSource { get { return DataProvider.PlatformReportConnectionString; } }
    }
}
