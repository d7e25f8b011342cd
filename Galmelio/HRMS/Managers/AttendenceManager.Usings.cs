#region SDK Namespaces

using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Newtonsoft.Json;
using Unibase.Core;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;

#endregion SDK Namespaces

#region Developer Namespaces

#endregion Developer Namespaces

namespace Galmelio.HRMS.Managers
{
    internal partial class AttendenceManager : BaseManager, IAttendenceManager
    {
    }
}
