/*
 * Declares the asynchronous contract for price lists, price codes, MRP records, custom prices,
 * batches, and price imports and exports, plus a PriceStatus enum in a separate namespace. Reads
 * take a SelectRequest and writes an ActionRequest. Most results come wrapped in SelectResponse or
 * ActionResponse, while a few return a bare string, a decimal or a DataTable. Many members are
 * overloaded on arity or on long versus string ids. Several overloads put the same ids in
 * different orders, so positional arguments must be checked against the signature actually chosen.
 */
using Unibase.Platform.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform;
using Unibase.Platform.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.PriceLists.Enums;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.Automation.Infos;
using Unibase.Core.Helpers.Files.Infos;
using Unibase.Core.Helpers.AutoComplete;
using System;
using System.Data;
using Galmelio.Transact;

namespace Galmelio.Transact.PriceLists.Managers
{
    public interface IPriceListManager : IManager
    {
        Task<SelectResponse<PriceList>> GetPriceListAsync(SelectRequest request, long PriceListId);

        Task<SelectResponse<List<PriceCode>>> GetPriceCodesAsync(SelectRequest request, long LobId);

        Task<SelectResponse<List<PriceCode>>> GetPriceCodesAsync(SelectRequest request);

        Task<SelectResponse<MRP>> GetMrpAsync(SelectRequest request, long MrpId);

        /// <summary>
        /// Adding MrpId to ItemId and Mrp selects this overload. An int literal for Mrp still
        /// binds, because int converts implicitly to decimal.
        /// </summary>
        Task<SelectResponse<MRP>> GetMrpAsync(SelectRequest request, long ItemId, decimal Mrp, long MrpId);

        Task<SelectResponse<MRP>> GetMrpAsync(SelectRequest request, long ItemId, decimal Mrp);

        Task<ActionResponse<MRP>> SaveMrpAsync(ActionRequest request, Requests.MRP obj);

        Task<ActionResponse<CustomPrice>> SaveCustomPriceAsync(ActionRequest request, Requests.CustomPrice custvalue);

        Task<SelectResponse<List<PriceValue>>> GetNewAddedPriceValuesAsync(SelectRequest request, long PriceListId, int page);

        /// <summary>
        /// This six-argument form ends in a decimal Mrp, while the two-argument overload below
        /// looks up by PriceListId and ItemId only.
        /// </summary>
        Task<SelectResponse<PriceValue>> GetPriceValueByIdAsync(SelectRequest srequest, long PriceListId, long PriceValueId, long ItemId, long MrpId, decimal Mrp);

        Task<SelectResponse<PriceValue>> GetPriceValueByIdAsync(SelectRequest srequest, long PriceListId, long ItemId);

        /// <summary>
        /// MrpId is nullable here, so callers may pass null, unlike the plain long MrpId in most
        /// other members.
        /// </summary>
        Task<SelectResponse<PriceValue>> GetPriceValueAsync(SelectRequest srequest, long PriceListId, long ItemId, long? MrpId);

        /// <summary>
        /// Item ids travel as one string rather than a collection, as in every other ItemIds
        /// member.
        /// </summary>
        Task<SelectResponse<List<PriceValue>>> GetPriceValuesAsync(SelectRequest srequest, long PriceListId, string ItemIds, long? MrpId);

        /// <summary>
        /// Has the same parameter types as GetValuesForGridAsync, so the two cannot be told apart
        /// by signature.
        /// </summary>
        Task<SelectResponse<PriceList.PagedList>> GetValuesForGridDataAsync(SelectRequest srequest, long Id, int page, int rows, string query);

        Task<SelectResponse<Item>> GetItembyidAsync(SelectRequest request, long ItemId);

        /// <summary>
        /// Returns a bare string, whereas GetItembyidAsync returns the item wrapped in a
        /// SelectResponse.
        /// </summary>
        Task<string> GetItemAsync(SelectRequest sreq, long itemid);

        Task<SelectResponse<List<CustomPrice>>> GetCustomPricesAsync(SelectRequest request, long ItemId, long PriceCodeId, long PriceListId, long PriceValueId);

        Task<SelectResponse<CustomPrice>> GetCustomPriceAsync(SelectRequest srequest, long CustomPriceId);

        Task<SelectResponse<CustomPrice>> GetCustomPriceAsync(SelectRequest request, long ItemId, long PriceCodeId, long PriceListId, long PriceValueId);

        Task<SelectResponse<List<CustomPrice>>> GetCustomPricesAsync(SelectRequest srequest, string CustomPriceIds);

        /// <summary>
        /// After ItemIds this overload takes MrpId then PriceCodeId, while the four-argument string
        /// overload takes PriceCodeId, PriceListId, PriceValueId. All are long, so a swapped call
        /// compiles without error.
        /// </summary>
        Task<SelectResponse<List<CustomPrice>>> GetCustomPricesAsync(SelectRequest srequest, string ItemIds, long MrpId, long PriceCodeId);

        Task<SelectResponse<List<CustomPrice>>> GetCustomPricesbyPriceListAsync(SelectRequest request, string ItemIds, long PriceListId, long PriceCodeId);

        Task<SelectResponse<List<CustomPrice>>> GetCustomPricesAsync(SelectRequest request, string ItemIds, long PriceCodeId, long PriceListId, long PriceValueId);

        Task<SelectResponse<List<PriceList>>> GetPriceListsAsync(SelectRequest request);

        Task<SelectResponse<PriceList.PagedList>> GetValuesForGridAsync(SelectRequest srequest, long Id, int page, int rows, string query);

        Task<SelectResponse<List<PriceValue>>> GetPriceValuesAsync(SelectRequest request, long PriceListId);

        Task<SelectResponse<List<Item>>> GetItemsByLobAsync(SelectRequest request, long LobId);

        Task<ActionResponse<PriceList>> SavePriceListAsync(ActionRequest request, Requests.PriceList obj);

        Task<ActionResponse> SavePriceListDataAsync(ActionRequest request, Requests.PriceList model);

        /// <summary>
        /// pkid and LobId default to 0. C# compiles these defaults into each call site, so changing
        /// them only takes effect once callers are recompiled.
        /// </summary>
        Task<SelectResponse> ConfigureAsync(SelectRequest request, string VersionGuid, string rulename, long pkid = 0, long LobId = 0);

        Task<SelectResponse<List<MRP>>> GetMrpsAsync(SelectRequest srequest, long itemid);

        Task<SelectResponse<List<Option>>> MrpsAutoCompleteAsync(SelectRequest srequest, long itemid, string term, string authtoken);

        /// <summary>
        /// Differs from SavePriceValueAsync only by letter case and has identical parameter types.
        /// C# treats the two as distinct members, so an implementer must supply both and callers
        /// must pick the intended one.
        /// </summary>
        Task<ActionResponse<PriceValue>> SavePricevalueAsync(ActionRequest arequest, Requests.PriceValue model);

        Task<ActionResponse<PriceValue>> SavePriceValueAsync(ActionRequest request, Requests.PriceValue obj);

        Task<SelectResponse<PriceValue>> GetLatestMrpAsync(SelectRequest srequest, long itemid);

        Task<SelectResponse<PriceValue>> GetLatestMrpAsync(SelectRequest srequest, long ItemId, long PriceListId);

        Task<SelectResponse<PriceList>> GetLatestPriceListAsync(SelectRequest srequest, long ItemId);

        Task<SelectResponse<PriceList>> GetLatestPriceListAsync(SelectRequest srequest, string ItemIds);

        Task<SelectResponse<ContactDefault>> GetContactDefaultAsync(SelectRequest request, long ContactDefaultId);

        Task<ActionResponse<ContactDefault>> SaveContactDefaultAsync(ActionRequest request, Requests.ContactDefault obj);

        Task<SelectResponse<PriceValue>> GetLatestPriceValueAsync(SelectRequest srequest, long ItemId, long MrpId, long LobId);

        Task<SelectResponse<PriceValue>> GetLatestPriceValueAsync(SelectRequest srequest, long ItemId, long MrpId);

        /// <summary>
        /// Takes the same parameters as GetDefaultPriceAsync but yields a string instead of a
        /// decimal.
        /// </summary>
        Task<string> GetDefaultPriceDetailAsync(SelectRequest srequest, long ItemId, long MrpId, long PriceCodeId);

        Task<SelectResponse<List<PriceValue>>> GetLatestPriceValuesAsync(SelectRequest srequest, string ItemIds, long MrpId);

        Task<SelectResponse<List<PriceValue>>> GetLatestPricesAsync(SelectRequest srequest, string ItemIds, long LobId, long ProductId);

        /// <summary>
        /// Adds an int Type to the four-argument overload above. GetDefaultPriceDetailsAsync is
        /// overloaded the same way.
        /// </summary>
        Task<SelectResponse<List<PriceValue>>> GetLatestPricesAsync(SelectRequest srequest, string ItemIds, long LobId, long ProductId,int Type);

        Task<SelectResponse<List<DefaultPrice>>> GetDefaultPriceDetailsAsync(SelectRequest srequest, string ItemIds, long MrpId, long PriceCodeId);

        Task<SelectResponse<List<DefaultPrice>>> GetDefaultPriceDetailsAsync(SelectRequest srequest, string ItemIds, long MrpId, long PriceCodeId, int Type);

        Task<SelectResponse<PriceCode>> GetPriceCodeAsync(SelectRequest srequest, long PriceCodeId);

        /// <summary>
        /// Here three longs mean ItemId, MrpId, PriceCodeId, while the four-long overload reads
        /// ItemId, PriceCodeId, PriceListId, PriceValueId.
        /// </summary>
        Task<SelectResponse<CustomPrice>> GetCustomPriceAsync(SelectRequest srequest, long ItemId, long MrpId, long PriceCodeId);

        /// <summary>
        /// Returns a System.Data.DataTable rather than typed objects.
        /// </summary>
        Task<DataTable> GetItemPriceValuesAsync(SelectRequest srequest, long ItemId, long LobId);

        Task<SelectResponse<PriceCode>> GetPriceCodeByContactAsync(SelectRequest srequest, long ContactId, long LobId);

        Task<SelectResponse<PriceCode>> GetDefaultPriceCodeAsync(SelectRequest request, long spocId, long LobId);

        Task<SelectResponse<PriceCodeRule>> GetDefaultPriceCodeRuleAsync(SelectRequest srequest, long spocId, long LobId);

        Task<SelectResponse<PriceCodeRule>> GetPriceCodeRuleAsync(SelectRequest srequest, long Id);

        Task<SelectResponse<List<Option>>> MrpsAutoCompleteByItemIdAsync(SelectRequest request, long ItemId, string MrpIds, string InvoiceType, int DCtype, long BranchId, bool isinvoice, string term, string authToken);

        Task<SelectResponse<List<Batch>>> GetBatchQtyAsync(SelectRequest request, long ItemId, int DcType, long BranchId);

        Task<SelectResponse<List<MRP>>> GetMrpsAsync(SelectRequest request, long ItemId, int DcType, long BranchId);

        /// <summary>
        /// Parameters run BranchId, LobId, DcType, ItemId, whereas the three-argument overload
        /// takes ItemId, DcType, BranchId. Resolution here is by argument count, so the id order
        /// must be matched by hand.
        /// </summary>
        Task<SelectResponse<List<MRP>>> GetMrpsAsync(SelectRequest srequest,long BranchId,long LobId,int DcType,long ItemId);

        Task<decimal> GetDefaultPriceAsync(SelectRequest srequest, long ItemId, long MrpId, long PriceCodeId);

        Task<ActionResponse<Batch>> SaveBatchAsync(ActionRequest request, Invoices.Requests.Batch obj);

        Task<SelectResponse<Batch>> GetBatchAsync(SelectRequest request, long BatchId);

        Task<SelectResponse<List<Option>>> BatchAutoCompleteByItemIdAsync(SelectRequest request, long ItemId, string Ids, string InvoiceType, int DCtype, long BranchId, bool isinvoice, string term, string authToken);

        Task<ActionResponse<List<string>>> ImportPriceListDataAsync(ActionRequest request, DataTable dt);

        /// <summary>
        /// Takes a file and an IsAllTenants flag instead of a prepared DataTable.
        /// </summary>
        Task<ActionResponse<List<string>>> ImportPriceListDataAsync(ActionRequest request, bool IsAllTenants, Unibase.Core.Helpers.Files.Infos.File file);

        /// <summary>
        /// Returns void rather than a Task, so callers cannot await it or observe its exceptions
        /// through a returned task.
        /// </summary>
        void ImportForAllTenantsAsync(ActionRequest request, System.Data.DataTable dt);

        Task<ActionResponse<List<string>>> ImportAppDataAsync(ActionRequest request, DataTable dt, string DataApiLogId);

        Task<SelectResponse<Unibase.Core.Helpers.Files.Infos.File>> ExportAsync(SelectRequest selectRequest, long id);

        Task<SelectResponse<Unibase.Core.Helpers.Files.Infos.File>> ExportdataAsync(SelectRequest selectRequest, long id);

        Task<SelectResponse<Batch>> GetBatchByBatchNoAsync(SelectRequest request, string Batchno);

        Task<SelectResponse<Batch>> GetBatchByBatchNoandItemIdAsync(SelectRequest request, string Batchno, long ItemId);
        Task<SelectResponse<List<MRP>>> GetMrpsByAvailabilityAsync(SelectRequest srequest, long ItemId, int DcType, long BranchId, long LobId);

        Task<SelectResponse<List<PriceValue>>> GetLatestPricesByItemGroupIdAsync(SelectRequest srequest, string ItemIds, long LobId, long ProductId, long ItemGroupId);

    }
}

namespace Galmelio.Transact.PriceLists.Enums
{
    /// <summary>
    /// Values start at 1, so default(PriceStatus), which is 0, matches no named member.
    /// </summary>
    public enum PriceStatus
    {
        Active = 1,
        Obselute = 2,
        Deleted = 3
    }
}
