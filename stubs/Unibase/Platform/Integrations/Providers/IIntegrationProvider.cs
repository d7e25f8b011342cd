using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Integrations.Enums;
using Unibase.Platform.Integrations.Infos;
using Unibase.Platform.Keys;

namespace Unibase.Platform.Integrations.Providers
{
    /// <summary>Stand-in (Unibase platform): a provider that exchanges one kind of data with an outside
    /// system (accounting package, portal): the host reaches it by its UniqueKey or class name.</summary>
    public interface IIntegrationProvider
    {
        string ServiceName { get; }
        Package ControllerClass { get; }
        ApiType ApiType { get; }
        UniqueKey UniqueId { get; }
        object Authenticate(SelectRequest srequest, long ServiceIntegratorId, DateTime LastUpdated, string DefaultSession);
        Task<object> ExecuteRequestAsync(SelectRequest selectRequest, List<ServiceSetting> settings, List<ProviderSetting> pSettings, DateTime lastSyncDate, DateTime toDate, string dataApiLogId, long serviceIntegratorId, string json, bool isToDate);
    }
}
