namespace Galmelio.Transact.Inventory.Infos.Items
{
    /// <summary>At which validation stages an item's serial numbers stand
    /// (galmeliotransact_items.itemvalidationsteps; 0 is taken as AllStages).</summary>
    public enum ItemCreationStageType
    {
        AllStages = 1,
        SpecificStages = 2
    }
}
