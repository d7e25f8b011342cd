namespace Galmelio.Transact.Inventory.Constants
{
    /// <summary>Parameter names of the delivery note look-ups.</summary>
    public static class DCConstants
    {
        public static class Property
        {
            public const string DcId = "dcid";
        }
    }
}
