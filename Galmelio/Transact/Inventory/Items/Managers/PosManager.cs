using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Items.Infos;
using Galmelio.Transact.PriceLists.Infos;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Inventory.Items.Managers
{
    /// <summary>
    /// The POS side of the items: the pack offers of items, the prices of a pack item and the
    /// specifications (attributes) of items, as ItemManager.GetRelatedOfferWithPriceAsync reads them.
    /// </summary>
    public interface IPosManager
    {
        Task<SelectResponse<List<PosPack>>> GetPosOfferWithPack(BaseRequest request, List<long> itemIds);

        Task<SelectResponse<List<PriceEntry>>> GetPackItemPrice(BaseRequest request, PosPack pack);

        Task<SelectResponse<PosAttributes>> GetPosAttributes(SelectRequest request, List<long> itemIds);
    }

    /// <summary>
    /// Reads the pack offers (galmeliotransact_pospacks), the pack item's price values and the items'
    /// specifications.
    /// </summary>
    public class PosManager : BaseManager, IPosManager
    {
        /// <summary>The pack rows of the given items (one row a pack item and tier), by tier.</summary>
        public async Task<SelectResponse<List<PosPack>>> GetPosOfferWithPack(BaseRequest request, List<long> itemIds)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.In(PosPack.Property.ItemId.ToString(), itemIds ?? new List<long>()));
            return await GetListAsync<PosPack>(srequest);
        }

        /// <summary>The price values of the pack's item, each as the price of one unit.</summary>
        public async Task<SelectResponse<List<PriceEntry>>> GetPackItemPrice(BaseRequest request, PosPack pack)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(PriceValue.Property.ItemId.ToString(), pack.PackItemId));
            var prices = await GetListAsync<PriceValue>(srequest);
            var entries = (prices.Result ?? new List<PriceValue>())
                .Select(p => new PriceEntry { ItemId = p.ItemId, PriceListId = p.PriceListId, UnitPrice = p.ListPrice }).ToList();
            return new SelectResponse<List<PriceEntry>> { Result = entries, TotalRecords = entries.Count };
        }

        /// <summary>The specifications of the given items.</summary>
        public async Task<SelectResponse<PosAttributes>> GetPosAttributes(SelectRequest request, List<long> itemIds)
        {
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.In(Specifications.Property.ItemId.ToString(), itemIds ?? new List<long>()));
            var specs = await GetListAsync<Specifications>(srequest);
            var attributes = new PosAttributes
            {
                Specifications = (specs.Result ?? new List<Specifications>()).Select(s => new PosSpecification
                {
                    ItemId = s.ItemId,
                    SpecificationId = s.SpecificationId,
                    SpecificationName = s.SpecificationName,
                    Description = s.Description
                }).ToList()
            };
            return new SelectResponse<PosAttributes> { Result = attributes, TotalRecords = attributes.Specifications.Count };
        }
    }
}
