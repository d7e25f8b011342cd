/*
 * Holds the MonthwiseSmsSent chart key, built from the shared KeyParameters with the chart unique
 * type.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Communications.Resources
{
    public class Charts
    {
        public Charts()
        {
        }
        public static UniqueKey MonthwiseSMSSent = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.Chart, "MonthwiseSmsSent");
    }
}
