using Galmelio.PM.Infos;
using Galmelio.PM.Views;
using Unibase.Data.Sql;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Unibase.Platform.Triggers;
using Unibase.Platform.Triggers.Enums;

namespace Galmelio.PM.Managers
{
    internal partial class TaskManager : Unibase.Platform.Managers.BaseManager, ITaskManager, Unibase.Platform.Managers.IManager
    {
    }
}
