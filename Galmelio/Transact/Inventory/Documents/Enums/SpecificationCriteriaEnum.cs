namespace Galmelio.Transact.Inventory.Documents.Enums
{
    /// <summary>
    /// How a specification counts (its Criteria); the POS offers name and order the aggregate ones.
    /// </summary>
    public enum SpecificationCriteriaEnum
    {
        Aggregate = 1
    }
}
