/*
 * Names the purchase plan calls use: the app name, the parameter names and the method names.
 */
namespace Galmelio.Transact.Estimates
{
    /// <summary>Names of the purchase plan methods (app, parameters, methods).</summary>
    public static partial class Schema
    {
        public static class Constants
        {
            public const string Transact = "transact";
        }

        public static class ParamName
        {
            /// <summary>
            /// Parameter names differ from the table columns for the tenant: tenantid here,
            /// tenant_id in the tables.
            /// </summary>
            public const string ESTIMATEID = "estimateid";
            public const string ITEMID = "itemid";
            public const string TENANTID = "tenantid";
        }

        public static class MethodName
        {
            /// <summary>
            /// Two method names carry a _proc suffix next to plain names such as
            /// getpurchaseplancalculations and predictpurchaseplan.
            /// </summary>
            public const string RefreshPurchasePlanCalculations_Proc = "refreshpurchaseplancalculations_proc";
            public const string GetPurchasePlanCalculations = "getpurchaseplancalculations";
            public const string GetTenantwisePurchasePlanCalculations = "gettenantwisepurchaseplancalculations";
            public const string PredictPurchasePlan_Proc = "predictpurchaseplan_proc";
            public const string PredictPurchasePlan = "predictpurchaseplan";
        }
    }
}
