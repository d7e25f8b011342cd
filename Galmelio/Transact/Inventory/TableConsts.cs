namespace Galmelio.Transact.Inventory
{
    /// <summary>Names of the inventory tables the providers write through entity options.</summary>
    public static class TableConsts
    {
        public const string TABLE_GALMELIOTRANSACT_ITEMSRECS = "galmeliotransact_itemsrecs";
    }
}
