/*
 * Builds the default header for a new order placed for one organization. It first picks the
 * installed app and the setting names that apply to the order type, or the loyalty app for points
 * orders. It then fills branch, billing and shipping address, line of business (LOB), contact,
 * sales person, payment term, price code, LOB settings, numbering series, opportunity type and
 * currency conversion into one Order object. Each step reads through a manager resolved from the
 * dependency container and writes into the same result, and later steps rely on ids fixed earlier:
 * BranchId, BillingAddressId, LobId and InstalledAppId. When a required piece is missing, the
 * method returns early with a message inside a success response that carries whatever was filled
 * so far, so the message, not the response kind, shows whether the header is complete.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Managers;
using Galmelio.Paybacks.Managers;
using Galmelio.Paybacks.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Automation.Managers;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Places.Infos;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Orders.Enums;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Apps.Infos;
using System.Web;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Inventory.Enums;

namespace Galmelio.Transact.Orders.Managers
{
    partial class OrderManager
    {
        /// <summary>
        /// Exposes the method as the "getdetails" select API of the transact app. The six parameter
        /// names line up, in order, with the arguments that follow the request: organization, LOB,
        /// order type, points flag, branch and lead flag.
        /// </summary>
        [SelectMethod(
            ApiName ="getdetails",
            ParamName1 = "organizationid",
            ParamName2 = "lobid",
            ParamName3 = "ordertypeid",
            ParamName4 = "ispointsorder",
            ParamName5 = "branchid",
            ParamName6 = "islead",
            AppName = "transact",
            Description = "getdetails",
            UniqueName = "galmelio_transact_orders_getdetails",
            MethodName = "getdetails",
            ModuleName = "orders",
            PackageName = "galmelio"
            )]
        public async Task<SelectResponse<Order>> GetDetailsAsync(SelectRequest request, long OrganizationId, long LobId, OrderType OrderTypeId, bool IsPointsOrder, long BranchId, bool IsLead)
        {
            // The single result object filled by every step below. Every return, including each
            // early exit with a message, hands back this same instance in whatever state it has
            // reached.
            Order res = new Order();

            // Managers are resolved from the container on each call. Several of them are used more
            // than once below; the LOB manager, for example, serves both address-based and
            // tag-based LOB lookups.
            var _companyManager = Unibase.Dependency.DependencyConfig.Resolve<ICompanyManager>();
            var _orgContactManager = Unibase.Dependency.DependencyConfig.Resolve<IOrgContactManager>();
            var _addressManager = Unibase.Dependency.DependencyConfig.Resolve<IAddressManager>();
            var _ruleManager = Unibase.Dependency.DependencyConfig.Resolve<IRuleManager>();
            var _seriesManager = Unibase.Dependency.DependencyConfig.Resolve<ISeriesManager>();
            var _lobManager = Unibase.Dependency.DependencyConfig.Resolve<ILobManager>();
            var _contactManager = Unibase.Dependency.DependencyConfig.Resolve<IContactManager>();
            var _organizationManager = Unibase.Dependency.DependencyConfig.Resolve<IOrganizationManager>();
            var _paymentTermManager = Unibase.Dependency.DependencyConfig.Resolve<IPaymentTermManager>();
            var _priceListManager = Unibase.Dependency.DependencyConfig.Resolve<IPriceListManager>();
            var _appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
            var _tagManager = Unibase.Dependency.DependencyConfig.Resolve<ITagManager>();
            var _schemeManager = Unibase.Dependency.DependencyConfig.Resolve<ISchemeManager>();
            var _employeeLeverageManager = Unibase.Dependency.DependencyConfig.Resolve<IEmployeeLeverageManager>();

            long ContactNumberId = 0;
            // For points orders the organization's current loyalty point balance is loaded. When
            // the scheme manager finds nothing, LoyaltyPoints keeps the Order default.
            if (IsPointsOrder)
            {
                var LoyaltyPointsInfo = await _schemeManager.GetLoyaltyPointsAsync(request, OrganizationId);
                if (LoyaltyPointsInfo.Result != null)
                {
                    res.LoyaltyPoints = LoyaltyPointsInfo.Result.Points;
                }
            }


            // Zero in any of these ids means "not found yet". A later block is skipped when
            // InstalledAppId or LobId is still zero, and BillingAddressId stays zero for leads
            // because their address step is not run.
            long InstalledAppId = 0, SeriesId = 0, BillingAddressId = 0, OrgContactId = 0;
            // Most lookups below go through srequest rather than the incoming request. It is
            // rebuilt from the original before the LOB settings are read.
            var srequest = SelectRequest.FromRequest(request);

            string appUniqueName = "";
            string orderSettingName = "";
            string displayUnitPriceSettingName = "";
            // The order-date setting uses one name for every order type, and it is read later with
            // branch 0 rather than the order's branch.
            string displayOrderDateSettingName = "Galmelio_Extension_Transact_Orders_Setting_OrderDateConfiguration";

            // Maps the order type to its app and its order-setting name. Sales-side types share
            // the sales order setting, while purchase-side types and production planning share the
            // purchase order setting. Every non-points type uses the same display-unit-price
            // setting, and an unlisted type falls back to the sales order app and settings.
            if (!IsPointsOrder)
                switch (OrderTypeId)
                {
                    case OrderType.SalesOrder:
                        appUniqueName = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder";
                        orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesOrder";
                        displayUnitPriceSettingName = "Galmelio_Extension_Transact_Orders_Setting_Sales_DisplayUnitPrice";
                        break;
                    case OrderType.PurchaseOrder:
                        appUniqueName = "Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder";
                        orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder";
                        displayUnitPriceSettingName = "Galmelio_Extension_Transact_Orders_Setting_Sales_DisplayUnitPrice";
                        break;
                    case OrderType.SalesOpportunity:
                        appUniqueName = "Galmelio_Extension_Transact_SalesOpportunity_App_SalesOpportunity";
                        orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesOrder";
                        displayUnitPriceSettingName = "Galmelio_Extension_Transact_Orders_Setting_Sales_DisplayUnitPrice";
                        break;
                    case OrderType.PurchaseOpportunity:
                        appUniqueName = "Galmelio_Extension_Transact_PurchaseOpportunity_App_PurchaseOpportunity";
                        orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder";
                        displayUnitPriceSettingName = "Galmelio_Extension_Transact_Orders_Setting_Sales_DisplayUnitPrice";
                        break;
                    case OrderType.SalesClaim:
                        appUniqueName = "Galmelio_Extension_Transact_SalesClaim_App_SalesClaim";
                        orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesOrder";
                        displayUnitPriceSettingName = "Galmelio_Extension_Transact_Orders_Setting_Sales_DisplayUnitPrice";
                        break;
                    case OrderType.PurchaseClaim:
                        appUniqueName = "Galmelio_Extension_Transact_PurchaseClaim_App_PurchaseClaim";
                        orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder";
                        displayUnitPriceSettingName = "Galmelio_Extension_Transact_Orders_Setting_Sales_DisplayUnitPrice";
                        break;
                    case OrderType.SalesEstimate:
                        appUniqueName = "Galmelio_Extension_Transact_SalesEstimate_App_SalesEstimate";
                        orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesOrder";
                        displayUnitPriceSettingName = "Galmelio_Extension_Transact_Orders_Setting_Sales_DisplayUnitPrice";
                        break;
                    case OrderType.PurchaseEstimate:
                        appUniqueName = "Galmelio_Extension_Transact_PurchaseEstimate_App_PurchaseEstimate";
                        orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder";
                        displayUnitPriceSettingName = "Galmelio_Extension_Transact_Orders_Setting_Sales_DisplayUnitPrice";
                        break;

                    case OrderType.PurchaseContract:
                        appUniqueName = "Galmelio_Extension_Transact_PurchaseContract_App_PurchaseContract";
                        orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder";
                        displayUnitPriceSettingName = "Galmelio_Extension_Transact_Orders_Setting_Sales_DisplayUnitPrice";
                        break;
                    case OrderType.SalesContract:
                        appUniqueName = "Galmelio_Extension_Transact_SalesContract_App_SalesContract";
                        orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesOrder";
                        displayUnitPriceSettingName = "Galmelio_Extension_Transact_Orders_Setting_Sales_DisplayUnitPrice";
                        break;

                    case OrderType.PurchasePlanning:
                        appUniqueName = "Galmelio_Extension_Transact_PurchasePlanning_App_PurchasePlanning";
                        orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder";
                        displayUnitPriceSettingName = "Galmelio_Extension_Transact_Orders_Setting_Sales_DisplayUnitPrice";
                        break;
                    case OrderType.ProductionPlanning:
                        appUniqueName = "Galmelio_Extension_Transact_ProductionPlanning_App_ProductionPlanning";
                        orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder";
                        displayUnitPriceSettingName = "Galmelio_Extension_Transact_Orders_Setting_Sales_DisplayUnitPrice";
                        break;

                    default:
                        appUniqueName = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder";
                        orderSettingName = "Galmelio_Extension_Transact_Orders_Setting_SalesOrder";
                        displayUnitPriceSettingName = "Galmelio_Extension_Transact_Orders_Setting_Sales_DisplayUnitPrice";
                        break;
                }
            else
            {
                // Points orders use the loyalty app's unique name as both app and setting name.
                // They leave the display-unit-price setting name empty, and that empty name is
                // later passed to the setting read as is.
                appUniqueName = "Galmelio_Paybacks_Loyalty_Loyalty_App_Loyalty";
                orderSettingName = "Galmelio_Paybacks_Loyalty_Loyalty_App_Loyalty";
            }

            // The installed app id found here gates both the permissions read and the series
            // lookup further down.
            var InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);

            if (InstalledAppInfo.Result != null)
            {
                InstalledAppId = InstalledAppInfo.Result.InstalledAppId;
                res.InstalledAppId = InstalledAppId;
            }
            else
            {
                // Only points orders get a second chance at another app when the loyalty app is
                // not installed. For other order types, a missing app leaves InstalledAppId at 0,
                // and permissions and series are then not filled.
                if (IsPointsOrder)
                {
                    appUniqueName = "Galmelio_Paybacks_AROnboarding_AROnboarding_App_AROnboarding";
                    orderSettingName = "Galmelio_Paybacks_AROnboarding_AROnboarding_App_AROnboarding";
                    InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
                    if (InstalledAppInfo.Result != null)
                    {
                        InstalledAppId = InstalledAppInfo.Result.InstalledAppId;
                        res.InstalledAppId = InstalledAppId;
                    }
                }
            }

            // A BranchId of 0 means "use the user's defaults": company and branch come from the
            // identity settings. A company setting of 0 ends the call with a message, before any
            // branch data is set.
            if (BranchId == 0)
            {
                long CompanyId = srequest.Identity.GetSetting<long>("companyid");
                if (CompanyId == 0)
                {
                    return SelectResponse<Order>.CreateSuccessResponse("Please Configure Default Branch", res);
                }
                BranchId = srequest.Identity.GetSetting<long>("branchid");
                res.CompanyId = CompanyId;
                
                // The branch record supplies company and branch names. The branch also serves as
                // the bill-from address, so BillFromAddressId is simply the branch id.
                var companyInfo = await _companyManager.GetBranchAsync(srequest, BranchId);
                if (companyInfo.Result != null)
                {
                    res.CompanyId = CompanyId;
                    res.CompanyName = companyInfo.Result.CompanyName;
                    res.BranchId = BranchId;
                    res.BranchName = companyInfo.Result.BranchName;
                    res.BillFromAddressId = BranchId;
                    res.BillFromAddressName = companyInfo.Result.BranchName;
                    res.BranchShortCode = companyInfo.Result.ShortCode;
                }

                // Ship-from is the branch's default warehouse when one is set, otherwise the
                // branch itself. For example, warehouse 42 with an empty short code gives
                // ShipFromAddressId 42 and the branch's ShortCode as WarehouseShortCode.
                if (companyInfo.Result != null && companyInfo.Result.DefaultWarehouseId != 0)
                {
                    res.ShipFromAddressId = companyInfo.Result.DefaultWarehouseId;
                    res.ShipFromAddressName = companyInfo.Result.DefaultWarehouseName;
                    res.WarehouseShortCode = string.IsNullOrEmpty(companyInfo.Result.DefaultWarehouseShortCode) ? companyInfo.Result.ShortCode : companyInfo.Result.DefaultWarehouseShortCode;
                }
                else
                {
                    res.ShipFromAddressId = BranchId;
                    res.ShipFromAddressName = res.BranchName;
                    res.WarehouseShortCode = companyInfo.Result?.ShortCode;
                }

                res.BranchId = BranchId;
                res.BranchName = res.BranchName;
            }
            else
            {
                // When the caller supplies a branch, only the id is stored. Company, branch names
                // and ship-from fields are not filled on this path.
                res.BranchId = BranchId;
            }

            // Non-lead orders need the organization's default address. It becomes both the billing
            // and the shipping address, and its absence ends the call with a message.
            if (!IsLead)
            {
                var addressInfo = await _addressManager.GetDefaultAddressByContactIdAsync(srequest, OrganizationId);
                if(addressInfo.Result != null)
                {
                    var addInfo = addressInfo.Result;
                    var AddressErrorMsg = "";

                    // Only the first missing part is reported, checked in the order city,
                    // district, state, country. For example, an address with a city but no
                    // district and no state produces "Please Assign District for Address -
                    // 'Main'", after the trailing comma is trimmed.
                    if(addInfo.CityId == 0)
                    {
                        AddressErrorMsg = "City,";
                    }
                    else if(addInfo.DistrictId == 0)
                    {
                        AddressErrorMsg = "District,";
                    }
                    else if(addInfo.StateId == 0)
                    {
                        AddressErrorMsg = "State,";
                    }
                    else if(addInfo.CountryId == 0)
                    {
                        AddressErrorMsg = "Country,";
                    }

                    if (!string.IsNullOrEmpty(AddressErrorMsg))
                    {
                        return SelectResponse<Order>.CreateSuccessResponse("Please Assign " + AddressErrorMsg.TrimEnd(',') + " for Address - '" + addInfo.AddressName + "'", res);
                    }
                    
                    // The local BillingAddressId feeds the address-based LOB lookup and both
                    // manager lookups further down.
                    BillingAddressId = addressInfo.Result.ContactAddressId;
                    res.BillingAddressId = addressInfo.Result.ContactAddressId;
                    res.BillingAddressName = addressInfo.Result.AddressName;
                    res.ShippingAddressId = addressInfo.Result.ContactAddressId;
                    res.ShippingAddressName = addressInfo.Result.AddressName;

                    var addr = addressInfo.Result;
                    // The shipping address text joins eight parts with commas. Empty parts still
                    // contribute their comma, so a missing landmark shows up as ",," in the text.
                    res.ShippingAddress = addr.AddressName + "," + addr.Addressline1 + "," + addr.Addressline2 + "," + addr.CityName + "," + addr.DistrictName + "," + addr.StateName + "," + addr.Landmark + "," + addr.ZipCode; 

                    res.CountryId = addressInfo.Result.CountryId;
                    res.IsCashCustomer = addressInfo.Result.IsCashCustomer;
                }
                else
                {
                    return SelectResponse<Order>.CreateSuccessResponse("Please Assign Billing Address & Shipping Address", res);
                }
            }
            // LOB resolution takes one of three paths. A non-lead order with no LOB derives it
            // from the billing address. A lead sales opportunity derives it from tags or takes the
            // given one. Every other case, including leads of other order types, uses the caller's
            // LobId.
            if (LobId == 0 && !IsLead)
            {
                var LobInfo = await _lobManager.LobsByAddressIdAsync(srequest, BillingAddressId);
                if (LobInfo.Result != null)
                {
                    if (LobInfo.Result.Count > 0)
                    {
                        // Exactly one LOB on the address is taken as is. Lobs then holds just that
                        // id, and IsMultipleLobs is false.
                        if (LobInfo.Result.Count == 1)
                        {
                            res.IsMultipleLobs = false;
                            LobId = LobInfo.Result[0].LobId;
                            res.LobId = LobInfo.Result[0].LobId;
                            res.LobName = LobInfo.Result[0].LobName;
                            res.TagGroupId = LobInfo.Result[0].TagGroupId;
                            res.Lobs = LobId.ToString();
                        }
                        else
                        {
                            // With several LOBs, Lobs becomes a comma list with a trailing comma,
                            // for example "3,7,", and the default LOB is chosen by recent use.
                            res.IsMultipleLobs = true;
                            for (int l = 0; l < LobInfo.Result.Count; l++)
                            {
                                res.Lobs += LobInfo.Result[l].LobId.ToString() + ",";
                            }
                            // Ranks each LOB by how many of the organization's ten most recent
                            // orders, by creation date, belong to it, with the highest count
                            // first. For example, if 6 of those orders are in LOB 7 and 4 are in
                            // LOB 3, row 0 is LOB 7.
                            Select select = new Select()
                            .From("galmeliocmn_lobs l")
                            .Distinct()
                            .Columns("l.LobId,LobName, taggroupid, (select count(orderid) from (select * from (select lobid, orderid from galmeliotransact_orders o where organizationid = " + OrganizationId + " order by createddate desc limit 10)q where l.lobid = q.lobid)q) as orderscount")
                            .OrderBy("orderscount", false);

                            if (!string.IsNullOrEmpty(res.Lobs))
                            {
                                // Splitting "3,7," leaves an empty last entry, which is dropped
                                // before parsing. The ranking is then limited to the address's own
                                // LOBs.
                                string[] Lobs = res.Lobs.Split(",").Where(x => !string.IsNullOrEmpty(x)).ToArray();
                                if (Lobs.Length > 0)
                                {
                                    long[] Lob_Ids = Array.ConvertAll(Lobs, s => long.Parse(s));
                                    select = select.Where(Exp.In("lobid", Lob_Ids));
                                }

                            }

                            string sql = select.ToString();
                            List<Parameter> parameters = new List<Parameter>();

                            
                            // If the query returns no rows, LobId stays 0 while IsMultipleLobs
                            // remains true. Every LOB-dependent block below is then skipped.
                            var dt = await GetDataTableAsync(srequest, sql, select.GetParameters());
                            if (dt != null)
                            {

                                if (dt.Rows.Count > 0)
                                {
                                    long Count = Convert.ToInt64(dt.Rows[0]["orderscount"].ToString());
                                    LobId = Convert.ToInt64(dt.Rows[0]["lobid"].ToString());
                                    res.LobId = Convert.ToInt64(dt.Rows[0]["lobid"].ToString());
                                    res.LobName = dt.Rows[0]["lobname"].ToString();
                                    res.TagGroupId = Convert.ToInt64(dt.Rows[0]["taggroupid"].ToString());
                                }


                            }



                        }
                    }
                    else
                    {
                        // An empty LOB list ends the call with the manager's message. For purchase
                        // orders only, the word "Customer" in that text is replaced by "Vendor".
                        var LobMessage = LobInfo.Message;
                        if(OrderTypeId == OrderType.PurchaseOrder)
                        {
                            LobMessage = LobMessage.Replace("Customer", "Vendor");
                        }
                        return SelectResponse<Order>.CreateSuccessResponse(LobMessage, res);
                    }
                }
                else
                {
                    // A null LOB result also ends the call, passing the manager's message through
                    // unchanged.
                    return SelectResponse<Order>.CreateSuccessResponse(LobInfo.Message, res);
                }
            }
            else if(IsLead && OrderTypeId == OrderType.SalesOpportunity)
            {
                // A lead without a LOB gets one through its first group-wise tag: that tag's group
                // is mapped to a LOB. With no tags, LobId stays 0.
                if(LobId == 0)
                {
                    var tagInfo = await _tagManager.GetGroupWiseTagAsync(request, OrganizationId);
                    if(tagInfo.Result != null)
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
                    // A lead with a given LOB keeps it and only loads the LOB's name and tag
                    // group.
                    res.LobId = LobId;
                    res.IsMultipleLobs = false;
                    var LobInfo = await _lobManager.GetLobAsync(srequest, LobId);
                    if (LobInfo.Result != null)
                    {
                        res.LobName = LobInfo.Result.LobName;
                        res.TagGroupId = LobInfo.Result.TagGroupId;
                    }
                }
            }
            else
            {
                // Collects the billing address's LOB ids into a comma list. For leads,
                // BillingAddressId is 0 on this path.
                var Lobs = "";
                var LobInfo = await _lobManager.LobsByAddressIdAsync(srequest, BillingAddressId);
                if (LobInfo.Result != null)
                {
                    for (int l = 0; l < LobInfo.Result.Count; l++)
                    {
                        Lobs += LobInfo.Result[l].LobId.ToString() + ",";
                    }
                }
                // Only purchase claims check the given LOB against the address's LOB list. When it
                // is not found, the call ends with a message that names the vendor organization.
                if (Lobs.IndexOf(LobId.ToString()) == -1 && OrderTypeId == OrderType.PurchaseClaim)
                {
                    string OrganizationName = "";
                    var OrganizationInfo = await _organizationManager.GetOrganizationAsync(srequest, OrganizationId);
                    if (OrganizationInfo.Result != null)
                    {
                        OrganizationName = OrganizationInfo.Result.OrganizationName;
                    }
                    return SelectResponse<Order>.CreateSuccessResponse("Lob " + res.LobName + " not exists for '" + OrganizationName + "' Vendor", res);
                }
                else
                {
                    // In every other case, the caller's LOB is accepted as the single LOB, and its
                    // name and tag group are loaded.
                    res.LobId = LobId;
                    res.Lobs = LobId.ToString();
                    res.IsMultipleLobs = false;
                    var LobInfo1 = await _lobManager.GetLobAsync(srequest, LobId);
                    if (LobInfo1.Result != null)
                    {
                        res.LobName = LobInfo1.Result.LobName;
                        res.TagGroupId = LobInfo1.Result.TagGroupId;
                    }
                }
            }

            // OrgContactId starts as the organization id. It is replaced only when the manager's
            // default contact point resolves to an org contact below.
            res.OrganizationId = OrganizationId;
            res.OrgContactId = OrganizationId;

            var organizationInfo = await _organizationManager.GetOrganizationByIdAsync(srequest, OrganizationId);
            if (organizationInfo.Result != null)
            {
                res.OrganizationTypeId = organizationInfo.Result.OrganizationTypeId;
                res.CurrencyId = organizationInfo.Result.CurrencyId;
                res.OrganizationInstalledAppId = organizationInfo.Result.InstalledAppId;

                // Organizations whose type id is 2 skip the contact lookup and keep the
                // organization id as OrgContactId.
                if (organizationInfo.Result.OrganizationTypeId != 2)
                {
                    var ManagerInfo = await _contactManager.GetManagerAsync(srequest, LobId, BillingAddressId);
                    if (ManagerInfo.Result != null)
                    {
                        // Only org contacts with status id 1 are considered when the manager's
                        // default contact point is looked up.
                        Exp filter = Exp.Eq("OrgContactStatusId", 1);
                        srequest.Filter(filter);
                        var orgContactInfo = await _orgContactManager.GetOrgContactAsync(srequest, ManagerInfo.Result.DefaultContactPointId);
                        if (orgContactInfo.Result != null)
                        {
                            res.OrgContactId = orgContactInfo.Result.OrgContactId;
                            res.OrgContactName = orgContactInfo.Result.ContactName;
                            res.OrganizationAddressId = orgContactInfo.Result.OrganizationAddressId;
                            res.IsVerified = orgContactInfo.Result.IsVerified;
                            ContactNumberId = orgContactInfo.Result.ContactNumberId;
                        }
                    
                    }
                }
            }

            // A non-lead order with a resolved LOB must have a manager for that LOB and billing
            // address. That manager becomes the sales person, and without one the call ends.
            if(LobId != 0 && !IsLead)
            {
                var SalesPersonInfo = await _contactManager.GetManagerAsync(srequest, LobId, BillingAddressId);
                if (SalesPersonInfo.Result != null)
                {
                    res.SalesPersonId = SalesPersonInfo.Result.EmployeeId;
                    res.SalesPersonName = SalesPersonInfo.Result.ManagerName;
                }
                else
                {
                    return SelectResponse<Order>.CreateSuccessResponse("Sales Person Not found", res);
                }
            }

            // The payment term is looked up for the organization and LOB first. It falls back to
            // the default term when none is found or the found term has status id 2.
            var PaymentTermInfo = await _paymentTermManager.GetPaymentTermByOrgAsync(srequest, OrganizationId, LobId);
            if (PaymentTermInfo.Result == null || PaymentTermInfo.Result.StatusId == 2)
            {
                PaymentTermInfo = await _paymentTermManager.GetDefaultPaymentTermAsync(srequest);
            }

            if (PaymentTermInfo.Result != null)
            {
                res.PaymentTermId = PaymentTermInfo.Result.PaymentTermId;
                res.PaymentTermName = PaymentTermInfo.Result.PaymentTermName;
                // Terms are stored URL-encoded and decoded here; for example, "Net+30" becomes
                // "Net 30".
                res.Terms = HttpUtility.UrlDecode(PaymentTermInfo.Result.Terms);
            }


            // The price code is looked up by contact and LOB. The organization id serves as the
            // contact unless it is 0, in which case the local OrgContactId is used.
            var ContactId = OrganizationId == 0 ? OrgContactId : OrganizationId;
            var PriceCodeInfo = await _priceListManager.GetPriceCodeByContactAsync(srequest, ContactId,LobId);

            if (PriceCodeInfo.Result != null)
            {
                res.PriceCodeId = PriceCodeInfo.Result.PriceCodeId;
                res.PriceCodeName = PriceCodeInfo.Result.PriceCodeName;
                res.IsSeperateExcise = PriceCodeInfo.Result.IsSeperateExcise;
                res.AdvancePriceCodeId = PriceCodeInfo.Result.AdvancePriceCodeId;
            }

            // Inventory, permissions, pricing, display, leverage and category settings all depend
            // on a resolved LOB. With LobId 0 they keep their Order defaults.
            if (LobId != 0)
            {
                srequest = SelectRequest.FromRequest(request);

                // Points orders always get inventory apply type 2. Other orders ask
                // GetInventoryApplyTypeAsync for the LOB, order type and branch, and store the
                // enum result as an int.
                if(IsPointsOrder)
                {
                    res.InventoryApplyType = 2;
                }
                else
                {
                    var InventoryInfo = await GetInventoryApplyTypeAsync(srequest, res.LobId, OrderTypeId, res.BranchId);
                    res.InventoryApplyType = (int)InventoryInfo.Result;
                }

                // Permissions are read for the installed app found earlier, so a missing app
                // leaves Permissions unset.
                if (InstalledAppId != 0)
                {
                    var Permissions = await GetPermissionsAsync(srequest, InstalledAppInfo.Result.InstalledAppId);
                    res.Permissions = Permissions.Result;
                }

                // Points orders use line-item composite pricing without tax. Other orders read
                // both values from the order setting. An empty CompositePriceType means LineItem;
                // otherwise the text is parsed by enum member name, and Enum.Parse throws if it
                // does not match one.
                if (IsPointsOrder)
                {
                    res.CompositePriceType = CompositePriceType.LineItem;
                    res.CalculateTax = false;
                }
                else
                {
                    var OrderSettingsInfo = await GetSettingByLobIdAsync(srequest, orderSettingName, LobId, BranchId);
                    if (OrderSettingsInfo.Result != null)
                    {
                        if (string.IsNullOrEmpty(OrderSettingsInfo.Result.CompositePriceType))
                        {
                            res.CompositePriceType = CompositePriceType.LineItem;
                        }
                        else
                        {
                            res.CompositePriceType = (CompositePriceType)Enum.Parse(typeof(CompositePriceType), OrderSettingsInfo.Result.CompositePriceType);
                        }

                        res.CalculateTax = OrderSettingsInfo.Result.CalculateTax;
                    }
                }

                
                // Yes/no settings count as true only when the value is exactly "Yes"; any other
                // value, or a missing setting, gives false. The same rule applies to the
                // order-date and category settings below.
                var ItemSettingsInfo = await GetSettingByLobIdAsync(srequest, displayUnitPriceSettingName, LobId, BranchId);
                if (ItemSettingsInfo.Result != null)
                {
                    res.ExpandItemSettings = ItemSettingsInfo.Result.SettingValue == "Yes" ? true : false;

                }
                else
                {
                    res.ExpandItemSettings = false;
                }

                // The order-date setting is read with branch 0, so it applies per LOB regardless
                // of the order's branch.
                var OrderDateSettingInfo = await GetSettingByLobIdAsync(srequest, displayOrderDateSettingName, LobId, 0);
                if (OrderDateSettingInfo.Result != null)
                {
                    res.OrderDateConfiguration = OrderDateSettingInfo.Result.SettingValue == "Yes" ? true : false;

                }
                else
                {
                    res.OrderDateConfiguration = false;
                }

                // Leverage is looked up using the current user's id as the employee id.
                // IsLeverageApplied is set only when a leverage record exists.
                var EmployeeId = srequest.Identity.UserId;
                var LeveragePercentInfo = await _employeeLeverageManager.GetEmployeeLeverageAsync(srequest, EmployeeId, LobId);
                if (LeveragePercentInfo.Result != null)
                {
                    res.LeveragePercent = LeveragePercentInfo.Result.LeveragePercent;
                    res.IsLeverageApplied = true;

                }
                var CatergorySettingsInfo = await GetSettingByLobIdAsync(srequest, "Galmelio_Extension_Transact_Orders_Setting_CategorySetting", LobId, BranchId);
                if (CatergorySettingsInfo.Result != null)
                {
                    res.CategoryItemSettings = CatergorySettingsInfo.Result.SettingValue == "Yes" ? true : false;

                }
                else
                {
                    res.CategoryItemSettings = false;
                }
            }

            // A numbering series requires both a LOB and an installed app. The first configured
            // series setting for the LOB, branch and app wins when its status id is 1; any other
            // status ends the call with a message naming that series.
            if (LobId != 0 && InstalledAppId != 0)
            {
                var SeriesInfo = await _ruleManager.GetSeriesSettingsAsync(srequest, res.LobId, res.BranchId, InstalledAppId);
                if(SeriesInfo.Result.Count > 0)
                {
                    if (SeriesInfo.Result.Count > 0)
                    {
                        if (SeriesInfo.Result[0].SeriesStatusId == 1)
                        {
                            SeriesId = SeriesInfo.Result[0].SeriesId;
                            res.SeriesId = SeriesId;
                            res.SeriesName = SeriesInfo.Result[0].SeriesName;
                            res.SeriesSettings = SeriesInfo.Result;
                            res.ManualNumbering = SeriesInfo.Result[0].ManualNumbering;
                            // The two paths can be told apart afterwards: a configured setting
                            // leaves SeriesList empty, while the fallback below leaves
                            // SeriesSettings empty.
                            res.SeriesList = new List<Unibase.Platform.Series.Infos.Series>();
                        }
                        else
                        {
                            return SelectResponse<Order>.CreateSuccessResponse("Configured Series ('" + SeriesInfo.Result[0].SeriesName + "') is De-Activated. Please Activate/Re-Configure the Series to Continue.", res);
                        }
                    }
                }
                else
                {
                    // With no configured setting, the app's active series are offered. The first
                    // one becomes the default, and the whole list is returned in SeriesList. An
                    // empty list ends the call.
                    var _SeriesInfo = await _seriesManager.GetActiveSeriesListAsync(srequest, 0, InstalledAppId);
                    if (_SeriesInfo.Result != null && _SeriesInfo.Result.Count > 0)
                    {

                        SeriesId = _SeriesInfo.Result[0].SeriesId;
                        res.SeriesId = SeriesId;
                        res.SeriesName = _SeriesInfo.Result[0].SeriesName;
                        res.ManualNumbering = _SeriesInfo.Result[0].ManualNumbering;
                        res.SeriesSettings = new List<SeriesSetting>();

                        res.SeriesList = _SeriesInfo.Result;
                    }
                    else
                    {
                        return SelectResponse<Order>.CreateSuccessResponse("No Series Found", res);
                    }
                }
            }

            // Opportunities default to the opportunity type named 'New Business'. Its id is taken
            // from the first column of the first row.
            if (OrderTypeId == OrderType.SalesOpportunity || OrderTypeId == OrderType.PurchaseOpportunity)
            {
                var selectsql = "select opportunitytypeid,opportunitytypename from galmeliotransact_opportunitytypes where opportunitytypename='New Business'";
                var sql = new Select().FromQuery(selectsql).AllColumns();
                List<Parameter> parameters = new List<Parameter>();
                var _dbContext = Unibase.Dependency.DependencyConfig.Resolve<IDbContext>();

                parameters.Add(new Parameter("@opportunitytypename", "New Business"));

                var infoList_TotalRecords = await _dbContext
                    .GetTableAsync(GetConnectionAsync(request),
                    sql.ToString(),
                    Unibase.Data.Enums.InstructionType.Sql
                    , parameters);

                if (infoList_TotalRecords != null)
                {
                    if (infoList_TotalRecords.Rows.Count > 0)
                    {
                        res.OpportunityType = Convert.ToInt64(infoList_TotalRecords.Rows[0][0]);
                    }
                }
            }

            // Currency conversion is resolved only when the organization has a currency. Without a
            // conversion record, the call ends with the currency's name, a rate of 1 and operator
            // "*".
            if(res.CurrencyId != 0)
            {
                var curr_conv_info = await _organizationManager.GetCurrencyConversionByOrganizationAsync(srequest, OrganizationId);
                // These defaults (a rate of 1 and operator "*") are copied into the result only
                // when a conversion record is found.
                decimal FromCurrencyValue = decimal.One;
                decimal ToCurrencyValue = decimal.One;
                decimal ConversionRate = decimal.One;
                string FromCurrencyName = "";
                string ToCurrencyName = "";
                string OperatorType = "*";

                if (curr_conv_info.Result != null)
                {
                    FromCurrencyValue = Convert.ToDecimal(curr_conv_info.Result.FromCurrencyValue);
                    ToCurrencyValue = Convert.ToDecimal(curr_conv_info.Result.ToCurrencyValue);
                    FromCurrencyName = curr_conv_info.Result.FromCurrencyName;
                    ToCurrencyName = curr_conv_info.Result.ToCurrencyName;

                    ConversionRate = Convert.ToDecimal(curr_conv_info.Result.ConversionRate);
                    OperatorType = curr_conv_info.Result.OperatorType;

                    res.ConversionRate = ConversionRate;
                    res.OperatorType = OperatorType;
                    res.FromCurrencyValue = FromCurrencyValue;
                    res.ToCurrencyValue = ToCurrencyValue;
                    res.FromCurrencyName = FromCurrencyName;
                    res.ToCurrencyName = ToCurrencyName;
                }
                else
                {
                    Select select = new Select()
                            .From("unibase_currency")
                            .Where("currencyid", res.CurrencyId)
                            .Columns("currencyname");
                    
                    var CurrencyName = await Unibase.Platform.Managers.BaseManager._dbContext.ExecuteScalarAsync<string>(GetConnectionAsync(srequest), select.ToString(), Unibase.Data.Enums.InstructionType.Sql, select.GetParameters());
                    res.ToCurrencyName = CurrencyName;
                    res.ConversionRate = decimal.One;
                    res.OperatorType = "*";
                    return SelectResponse<Order>.CreateSuccessResponse("Currency Conversion not exists for '" + CurrencyName + "'", res);
                }
            }
            // Mandatory-tag validation runs last and is skipped when the LOB is set to skip it.
            // Missing tag names end the call with a message that holds an HTML anchor with a
            // {{onclick}} placeholder.
            bool IsSkipTagsValidation = await IsSkipMandatoryTagsValidationAsync(srequest, LobId);

            if (!IsSkipTagsValidation)
            {
                string Tags = await GetMissingRequiredTags(srequest, (int)OrderTypeId, IsPointsOrder, OrganizationId, LobId);

                if (!string.IsNullOrEmpty(Tags))
                {
                    return SelectResponse<Order>.CreateSuccessResponse("Please assign the required tag (" + Tags + ") for this customer. <a class='text-primary' onclick='{{onclick}}'> Click here </a> to assign tags.", res);
                }
            }
            // An empty message signals that every step completed, and res then carries the full
            // default header.
            return SelectResponse<Order>.CreateSuccessResponse("", res);
        }


    

    }
}
