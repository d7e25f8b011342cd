namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of the manager of a line of business at an address: the table's name and the columns the address manager names.
    /// </summary>
    public static class ManagersEntity
    {
        public const string ObjectName = "galmeliocrm_managers";

        public enum Property { ManagerId, ContactAddressId, EmployeeId, LobId, OwnerId, StatusId }
    }
}
