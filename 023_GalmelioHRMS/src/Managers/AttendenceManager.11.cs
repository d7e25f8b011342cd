#region SDK Namespaces

using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Infrastructure.Entity;
using Newtonsoft.Json;
using Unibase.Core;
using Unibase.DataSources;
using Unibase.Exceptions;
using Unibase.Helpers;
using Unibase.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.DataSources.LogicalModules;
using Unibase.Platform.DataSources.Logicals;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Unibase.Security.Managers;

#endregion SDK Namespaces

#region Developer Namespaces

#endregion Developer Namespaces

namespace Galmelio.HRMS.Managers
{
    internal partial class AttendenceManager : BaseManager, IAttendenceManager
    {
    }
}
