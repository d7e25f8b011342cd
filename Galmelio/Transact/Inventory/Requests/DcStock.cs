/*
 * Request linking a stock record to a Dc item by id, with its parent and pack count.
 */
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Requests;

public class DcStock : BaseRequest
{
    public long DcStockId { get; set; }
    public long DCItemId { get; set; }
    public long StockId { get; set; }
    public long ParentId { get; set; }
    public decimal Packs { get; set; }

}
