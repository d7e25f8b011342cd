namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of an address on a route: the table's name and the columns the address manager names.
    /// </summary>
    public static class RouteAddressesEntity
    {
        public const string ObjectName = "galmeliocrm_routeaddresses";

        public enum Property { RouteAddressId }
    }
}
