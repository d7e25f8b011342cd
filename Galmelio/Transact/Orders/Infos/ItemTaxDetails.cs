namespace Galmelio.Transact.Orders.Infos
{
    /// <summary>
    /// The taxes of an item on an amount, one a tax code of the item's tax group, in the group's
    /// order (up to four); a tax the group does not have is null.
    /// </summary>
    public class ItemTaxDetails
    {
        public long TaxGroupId { get; set; }
        public decimal? TaxAmount1 { get; set; }
        public decimal? TaxAmount2 { get; set; }
        public decimal? TaxAmount3 { get; set; }
        public decimal? TaxAmount4 { get; set; }
    }
}
