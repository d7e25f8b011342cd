/*
 * Builds a pre-filled estimate for a lead, and looks up one estimate item by estimate and item id.
 * GetDetailsAsync resolves, in order, the installed app, branch, line of business, numbering
 * series, payment term, price code, inventory apply type, permissions and order settings. It also
 * reads the lead row through GetLeadDetailsAsync. Each step writes into one Estimate object. Three
 * early exits (app not found, company id 0, no series) roll back the request's transaction and
 * return a success response carrying a message and the partly filled estimate. The request object
 * is shared and changed along the way: its filter, sort, role setting and paging are reset
 * mid-method.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Estimates.Infos;
using Galmelio.CRM.Companies.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.Inventory.Enums;
using System.Text.Json;
using System.Web;
using Unibase.Core;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.Apps.Managers;
using Galmelio.Transact;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Series.Infos;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Enums;
using Unibase.Platform.Forms.Infos;
using Galmelio.Transact.Estimates.Requests;


using EstimateItem = Galmelio.Transact.Estimates.Infos.EstimateItem;
namespace Galmelio.Transact.Estimates.Managers
{
    internal partial class EstimateManager : BaseManager_Ext, IEstimateManager
    {



      

        /// <summary>
        /// Selects every column of the lead rows whose leadid matches and converts the DataTable to
        /// a list of dictionaries with JsonHelper. That list is serialized into a JSON string in
        /// Result, so callers must deserialize it again. A null table yields null instead of a
        /// response.
        /// </summary>
        public async Task<SelectResponse> GetLeadDetailsAsync(SelectRequest srequest, long LeadId)
        {

            Select sel = new Select().AllColumns().From("galmeliocrm_leads");
            sel = sel.Where("leadid", LeadId);

            // The parameter carries the same name and value as the Where clause on leadid, and
            // both are handed to GetDataTableAsync together.
            List<Parameter> parameters = new List<Parameter>();
            parameters.Add(new Parameter("leadid", LeadId));

            DataTable dtData = await GetDataTableAsync(srequest, sel, parameters);
            if (dtData == null)
                return null;
            List<Dictionary<string, object>> tabledata = JsonHelper.ToJson(dtData);
            string JsonData = JsonSerializer.Serialize(tabledata);
            var res = new SelectResponse();
            res.Result = JsonData;
            return res;
        }

        /// <summary>
        /// ParamName1 to ParamName4 name the four values the method takes after the request, in the
        /// same order: leadid, lobid, ordertypeid and branchid.
        /// </summary>
        [SelectMethod(
            AppName = "transact",
            ApiName = "getleaddetails",
            PackageName = "galmelio",
            ModuleName = "estimates",
            UniqueName = "galmelio_transact_estimates_getdetails",
            MethodName = "getleaddetails",
            ParamName1 = "leadid",
            ParamName2 = "lobid",
            ParamName3 = "ordertypeid",
            ParamName4 = "branchid",
            Description = "getdetails"
        )]

        public async Task<SelectResponse<Galmelio.Transact.Estimates.Infos.Estimate>> GetDetailsAsync(SelectRequest request, long LeadId, long LobId, OrderType OrderTypeId, long BranchId)
        {
            // Fields are filled step by step. The same object is returned on the early exits, so
            // callers may receive an estimate with only some fields set.
            var res = new Galmelio.Transact.Estimates.Infos.Estimate();
            ICompanyManager _companyManager = DependencyConfig.Resolve<ICompanyManager>();
            IRuleManager _ruleManager = DependencyConfig.Resolve<IRuleManager>();
            ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            ILobManager _lobManager = DependencyConfig.Resolve<ILobManager>();
            IPaymentTermManager _paymentTermManager = DependencyConfig.Resolve<IPaymentTermManager>();
            IPriceListManager _priceListManager = DependencyConfig.Resolve<IPriceListManager>();
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            IOrderManager _orderManager = DependencyConfig.Resolve<IOrderManager>();
            ITagManager _tagManager = DependencyConfig.Resolve<ITagManager>();

            long InstalledAppId = 0;
            long SeriesId = 0;
            long BillingAddressId = 0;
            string appUniqueName = "";
            string orderSettingName = "";

            // Only SalesEstimate selects the sales-estimate app; every other order type falls back
            // to the sales-order app. Both branches use the same order setting name.
            switch (OrderTypeId)
            {
                case OrderType.SalesEstimate:
                    appUniqueName = "Galmelio_Extension_Transact_SalesEstimate_App_SalesEstimate";
                    orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesOrder";
                    break;
                default:
                    appUniqueName = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder";
                    orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesOrder";
                    break;
            }

            var InstalledAppInfo = await _appManager.GetInstalledAppAsync(request, appUniqueName);
            // A missing installed app ends the method. The response is still built as a success,
            // so callers have to check the message to tell this case apart.
            if (InstalledAppInfo.Result != null)
            {

                InstalledAppId = InstalledAppInfo.Result.InstalledAppId;
                res.InstalledAppId = InstalledAppId;
            }
            else
            {
                await request.RollbackTransactionAsync();
                return SelectResponse<Galmelio.Transact.Estimates.Infos.Estimate>.CreateSuccessResponse("App with UniqueId - " + appUniqueName + " not found", res);
            }

            // A BranchId of 0 means the branch comes from the identity's settings. The companyid
            // setting is read first, and a value of 0 stops the method with a message.
            if (BranchId == 0)
            {
                long CompanyId = Convert.ToInt64(request.Identity.GetSetting("companyid").SettingValue);
                if (CompanyId == 0)
                {
                    await request.RollbackTransactionAsync();
                    return SelectResponse<Galmelio.Transact.Estimates.Infos.Estimate>.CreateSuccessResponse("Please Configure Default Branch", res);
                }
                else
                {
                    // The local BranchId is replaced here, so the later GetSettingByLobIdAsync
                    // call uses the branch from settings rather than 0.
                    BranchId = Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue);

                    res.CompanyId = CompanyId;
                    // If the branch lookup returns nothing, CompanyId and BranchId are still set
                    // but the company and branch names stay unset.
                    var companyInfo = await _companyManager.GetBranchAsync(request, BranchId);
                    if (companyInfo.Result != null)
                    {
                        res.CompanyId = CompanyId;
                        res.CompanyName = companyInfo.Result.CompanyName;
                        res.BranchId = BranchId;
                        res.BranchName = companyInfo.Result.BranchName;
                        res.BranchShortCode = companyInfo.Result.ShortCode;
                    }
                    
                    // The branch id doubles as the ship-from address id, and the ship-from name
                    // copies whatever BranchName holds after the lookup.
                    res.ShipFromAddressId = BranchId;
                    res.ShipFromAddressName = res.BranchName;
                    res.BranchId = BranchId;
                    res.BranchName = res.BranchName;
                }
            }
            else
            {
                // With an explicit branch only the id is stored; company and branch names are not
                // looked up on this path.
                res.BranchId = BranchId;
            }

            // A LobId of 0 is derived from the first tag group of the lead's group-wise tags. The
            // local LobId is updated, so series, payment term, price code, inventory and settings
            // lookups all use it. If the lead has no tags, LobId stays 0 and the series and
            // inventory steps are skipped.
            if (LobId == 0)
            {
                var tagInfo = await _tagManager.GetGroupWiseTagAsync(request, LeadId);

                if (tagInfo.Result != null)
                {
                    if (tagInfo.Result.Count > 0)
                    {
                        var LobInfo = await _lobManager.GetLobTagGroupsAsync(request, tagInfo.Result[0].TagGroupId);
                        if (LobInfo.Result != null)
                        {
                            LobId = LobInfo.Result.LobId;
                            res.LobId = LobId;
                            res.LobName = LobInfo.Result.LobName;
                            res.TagGroupId = LobInfo.Result.TagGroupId;
                        }
                    }
                }

            }
            else
            {
                res.LobId = LobId;
                // IsMultipleLobs is set only when the caller supplied the line of business.
                res.IsMultipleLobs = false;
                var LobInfo = await _lobManager.GetLobAsync(request, LobId);
                if (LobInfo.Result != null)
                {
                    res.LobName = LobInfo.Result.LobName;
                    res.TagGroupId = LobInfo.Result.TagGroupId;
                }
            }
           
            // The JSON from GetLeadDetailsAsync is parsed back into request Estimate objects. Only
            // the first row supplies AddressName1 and LeadName, and Description is cleared to an
            // empty string.
            var leadInfo = await GetLeadDetailsAsync(request, LeadId);

            if(leadInfo != null && leadInfo.Result != null)
            {
                string data = leadInfo.Result.ToString(); 
                var deserializeObj = JsonHelper.DeserializeJson<List<Galmelio.Transact.Estimates.Requests.Estimate>>(data);
                if (leadInfo.Result != null && deserializeObj.Count > 0)
                {
                    res.AddressName1 = deserializeObj[0].AddressName1;
                    res.LeadName = deserializeObj[0].LeadName;
                    res.Description = "";
                }
            }
            
            if (LobId != 0)
            {
                long fiscalYearId = res.BranchId;
                // Rule-based series settings for the line of business and installed app are tried
                // first.
                var SeriesInfo = await _ruleManager.GetSeriesSettingsAsync(request, res.LobId, fiscalYearId, InstalledAppId);

                // When rules match, the first setting becomes the default series and SeriesList is
                // left empty. Otherwise the active series of the installed app are used, and
                // SeriesSettings is left empty.
                if (SeriesInfo.Result.Count > 0)
                {
                    SeriesId = SeriesInfo.Result[0].SeriesId;
                    res.SeriesId = SeriesId;
                    res.SeriesName = SeriesInfo.Result[0].SeriesName;
                    res.SeriesSettings = SeriesInfo.Result;
                    res.SeriesList = new List<Unibase.Platform.Series.Infos.Series>();
                }
                else
                {
                    var _SeriesInfo = await _seriesManager.GetActiveSeriesListAsync(request, 0, InstalledAppId);

                    if (_SeriesInfo.Result != null && _SeriesInfo.Result.Count > 0)
                    {
                        SeriesId = _SeriesInfo.Result[0].SeriesId;
                        res.SeriesId = SeriesId;
                        res.SeriesName = _SeriesInfo.Result[0].SeriesName;
                        res.SeriesSettings = new List<Galmelio.Transact.Automation.Infos.SeriesSetting>(); ;
                        res.SeriesList = _SeriesInfo.Result;

                    }
                    else
                    {
                        // Finding no series at all ends the method with a rollback and a message.
                        await request.RollbackTransactionAsync();
                        return SelectResponse<Galmelio.Transact.Estimates.Infos.Estimate>.CreateSuccessResponse("No Series Found", res);
                    }

                }
            }
            
            // Looks up the lead's payment term for the line of business. A missing or inactive
            // term is replaced by the default term.
            var PaymentTermInfo = await _paymentTermManager.GetPaymentTermByOrgAsync(request, LeadId, LobId);
            if (PaymentTermInfo.Result == null ||  PaymentTermInfo.Result.StatusId == ((int)Unibase.Platform.Data.Status.Inactive))
            {
                PaymentTermInfo = await _paymentTermManager.GetDefaultPaymentTermAsync(request);
            }
            if (PaymentTermInfo.Result != null)
            {
                res.PaymentTermId = PaymentTermInfo.Result.PaymentTermId;
                res.PaymentTermName = PaymentTermInfo.Result.PaymentTermName;
                // Terms are stored URL-encoded. For example, "Net%2030+days" decodes to "Net 30
                // days", since UrlDecode turns both %20 and + into spaces.
                res.Terms = HttpUtility.UrlDecode(PaymentTermInfo.Result.Terms);
            }
            
            // The lead id is passed as the contact id when looking up the price code.
            long ContactId = LeadId;
            var PriceCodeInfo = await _priceListManager.GetPriceCodeByContactAsync(request, ContactId, LobId);
            if (PriceCodeInfo.Result != null)
            {
                res.PriceCodeId = PriceCodeInfo.Result.PriceCodeId;
                res.IsSeperateExcise = PriceCodeInfo.Result.IsSeperateExcise;
                res.AdvancePriceCodeId = PriceCodeInfo.Result.AdvancePriceCodeId;
            }

            // Clears filter, sort, role setting and paging on the shared request so the
            // order-manager calls below run unfiltered and unpaged. These changes remain on the
            // request after the method returns.
            request.Filter(null);
            request.SortBy(null);
            request.RoleSetting = "";
            request.SetPaging(0, 0);
            if (LobId != 0)
            {
                // The inventory apply type depends on line of business, order type and branch, and
                // is stored as its integer value. It is read only when a line of business is
                // known.
                SelectResponse<InventoryApplyType> InventoryInfo = await _orderManager.GetInventoryApplyTypeAsync(request, res.LobId, OrderTypeId, res.BranchId);
                res.InventoryApplyType = (int)InventoryInfo.Result;
            }

            var Permissions = await _orderManager.GetPermissionsAsync(request, InstalledAppInfo.Result.InstalledAppId);
            res.Permissions = Permissions.Result;

            // The order setting is read with the possibly derived LobId, which may still be 0, and
            // the resolved BranchId.
            var OrderSettingsInfo = await _orderManager.GetSettingByLobIdAsync(request, orderSettingName,LobId, BranchId);

            if (OrderSettingsInfo.Result != null)
            {
                // An empty or null composite price type defaults to PostTax. Otherwise Enum.Parse
                // matches the stored name case-sensitively and throws ArgumentException for a name
                // outside CompositePriceType.
                if(string.IsNullOrEmpty(OrderSettingsInfo.Result.CompositePriceType))
                {
                    res.CompositePriceType = CompositePriceType.PostTax;
                }
                else
                {
                    res.CompositePriceType = (CompositePriceType)Enum.Parse(typeof(CompositePriceType), OrderSettingsInfo.Result.CompositePriceType);
                }
                res.CalculateTax = OrderSettingsInfo.Result.CalculateTax;
            }

            // Reaching this point gives a success response with an empty message, unlike the early
            // exits that carry text.
            return SelectResponse<Galmelio.Transact.Estimates.Infos.Estimate>.CreateSuccessResponse("", res);

        }
        /// <summary>
        /// ANDs EstimateId and ItemId equality onto whatever filter the request already carries and
        /// writes it back to the request. GetSingleAsync then returns one matching item. The
        /// combined filter stays on the request afterwards.
        /// </summary>
        public async Task<SelectResponse<EstimateItem>> GetEstimateItembyEstimateandItemAsync(SelectRequest request, long EstimateId, long ItemId)
        {
            var and = request.Filter();

            and &= Exp.Eq(EstimateItem.Property.EstimateId.ToString(), EstimateId);
            and &= Exp.Eq(EstimateItem.Property.ItemId.ToString(), ItemId);

            request.Filter(and);

            return await GetSingleAsync<EstimateItem>(request);
        }
    }

}
