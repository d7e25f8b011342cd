namespace Galmelio.Transact.Orders.Constants
{
    /// <summary>Method names of the order look-ups served from the invoice manager.</summary>
    public static class OrderAction
    {
        public static class Misc
        {
            public const string GetOpportunityEBsByInvoiceId = "getopportunityebsbyinvoiceid";
            public const string GetEBsDetailsByOrderId = "getebsdetailsbyorderid";
        }
    }

    /// <summary>Parameter names of the order item look-ups.</summary>
    /// <summary>The kind of DC an order's items are listed for: a sales DC (composite child lines) or a
    /// stock DC (simple and assembled items).</summary>
    public enum Dctype
    {
        SalesDc = 1,
        StockDc = 2
    }

    public static class OrderConstants
    {
        public static class Property
        {
            public const string OrderId = "orderid";
        }
    }

    public static class OrderItemConstants
    {
        public static class Property
        {
            public const string ItemIds = "itemids";
        }
    }
}
