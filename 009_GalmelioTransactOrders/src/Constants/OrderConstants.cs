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
