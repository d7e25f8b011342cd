/*
 * Supplies fixed metadata describing the employee shift regeneration form action, classed as a
 * master action.
 */
using Unibase.Platform.Keys;

using Unibase.Platform.Forms.Enumerations;
using Unibase.Platform.Forms.Providers;


namespace Galmelio.HRMS.Providers.ActionProviders
{
    internal partial class EmployeeShiftRegenerationActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Uses the runtime type's assembly-qualified name, so a subclass would report its own type
        /// rather than this one.
        /// </summary>
        public string ControllerClass { get { return GetType().AssemblyQualifiedName; } }
        public string FormActionName { get { return "EmployeeShiftRegeneration ActionProvider"; } }
        public string Description { get { return "EmployeeShiftRegenerationActionProvider"; } }
        public UniqueKey UniqueId { get { return Resources.Actions.EmployeeShiftRegeneration; } }
        /// <summary>
        /// Returns the Master enum member as its underlying int value.
        /// </summary>
        public int ActionType { get { return (int)UserActionType.Master; } }

    }
}
