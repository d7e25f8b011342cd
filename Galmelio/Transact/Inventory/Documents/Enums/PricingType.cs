namespace Galmelio.Transact.Inventory.Documents.Enums
{
    /// <summary>
    /// How a service item is priced (PricingTypeId); room types are priced by the day.
    /// </summary>
    public enum PricingType
    {
        Days = 1
    }
}
