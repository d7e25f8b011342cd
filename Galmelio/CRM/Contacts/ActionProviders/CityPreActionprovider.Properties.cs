/*
 * Supplies fixed metadata for a city form action provider: a controller type string, action name,
 * description, unique key and action type. Each getter returns a constant, so every instance
 * reports the same values.
 */
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public partial class CityPreActionprovider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                // Assembly-qualified type name: the full type name, then the assembly name after
                // the comma.
                return "Galmelio.CRM.Providers.ActionProviders.CityPreActionprovider,Galmelio.CRM.Contacts";
            }
        }

        public string FormActionName
        {
            get
            {
                return "CityActionprovider";
            }
        }

        public string Description
        {
            get
            {
                return "City ActionProvider";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                // Identity comes from the shared Actions key set rather than being built here.
                return Actions.CityActionprovider;
            }
        }

        public int ActionType
        {
            get
            {
                return 1;
            }
        }
    }
}
