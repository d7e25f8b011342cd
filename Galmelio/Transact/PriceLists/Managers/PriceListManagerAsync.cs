/*
 * Reads and saves price-list data. The lookups (price lists, price codes, MRP rows and price
 * values) put filter expressions on a SelectRequest and hand it to GetSingleAsync or GetListAsync.
 * The saves write MRP and custom-price rows through _repository inside a request transaction. Some
 * lookups replace the request's filter while others AND their conditions onto it, so a request
 * reused across calls carries whatever the last call left. The grid method chains the rest: it
 * loads the price list, takes its LobId, pages the list's price values, then fills each row's item
 * name and custom prices with one more lookup per row.
 */
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
namespace Galmelio.Transact.PriceLists.Managers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Unibase.Data;
	using Unibase.Platform.Data;
	using Unibase.Platform.DataSources.Attributes;
	using Unibase.Platform.Managers;
	using Unibase.Data.Expressions;
	using Unibase.Data.Sorting;
	using Unibase.Platform.DataSources.Attributes;
	using Galmelio.Transact.PriceLists.Entities;
	using Infos = Galmelio.Transact.PriceLists.Infos;
	using Requests = Galmelio.Transact.PriceLists.Requests;
	using System.Web;
	using Galmelio.Transact.Inventory.Managers;
	using Unibase.Dependency;
	using Galmelio.Transact.Inventory.Infos;

	internal partial class PriceListManager : BaseManager, IPriceListManager
	{
		#region PriceList

		#region Select_Methods

		[SelectMethod(ApiName = "get pricelist", AppName = "transact", Description = "Get pricelist", UniqueName = "unibase_analytics_pricelist_getpricelist", MethodName = "pricelist", ModuleName = "pricelists", PackageName = "galmelio", HasIdValue = true)]



		public async Task<SelectResponse<Infos.PriceList>> GetPriceListAsync(SelectRequest request, long PriceListId)
		{
			Exp exp = request.Filter();
			// The filter read above is overwritten, not extended, so any condition already on the
			// request is dropped and the request leaves holding only the PriceListId match.
			exp = Exp.Eq(Infos.PriceList.Property.PriceListId.ToString(), PriceListId);
			request.Filter(exp);
			return await GetSingleAsync<Infos.PriceList>(request);
		}

		#endregion Select_Methods

		#endregion PriceList

		#region PriceCode

		#region Select_Methods

		[SelectMethod(ApiName = "get pricecode", AppName = "transact", Description = "Get pricecode", UniqueName = "unibase_transact_pricelist_getpricecode", MethodName = "pricecode", ModuleName = "pricelists", PackageName = "galmelio", HasIdValue = true)]
		public async Task<SelectResponse<List<Infos.PriceCode>>> GetPriceCodesAsync(SelectRequest request, long LobId)
		{
			try
			{
				Exp exp = request.Filter();
				// As in GetPriceListAsync, the filter is replaced by the LobId match, so a filter
				// set earlier on the same request doesn't narrow the price codes.
				exp = Exp.Eq(Infos.PriceCode.Property.LobId.ToString(), LobId);
				request.Filter(exp);
				return await GetListAsync<Infos.PriceCode>(request);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Lists price codes under whatever filter, paging and sorting the caller already put on
		/// the request.
		/// </summary>
		public async Task<SelectResponse<List<Infos.PriceCode>>> GetPriceCodesAsync(SelectRequest request)
		{
			try
			{
				return await GetListAsync<Infos.PriceCode>(request);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		#endregion Select_Methods

		#endregion PriceCode

		#region Mrp

		#region Select_Methods

		[SelectMethod(ApiName = "get MRP", AppName = "transact", Description = "get mrp", UniqueName = "unibase_transact_getmrp", MethodName = "getmrp", ModuleName = "pricelists", PackageName = "galmelio", ParamName1 = "mrpid")]

		public async Task<SelectResponse<Infos.MRP>> GetMrpAsync(SelectRequest request, long MrpId)
		{
			// Replaces the filter with the id match alone; SaveMrpAsync uses this to read back the
			// row it just saved.
			request.Filter(Exp.Eq(Infos.MRP.Property.MrpId.ToString(), MrpId));
			return await GetSingleAsync<Infos.MRP>(request);
		}


		public async Task<SelectResponse<Infos.MRP>> GetMrpAsync(SelectRequest request, long ItemId, decimal Mrp, long MrpId)
		{
			Exp exp = request.Filter();
			exp &= Exp.Eq(Infos.MRP.Property.ItemId.ToString(), ItemId);
			exp &= Exp.Eq(Infos.MRP.Property.Mrp.ToString(), Mrp);
			// This is the duplicate check for SaveMrpAsync: it matches a row of the same item and
			// MRP value whose id differs from MrpId. For a new row MrpId is 0, so any stored row
			// with that item and value counts; for an edit, the edited row itself is excluded.
			exp &= !Exp.Eq(Infos.MRP.Property.MrpId.ToString(), MrpId);
			request.Filter(exp);
			return await GetSingleAsync<Infos.MRP>(request);
		}

		/// <summary>
		/// Same match without the id exclusion, so an existing row can find itself.
		/// </summary>
		public async Task<SelectResponse<Infos.MRP>> GetMrpAsync(SelectRequest request, long ItemId, decimal Mrp)
		{
			Exp exp = request.Filter();
			exp &= Exp.Eq(Infos.MRP.Property.ItemId.ToString(), ItemId);
			exp &= Exp.Eq(Infos.MRP.Property.Mrp.ToString(), Mrp);
			request.Filter(exp);
			return await GetSingleAsync<Infos.MRP>(request);
		}
		#endregion Select_Methods

		#region Action_Methods

		[ActionMethod(ApiName = "save MRP", AppName = "transact", Description = "save new mrp", UniqueName = "unibase_transact_savemrp", MethodName = "savemrp", ModuleName = "pricelists", PackageName = "galmelio")]
		public async Task<ActionResponse<Infos.MRP>> SaveMrpAsync(ActionRequest request, Requests.MRP obj)
		{
			// Inserts when MrpId is 0, otherwise updates the stored row. rrequest is built on
			// request.Transaction, so the duplicate check and the read-back run in the same
			// transaction as the save.
			using (RequestTransaction requestTrans = await request.BeginTransactionAsync(nameof(SaveMrpAsync)))
			{
				var rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

				var oldmrp = await GetMrpAsync(rrequest, obj.ItemId, obj.Mrp, obj.MrpId);
				if (oldmrp.Result != null)
				{
					// A duplicate returns error 417 before anything is written.
					return ActionResponse<Infos.MRP>.CreateErrorResponse("417", "Mrp Already Exists");
				}
				Entities.MRPEntity entity;
				if (obj.MrpId == 0)
				{
					entity = new Entities.MRPEntity();
					entity.__IsNewEntity = true;
					entity.__Id = 0;


				}
				else
				{
					entity = await _repository.GetAsync<Entities.MRPEntity>(rrequest, obj.MrpId);
					// For an edit, ItemId is taken from the stored row, so an existing MRP keeps
					// its item; the duplicate check above used the caller's ItemId.
					obj.MrpId = entity.__Id;
					obj.ItemId = entity.ItemId;
				}
				entity.Mrp = obj.Mrp;
				entity.FromDate = obj.FromDate;
				entity.ToDate = obj.ToDate;
				entity.statusid = obj.StatusId;
				entity.ItemId = obj.ItemId;
				ActionResponse<Entities.MRPEntity> result = await _repository.SaveAsync<Entities.MRPEntity>(request, entity);
				if (result.Status == ResponseStatus.Success)
				{
					entity = result.Result;
					// The read-back uses the id on the entity returned by SaveAsync and runs
					// before the commit, inside the open transaction.
					var info = await GetMrpAsync(rrequest, entity.__Id);


					// Commit and rollback run only when StartedLocal is set; otherwise this method
					// neither commits nor rolls back.
					if (requestTrans.StartedLocal) await request.CommitTransactionAsync(nameof(SaveMrpAsync));
					return ActionResponse<Infos.MRP>.CreateSuccessResponse("MRP Saved Successfuly", info.Result);
				}
				if (requestTrans.StartedLocal) await request.RollbackTransactionAsync(nameof(SaveMrpAsync));
				return ActionResponse<Infos.MRP>.CreateErrorResponse("417", result.Message);
			}
		}
		#endregion Action_Methods
		#endregion Mrp
		#region CutomPrice


		/// <summary>
		/// Follows the same insert-or-update pattern as SaveMrpAsync, keyed on CustomPriceId, but
		/// has no duplicate check; the six fields are copied from the request on both paths.
		/// </summary>
		public async Task<ActionResponse<Infos.CustomPrice>> SaveCustomPriceAsync(ActionRequest request, Requests.CustomPrice custvalue)
		{
			Entities.CustomPriceEntity Custentity;
			using (RequestTransaction requestTrans = await request.BeginTransactionAsync(nameof(SaveCustomPriceAsync)))
			{
				var rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };

				if (custvalue.CustomPriceId == 0)
				{
					Custentity = new Entities.CustomPriceEntity();
					Custentity.__IsNewEntity = true;
					Custentity.__Id = 0;


				}
				else
				{
					Custentity = await _repository.GetAsync<Entities.CustomPriceEntity>(rrequest, custvalue.CustomPriceId);
					custvalue.CustomPriceId = Custentity.__Id;
				}
				Custentity.PriceCodeId = custvalue.PriceCodeId;
				Custentity.PriceValue = custvalue.PriceValue;
				Custentity.PriceListId = custvalue.PriceListId;
				Custentity.ItemId = custvalue.ItemId;
				Custentity.PriceStatusId = custvalue.PriceStatusId;
				Custentity.PriceValueId = custvalue.PriceValueId;

				ActionResponse<Entities.CustomPriceEntity> result = await _repository.SaveAsync<Entities.CustomPriceEntity>(request, Custentity);
				if (result.Status != ResponseStatus.Success)
				{
					if (requestTrans.StartedLocal) await request.RollbackTransactionAsync(nameof(SaveCustomPriceAsync));
					return ActionResponse<Infos.CustomPrice>.CreateErrorResponse("417", result.Message);
				}
				// The commit happens only after a successful save, and the saved row is read
				// back after the commit.
				if (requestTrans.StartedLocal) await request.CommitTransactionAsync(nameof(SaveCustomPriceAsync));

				SelectResponse<Infos.CustomPrice> info = new SelectResponse<Infos.CustomPrice>();
				info = await GetCustomPriceAsync(rrequest, Custentity.__Id);

				// Copies the seven read-back fields into a new info object, and only that object
				// reaches the caller.
				var sinfo = new Infos.CustomPrice
				{
					CustomPriceId = info.Result.CustomPriceId,
					PriceCodeId = info.Result.PriceCodeId,
					PriceValue = info.Result.PriceValue,
					PriceValueId = info.Result.PriceValueId,
					PriceListId = info.Result.PriceListId,
					ItemId = info.Result.ItemId,
					PriceStatusId = info.Result.PriceStatusId
				};
				return ActionResponse<Infos.CustomPrice>.CreateSuccessResponse("Custom Price saved successfully", sinfo);
			}
		}
		#endregion CutomPrice

		#region PriceValue

		#region Select_Methods

		/// <summary>
		/// Pages one list's price values, restricted to active items of the list's LobId, and
		/// rebuilds them as new objects with TotalRecords from a count query; rows with no
		/// PriceValueId are zero-filled.
		/// </summary>
		public async Task<SelectResponse<List<Infos.PriceValue>>> GetNewAddedPriceValuesAsync(SelectRequest request, long PriceListId, int page)
		{
			Exp exp = request.Filter();
			// With PriceListId 0 no list condition is added.
			if (PriceListId != 0)
				exp &= Exp.Eq(Infos.PriceValue.Property.PriceListId.ToString(), PriceListId);
			var SelectRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
			SelectResponse<Infos.PriceList> pricelist = await GetPriceListAsync(SelectRequest, PriceListId);
			// This subquery selects the ids of items whose product has lobid equal to the price
			// list's LobId and whose item statusid is 1; exp then keeps only price values for
			// those items.
			Select select = new Select("GalmelioTransact_Items")
				.Columns("ItemId")
				.InnerJoin("GalmelioTransact_Products",Exp.EqColumns("GalmelioTransact_Items.productid", "GalmelioTransact_Products.productid"))
				.Where("lobid", pricelist.Result.LobId);
			select = select.Where("GalmelioTransact_Items.statusid", 1);
			var pricevalRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
			exp &= Exp.In("ItemId",select);
			pricevalRequest.Filter(exp);
			// The caller's page is one-based, as the store numbers its pages, with ten rows per
			// page.
			pricevalRequest.SetPaging(page, 10);
			// EnableCount makes the response carry TotalRecords across all pages, which the grid
			// reports as its total.
			pricevalRequest.EnableCount();
			SelectResponse<List<Infos.PriceValue>> objlist = await GetListAsync<Infos.PriceValue>(pricevalRequest);
			var returnlist = new List<Infos.PriceValue>();
			if (objlist.Result.Count > 0)
			{
				int startIndex = 0;
				int endIndex = 0;

				if (request.GetSettings().PageSize == 0)
				{
					startIndex = 0;
					endIndex = 10;
				}
				else
				{
					// For example, PageIndex 2 and PageSize 10 give startIndex 21 and endIndex 30.
					startIndex = (request.GetSettings().PageIndex * request.GetSettings().PageSize) + 1; ;
					endIndex = startIndex + request.GetSettings().PageSize - 1;
				}
				// Only endIndex is used: Take(30) keeps all of the at most ten rows the paged
				// query returned, and with PageSize 0 Take(10) does the same.
				var filterUsers = objlist.Result.Take(endIndex).ToList();
				// For Pagination code
				if (filterUsers.Count > 0)
				{
					foreach (var value in filterUsers)
					{
						
						// PriceListId comes from the parameter, not the row, and PriceListName is
						// not copied.
						var valInfo = new Infos.PriceValue()
						{
							ItemId = value.ItemId,
							PriceListId = PriceListId,
							SKU = value.SKU,
							ItemName = value.ItemName

						};



						// This is for new Item.
						if (value.PriceValueId == 0)
						{
							valInfo.PriceValueId = 0;
							valInfo.ListPrice = 0;
							valInfo.Mrp = 0;
							valInfo.Excise = 0;
							valInfo.ExcisePercent = 0;
						}
						else
						{
							var selectedValue = value;
							valInfo.ListPrice = selectedValue.ListPrice;
							valInfo.Mrp = selectedValue.Mrp;
							valInfo.PriceValueId = selectedValue.PriceValueId;
							valInfo.Excise = selectedValue.Excise;
							valInfo.ExcisePercent = selectedValue.ExcisePercent;
							valInfo.MrpId = selectedValue.MrpId;
						}
						returnlist.Add(valInfo);
					}
				}

			}
			// Only Result and TotalRecords are carried into the new response.
			var bkx = new SelectResponse<List<Infos.PriceValue>>();
			bkx.Result = returnlist;
			bkx.TotalRecords = objlist.TotalRecords;
			return bkx;
		}

		/// <summary>
		/// Finds another price value in the same list with the same item, MrpId and Mrp, excluding
		/// PriceValueId; with PriceValueId 0 every match counts. The conditions are ANDed onto the
		/// caller's filter.
		/// </summary>
		public async Task<SelectResponse<Infos.PriceValue>> GetPriceValueByIdAsync(SelectRequest srequest, long PriceListId, long PriceValueId, long ItemId, long MrpId, decimal Mrp)
		{
			Exp exp = srequest.Filter();
			exp &= !Exp.Eq(Infos.PriceValue.Property.PriceValueId.ToString(), PriceValueId);
			exp &= Exp.Eq(Infos.PriceValue.Property.PriceListId.ToString(), PriceListId);
			exp &= Exp.Eq(Infos.PriceValue.Property.ItemId.ToString(), ItemId);
			exp &= Exp.Eq(Infos.PriceValue.Property.MrpId.ToString(), MrpId);
			exp &= Exp.Eq(Infos.PriceValue.Property.Mrp.ToString(), Mrp);
			srequest.Filter(exp);
			return await GetSingleAsync<Infos.PriceValue>(srequest);
		}

		/// <summary>
		/// Looks up a single price value for the list and item, with no MRP condition.
		/// </summary>
		public async Task<SelectResponse<Infos.PriceValue>> GetPriceValueByIdAsync(SelectRequest srequest, long PriceListId, long ItemId)
		{
			Exp exp = srequest.Filter();
			exp &= Exp.Eq(Infos.PriceValue.Property.PriceListId.ToString(), PriceListId);
			exp &= Exp.Eq(Infos.PriceValue.Property.ItemId.ToString(), ItemId);
			srequest.Filter(exp);
			return await GetSingleAsync<Infos.PriceValue>(srequest);
		}


		public async Task<SelectResponse<Infos.PriceValue>> GetPriceValueAsync(SelectRequest srequest, long PriceListId, long ItemId, long? MrpId = null)
		{
			Exp exp = srequest.Filter();
			exp &= Exp.Eq(Infos.PriceValue.Property.ItemId.ToString(), ItemId);
			exp &= Exp.Eq(Infos.PriceValue.Property.PriceListId.ToString(), PriceListId);
			// A MrpId of 0 is treated like null, so no MRP condition is added.
			if (MrpId.HasValue && MrpId.Value != 0)
				exp &= Exp.Eq(Infos.PriceValue.Property.MrpId.ToString(), MrpId.Value);
			srequest.Filter(exp);
			return await GetSingleAsync<Infos.PriceValue>(srequest);
		}

		public async Task<SelectResponse<List<Infos.PriceValue>>> GetPriceValuesAsync(SelectRequest srequest, long PriceListId, string ItemIds, long? MrpId)
		{
			// ItemIds is comma-separated and empty pieces are dropped, so "4,,7," gives [4, 7]; a
			// piece that isn't a whole number makes long.Parse throw FormatException.
			string[] Items = ItemIds.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
			long[] Item_Ids = Array.ConvertAll(Items, long.Parse);
			Exp exp = srequest.Filter();
			exp &= Exp.In((Infos.PriceValue.Property.ItemId.ToString()), Item_Ids);
			exp &= Exp.Eq(Infos.PriceValue.Property.PriceListId.ToString(), PriceListId);
			if (MrpId.HasValue && MrpId.Value != 0)
				exp &= Exp.Eq(Infos.PriceValue.Property.MrpId.ToString(), MrpId.Value);
			// Sorts by CreatedDate descending, so the newest rows come first.
			srequest.SortBy(new SortList { new Sort("CreatedDate", Unibase.Data.Enums.SortOrder.Descending) });
			srequest.Filter(exp);
			return await GetListAsync<Infos.PriceValue>(srequest);
		}

		/// <summary>
		/// Builds one page of grid rows for price list Id: it looks up the list, applies the
		/// optional search text, pages the list's price values, then adds item name and custom
		/// prices per row. It returns null, not an error response, when the list doesn't exist.
		/// </summary>
		[SelectMethod(ApiName = "get values for grid", ParamName1 = "id", ParamName2 = "page", ParamName3 = "rows", ParamName4 = "query", AppName = "transact", Description = "get valuesforgrid by pricelistid", UniqueName = "galmelio_transact_pricelist_getpricelistitems", MethodName = "getpricelistitems", ModuleName = "pricelists", PackageName = "galmelio")]

		public async Task<SelectResponse<Infos.PriceList.PagedList>> GetValuesForGridDataAsync(SelectRequest srequest, long Id, int page, int rows, string query)
		{
			Exp filter = srequest.Filter();

			// The rows argument is overridden, so every page holds ten rows.
			rows = 10;
			var selectres = new SelectResponse<Infos.PriceList.PagedList>();
			var pagedlist = new Infos.PriceList.PagedList();

			// This call leaves srequest's filter as the PriceListId match, which the next filter
			// read takes as the base of the search filter.
			var pricelist = await GetPriceListAsync(srequest, Id);
			if (pricelist.Result == null)
				return null;
			Exp exp = srequest.Filter();
			// The literal text "null" is treated as no search.
			if(query=="null")
			{
				query="";
			}
			if (!String.IsNullOrEmpty(query))
			{
				// "!25" becomes "%" before URL-decoding, so "shoe!2520red" becomes "shoe%20red"
				// and then "shoe red".
				query = query.Replace("!25", "%");
				query = HttpUtility.UrlDecode(query);
				exp &= Exp.Like(Galmelio.Transact.Inventory.Infos.Item.Property.ItemName.ToString(), query);
				// Applied in turn, the two operators give (base AND ItemName like query) OR SKU
				// like query.
				exp |= Exp.Like(Galmelio.Transact.Inventory.Infos.Item.Property.SKU.ToString(), query);
				srequest.Filter(exp);
			}
			// A new request without the caller's transaction carries the search filter and ten-row
			// paging into GetNewAddedPriceValuesAsync, which ANDs its own conditions onto it.
			var Request = new SelectRequest() { Identity = srequest.Identity };
			long lobid = pricelist.Result.LobId;
			Request.GetSettings().PageIndex = page;
			Request.GetSettings().PageSize = rows;
			Request.Filter(exp);
			Request.SetPaging(page, rows);
			SelectResponse<List<Infos.PriceValue>> list = await GetNewAddedPriceValuesAsync(Request, Id, page);
			// GetPriceCodesAsync replaces srequest's filter, so the price codes come from the
			// list's LobId alone and the search text doesn't narrow them.
			SelectResponse<List<Infos.PriceCode>> s = await GetPriceCodesAsync(srequest, lobid);
			var pricecodes = s;
			// Each row's eleven cells are in a fixed order that the grid reads by position. Item
			// name and custom prices are fetched per row and waited on with .Result, so a ten-row
			// page makes ten item lookups and ten custom-price calls one after another; the
			// fetched name also overwrites entity.ItemName.
			var resultrows = list.Result.Select(entity => new Infos.PriceList.PagedRow
			{
				Id = entity.PriceValueId,
				Cells = new[] {
					entity.PriceValueId.ToString(),
					entity.ItemName=GetItemAsync(Request,entity.ItemId).Result,
					entity.ItemId.ToString(),
					entity.ListPrice.ToString(),
					entity.Mrp.ToString(),
					entity.Excise.ToString(),
					GetCustomPricesAsync(Request,entity.ItemId,Id,pricecodes.Result,entity.PriceValueId).Result,
					entity.SKU,
					entity.ExcisePercent.ToString(),
					entity.MrpId.ToString(),
					entity.PriceListName
				}
			}).ToList();
			pagedlist._rows = resultrows;
			// TotalRecords from the count query is narrowed to int.
			pagedlist._totalRecords = Convert.ToInt32(list.TotalRecords);
			selectres.Result = pagedlist;
			return selectres;
		}
		/// <summary>
		/// Returns an item's name, or null for item id 0. The item manager is resolved from
		/// DependencyConfig on each call and queried with a new request that carries only the
		/// caller's Identity, without the caller's transaction.
		/// </summary>
		public async Task<string> GetItemAsync(SelectRequest sreq, long itemid)
		{

			var rrequest = new SelectRequest() { Identity = sreq.Identity };


			if (itemid == 0)
				return null;
			SelectResponse<Galmelio.Transact.Inventory.Infos.Item> _itemInfo = null;
			if (_itemInfo == null)
			{
				IItemManager itemManager = DependencyConfig.Resolve<IItemManager>();
				_itemInfo = await itemManager.GetItemAsync(rrequest, itemid);
			}
			return _itemInfo.Result.ItemName;
		}

		#endregion Select_Methods

		#endregion PriceValue
	}
}
