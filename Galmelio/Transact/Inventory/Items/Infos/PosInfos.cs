using System.Collections.Generic;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Items.Infos
{
    /// <summary>
    /// A pack offer of an item at the POS: the pack item sold with it from MinQty pieces (one row a tier).
    /// </summary>
    public class PosPack : BaseInfo, IInfo
    {
        public long PosPackId { get; set; }
        public long ItemId { get; set; }
        public long PackItemId { get; set; }
        public decimal MinQty { get; set; }

        public string __TableName => "galmeliotransact_pospacks";

        public SortList GetDefaultSort() => new SortList { new Sort("minqty"), new Sort("pospackid") };

        public enum Property
        {
            PosPackId,
            ItemId,
            PackItemId,
            MinQty
        }
    }

    /// <summary>
    /// The attributes of items at the POS: their specifications.
    /// </summary>
    public class PosAttributes
    {
        public List<PosSpecification> Specifications { get; set; }
    }

    /// <summary>
    /// One specification of an item, named and ordered as the POS shows it.
    /// </summary>
    public class PosSpecification
    {
        public long ItemId { get; set; }
        public long SpecificationId { get; set; }
        public string SpecificationName { get; set; }
        public string Description { get; set; }
        public int SequenceNo { get; set; }
    }
}
