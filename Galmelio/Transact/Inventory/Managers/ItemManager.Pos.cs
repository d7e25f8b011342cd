using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Galmelio.CRM.Services.Managers;
using Galmelio.Transact.Documents.Managers;
using Galmelio.Transact.Inventory.Items.Managers;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Item = Galmelio.Transact.Inventory.Infos.Item;

namespace Galmelio.Transact.Inventory.Managers
{
    /// <summary>
    /// What ItemManager.RelatedOffersAndRefreshes.cs (POS packs, service and HSN refreshes) works through: the item reads and
    /// the item save it calls on _itemManager (this manager), and the POS, document and service managers.
    /// </summary>
    internal partial class ItemManager : BaseManager, IItemManager
    {
        private ItemManager _itemManager => this;
        private readonly IPosManager _IPosManager = new PosManager();
        private readonly IDocumentManager _documentManager = new DocumentManager();
        private readonly IServiceManager _serviceManager = new ServiceManager();

        /// <summary>The items the request's filter keeps.</summary>
        public Task<SelectResponse<List<Item>>> GetItemListAsync(SelectRequest request) => GetListAsync<Item>(request);

        /// <summary>The items of the given ids.</summary>
        public Task<SelectResponse<List<Item>>> GetItemByIdsAsync(SelectRequest request, List<long> itemIds)
        {
            request.Filter(Exp.In(Item.Property.ItemId.ToString(), itemIds ?? new List<long>()));
            return GetListAsync<Item>(request);
        }

        private static readonly string[] NotColumns = { "__Id", "ItemIds", "LobId", "authToken", "term" };

        /// <summary>
        /// Saves the item's columns: a new item (__Id 0) with all of them, an existing one with those
        /// the request sets (the others keep their values).
        /// </summary>
        public async Task<ActionResponse> SaveItemAsync(ActionRequest request, Requests.Item item)
        {
            var isNew = item.__Id == 0;
            var values = new Dictionary<string, object>();
            foreach (var p in typeof(Requests.Item).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                if (NotColumns.Contains(p.Name) || !(p.PropertyType.IsValueType || p.PropertyType == typeof(string))) continue;
                var value = p.GetValue(item);
                if (!isNew && (value == null || value.Equals(p.PropertyType.IsValueType ? Activator.CreateInstance(p.PropertyType) : null))) continue;
                values[p.Name.ToLowerInvariant()] = value;
            }
            var options = new EntityOptions { TableName = new Item().__TableName, PkColumn = "itemid", Id = item.__Id, IsNewEntity = isNew, IsIdentity = true };
            return await _repository.SaveAsync(request, options, values);
        }
    }
}
