/*
 * Two inventory setting kinds numbered from 1. Zero is unnamed.
 */
namespace Galmelio.Transact.Modules.Inventory.Enums
{
    public enum InventorySettingType
    {
        ItemReconciliation = 1,
        COG = 2,
    }
}
