using System.Collections.Generic;
using System.Linq;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Enums;

namespace Unibase.Platform.DataSources.Providers
{
    /// <summary>Stand-in (Unibase platform): base class of a data list provider; the connection its query
    /// runs on, and its rows: the provider's query run with the given parameters (a provider whose rows
    /// come from elsewhere, an API list, overrides GetData).</summary>
    public abstract class BaseDataListProvider
    {
        public virtual DataProvider DataSource { get { return DataProvider.PlatformConnectionString; } }

        public virtual object GetData(SelectRequest selectRequest, IDictionary<string, object> parameters)
        {
            var query = (this as IDataListProvider)?.QueryString;
            if (string.IsNullOrEmpty(query)) return null;
            var given = (parameters ?? new Dictionary<string, object>()).Select(p => new Parameter(p.Key, p.Value)).ToList();
            return Db.TableAsync(selectRequest.Connection, query, given).GetAwaiter().GetResult();
        }
    }
}
