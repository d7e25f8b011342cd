namespace Galmelio.Transact.Inventory.Requests
{
    /// <summary>
    /// One stock entry of the ERP (SAP) import that DcManager.SaveItemAvailabilityAsync reads: the
    /// material (item name), batch, location (branch short code) and unrestricted stock.
    /// </summary>
    public class ItemAvailabilitySAP
    {
        public string Material { get; set; }
        public string BatchNumber { get; set; }
        public string Location { get; set; }
        public string ManufacturingDate { get; set; }
        public string UnrestrictedUseStock { get; set; }
        public string LastUpdatedDate { get; set; }
    }
}
