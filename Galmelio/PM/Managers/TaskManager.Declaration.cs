using Galmelio.PM.Infos;
using Unibase.Data.Sql;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.PM.Managers
{
    internal partial class TaskManager : Unibase.Platform.Managers.BaseManager, ITaskManager, Unibase.Platform.Managers.IManager
    {
    }
}
