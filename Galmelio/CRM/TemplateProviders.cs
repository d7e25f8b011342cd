/*
 * Holds one provider key, built like the RoleSettings keys but with KeyParameters.App and
 * UniqueType.Provider.
 */
using Unibase.Platform.Keys;

namespace Galmelio.CRM
{
    public static class TemplateProviders
    {
        public static UniqueKey Visitors = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Provider, "Visitors");
    }
}
