/*
 * Supplies the fixed metadata for the EmployeeWeekends form action: a controller type name, action
 * name, description, unique key and action type, each either a constant or derived from the
 * runtime type.
 */
using System.Web;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms;
using Unibase.Platform.Keys;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    internal partial class EmployeeWeekendsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region IFormActionProvider Members

        public string ControllerClass
        {
            // GetType() yields the runtime type, so a derived class would report its own
            // assembly-qualified name rather than this class's.
            get { return (this.GetType().AssemblyQualifiedName); }
        }

        public string FormActionName
        {
            get { return ("EmployeeWeekends"); }
        }

        public string Description
        {
            get { return ("EmployeeWeekends ActionProvider"); }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return (Resources.Actions.EmployeeWeekends);
            }
        }


        public int ActionType
        {
            get
            {
                return (2);
            }
        }

        #endregion
    }
}
