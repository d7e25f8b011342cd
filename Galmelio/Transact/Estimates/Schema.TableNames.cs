/*
 * Holds the table names the purchase plan look-ups read, and the column names of the two
 * calculation tables. Schema is partial; its other part carries the app, parameter and method
 * names of the same calls.
 */
namespace Galmelio.Transact.Estimates
{
    /// <summary>Tables the purchase plan look-ups of OrderManager read.</summary>
    public static partial class Schema
    {
        public static class Products { public const string TableName = "galmeliotransact_products"; }
        public static class Items { public const string TableName = "galmeliotransact_items"; }
        public static class UnitsOfMeasurement { public const string TableName = "galmeliotransact_unitofmeasurement"; }
        public static class Orders { public const string TableName = "galmeliotransact_orders"; }
        public static class OrderItems { public const string TableName = "galmeliotransact_orderitems"; }
        public static class Dcs { public const string TableName = "galmeliotransact_dcs"; }
        public static class DcItems { public const string TableName = "galmeliotransact_dcitems"; }
        /// <summary>
        /// Stages and stage statuses are in unibase_ tables, while every other table here is a
        /// galmeliotransact_ one.
        /// </summary>
        public static class Stages { public const string TableName = "unibase_stages"; }
        public static class StageStatus { public const string TableName = "unibase_stagestatus"; }

        /// <summary>The purchase plan calculations of an estimate, per item, tenant and branch.</summary>
        public static class Purchaseplancalculations
        {
            public const string TableName = "galmeliotransact_purchaseplancalculations";
            /// <summary>
            /// Column names are lower case; tenant and branch use the underscored forms tenant_id
            /// and branch_id.
            /// </summary>
            public const string ITEMID = "itemid";
            public const string ESTIMATEID = "estimateid";
            public const string TENANT_ID = "tenant_id";
            public const string BRANCH_ID = "branch_id";
        }

        /// <summary>The purchase plan calculations of an estimate summed per item and tenant.</summary>
        public static class Tenantwisepurchaseplancalculations
        {
            /// <summary>
            /// With no branch column, this table's rows are told apart by item, estimate and tenant
            /// alone.
            /// </summary>
            public const string TableName = "galmeliotransact_tenantwisepurchaseplancalculations";
            public const string ITEMID = "itemid";
            public const string ESTIMATEID = "estimateid";
            public const string TENANT_ID = "tenant_id";
        }
    }
}
