using Galmelio.CRM.Entity;
using System.Data.Common;
using System.Linq.Expressions;
using Unibase.Platform;
using Unibase.Platform.EntityDomain;
using Unibase.Platform.EntityDomain.Operations;
using Unibase.Platform.Utilities;
using Unibase.Platform.Utilities.Worker;
using Unibase.Platform.Utilities.Workflow;
using Unibase.Platform.Utilities.Workflow.Condition;
using Unibase.Platform.Utilities.Workflow.Operations;
using Unibase.Platform.Utilities.Workflow.Regulars;
using Unibase.Platform.Utilities.Workflow.Task;
using Unibase.Platform.Utilities.Workflow.Task.Service;

namespace Galmelio.CRM.Entities
{
    /// <summary>
    /// Empty placeholder for staff records; it has no members, so nothing in the module can store
    /// or read employee data through it yet.
    /// </summary>
    class EmployeeEntity
    {
    }
}
