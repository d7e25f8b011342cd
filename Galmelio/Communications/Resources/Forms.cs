/*
 * Holds the CreateSms form key, built from the shared KeyParameters with the form unique type.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Communications.Resources
{
    public class Forms
    {
        public Forms()
        {
        }
        public static UniqueKey CreateSms = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Form, "CreateSms");
    }
}
