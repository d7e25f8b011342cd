/*
 * Looks up orders by several keys, reads Lob-level yes/no settings, finds required organization
 * tags an organization has not filled in, resolves the first stage for an order type, collects the
 * caller's permission levels and checks that an order's header parameters are set. Most lookups
 * share one pattern: take the request's current filter, AND one equality condition onto it, write
 * it back with Filter(exp) and pass the request to GetSingleAsync or GetListAsync. Permission
 * checks work by setting AppPermissionId on the shared request before each CheckPermissionAsync
 * call, so the request is changed as a side effect.
 */
using Galmelio.Transact.Orders.Enums;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Data.Enums;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Requests;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Paybacks.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Apps.Infos;
using Order = Galmelio.Transact.Orders.Infos.Order;
using System.Collections.Generic;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using System.Net.Http;
using Unibase.Platform.Apps.Infos;

namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        /// <summary>
        /// Returns true only when the Lob's setting exists and its value is exactly "Yes"; a
        /// missing setting, "yes", "No" or any other text gives false.
        /// </summary>
        public async Task<bool> IsSkipMandatoryTagsValidationAsync(SelectRequest srequest, long LobId)
        {
            bool IsSkipMandatoryTagsValidation = false;
            
            string SettingName = "Galmelio_Extension_Transact_Orders_Setting_SkipMandatoryTagsValidation";
            SelectResponse<OrderSettings> settingInfo = await GetSettingByLobIdAsync(srequest, SettingName, LobId);
            if (settingInfo.Result != null)
            {
                string settingVal = settingInfo.Result.SettingValue;
                IsSkipMandatoryTagsValidation = settingVal == "Yes";
            }
            return IsSkipMandatoryTagsValidation;
        }

        /// <summary>
        /// Same rule as the tag setting above: true only for an exact "Yes" value of the phone
        /// number setting for this Lob, false when the setting is absent.
        /// </summary>
        public async Task<bool> IsValidatePhoneNumberAsync(SelectRequest srequest, long LobId)
        {
            bool IsValidatePhoneNumber = false;
            
            string SettingName = "Galmelio_Extension_Transact_Orders_Setting_PhoneNumberValidation";
            SelectResponse<OrderSettings> settingInfo = await GetSettingByLobIdAsync(srequest, SettingName, LobId);
            if (settingInfo.Result != null)
            {
                string settingVal = settingInfo.Result.SettingValue;
                IsValidatePhoneNumber = settingVal == "Yes";
            }
            return IsValidatePhoneNumber;
        }

        /// <summary>
        /// Returns a comma-joined list of names of required top-level organization tags that the
        /// organization has no tag item under, e.g. required roots "Region" and "Segment" with an
        /// item only under Region give "Segment".
        /// </summary>
        public async Task<string> GetMissingRequiredTags(SelectRequest srequest, int OrderTypeId, bool IsPointsOrder, long OrganizationId, long LobId )
        {
            string Tags = "";
            // Only sale orders that are not points orders are checked; every other order type or a
            // points order returns the empty string without touching the database.
            if ((OrderTypeId == (int)OrderType.SaleOrder) && !IsPointsOrder)
            {
                // Tag items attached to this organization, each paired with the root tag of its
                // tag, so an item anywhere under a root counts for that root.
                var subSelect1 = new Select()
                .From("UnibaseCmn_TagItems ti")
                .InnerJoin("unibasecmn_tags t", Exp.EqColumns("ti.tagid", "t.tagid"))
                .Where("refid", OrganizationId)
                .Columns("ti.tagitemid", "t.parentrootid");

                // Candidate tags are active (status 1), required, top-level (parent 0), in the
                // organizations tag category and in the tag group linked to the Lob; the left join
                // leaves tagitemid empty for roots with no matching item.
                var subSelect2 = new Select()
                .From("UnibaseCmn_Tags t")
                .InnerJoin("unibasecmn_tagcategories tc", Exp.EqColumns("t.tagcategoryid", "tc.tagcategoryid"))
                .InnerJoin("unibasecmn_taggroups tg", Exp.EqColumns("t.taggroupid", "tg.taggroupid"))
                .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("tg.taggroupid", "l.taggroupid"))
                .LeftOuterJoin("(" + subSelect1 + ") ti", Exp.EqColumns("t.tagid", "ti.parentrootid"))
                .Where("l.lobid", LobId)
                .Where("t.isrequired", true)
                .Where("t.parentid", 0)
                .Where("tc.uniquekey", "Galmelio_Platform_Crm_Crm_TagCategory_Organizations")
                .Where("t.statusid", 1)
                .Columns("ti.tagitemid", "t.tagname");

                // Keeps only roots with no item and folds their names into one string; string_agg
                // yields SQL NULL when no row survives.
                var select = new Select()
                .From("(" + subSelect2 + ") q")
                .Where(Exp.Null("tagitemid"))
                .Columns("string_agg(tagname, ',') as tags");                

                // The parameter names mirror the columns given to the Where calls above, carrying
                // the same values in the same order.
                var Params = new List<Unibase.Data.Parameter>();
                Params.Add(new Unibase.Data.Parameter("@refid", OrganizationId));
                Params.Add(new Unibase.Data.Parameter("@l.lobid", LobId));
                Params.Add(new Unibase.Data.Parameter("@t.isrequired", true));
                Params.Add(new Unibase.Data.Parameter("@t.parentid", 0));
                Params.Add(new Unibase.Data.Parameter("@tc.uniquekey", "Galmelio_Platform_Crm_Crm_TagCategory_Organizations"));
                Params.Add(new Unibase.Data.Parameter("@t.statusid", 1));
                // The three selects are nested by concatenating their SQL text, so the whole query
                // runs as one scalar statement on the request's connection.
                Tags = await _dbContext.ExecuteScalarAsync<string>(GetConnectionAsync(srequest), select.ToString(), InstructionType.Sql, Params);                           
            }
            return Tags;
        }

        /// <summary>
        /// Maps the order type to its installed app and returns the id of that app's first stage
        /// for the given ref status, or 0 when no stage is found.
        /// </summary>
        [SelectMethod (ApiName = "getstageidbyordertypeandrefstatus",
              ParamName1 = "ordertypeid",
              ParamName2 = "refstatusid",
              AppName = "transact", UniqueName = "galmelio_transact_orders_getstageidbyordertypeandrefstatus",
              Description = "getstageidbyordertypeandrefstatus",
              MethodName = "getstageidbyordertypeandrefstatus",
              ModuleName = "orders",
              PackageName = "galmelio"
              )]
        public async Task<SelectResponse<long>> GetStageIdByOrderTypeandRefStatus(SelectRequest srequest, int OrderTypeId, int RefStatusId)
        {
            // Both managers are resolved from the dependency container on each call rather than
            // held as fields.
            IAppManager _appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
            IStageManager _stageManager = Unibase.Dependency.DependencyConfig.Resolve<IStageManager>();
            var appUniqueName = "";
            long StageId = 0;
            switch (OrderTypeId)
            {
                case (int)OrderType.SaleOrder:
                    appUniqueName = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder";
                    break;
                case (int)OrderType.PurchaseOrder:
                    appUniqueName = "Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder";
                    break;
                case (int)OrderType.SaleClaim:
                    appUniqueName = "Galmelio_Extension_Transact_SalesClaim_App_SalesClaim";
                    break;
                case (int)OrderType.PurchaseClaim:
                    appUniqueName = "Galmelio_Extension_Transact_PurchaseClaim_App_PurchaseClaim";
                    break;
                // Any order type outside the four listed falls back to the sales order app, so an
                // unknown type is resolved as a sale order.
                default:
                    appUniqueName = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder";
                    break;
            }
            var InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
            // The installed app id found by unique name is what ties the stage lookup to the
            // chosen order type.
            var stageInfo = await _stageManager.GetFirstStageAsync(srequest, InstalledAppInfo.Result.InstalledAppId, RefStatusId);
            if (stageInfo.Result != null)
            {
                StageId = stageInfo.Result.StageId;
            }
            return new SelectResponse<long>() { Result = StageId };
        }

        /// <summary>
        /// Builds a map from a short permission name to the caller's permission level text, for the
        /// three create permissions plus the app's own settings.
        /// </summary>
        [SelectMethod (ApiName = "getpermissions",
              AppName = "transact",
              ParamName1 = "installedappid",
              UniqueName = "galmelio_transact_orders_getpermissions",
              Description = "getpermissions",
              MethodName = "getpermissions",
              ModuleName = "orders",
              PackageName = "galmelio"
              )]
        public async Task<SelectResponse<Dictionary<string, string>>> GetPermissionsAsync(SelectRequest srequest, long InstalledAppId)
        {
            IAppManager _appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
            // Only gates the per-app settings loop further down; the three create permissions are
            // checked whether or not the app is found.
            var AppInfo = await _appManager.GetInstalledAppAsync(srequest, InstalledAppId);
            Dictionary<string, string> values = new Dictionary<string, string>();
            // The two arrays are parallel: the setting name at index i is looked up and its level
            // is stored under the system name at the same index, e.g. "Edit Price" is stored as
            // "EditPrice". Both hold eleven distinct entries, so Add never meets a duplicate key.
            string[] SystemNames = new string[] { "ShowItemAvailability", "EnableItemPieces", "ChangePaymentMode", "ChangePaymentTerm", "CanProcessOrder", "EditPrice", "IncreaseOrderQtywhenApproval", "ShowExchangeDC", "ShowExchangeGRN", "ManageOfferDiscount", "ManageSalesPerson" };
            string[] SettingNames = new string[] { "Show Item Availability", "Enable Item Pieces", "Change Payment Mode", "Change Payment Term", "Can Process Order", "Edit Price", "IncreaseOrderQtywhenApproval", "Show Exchange DC", "Show Exchange GRN", "ManageOfferDiscount", "Manage Sales Person" };
            // The create permissions are looked up by system name with installed app id 0; a
            // permission that is not found is left out of the map rather than stored with a
            // default.
            var AppPermissionInfo = await _appManager.GetAppPermissionBySystemNameAsync(srequest, 0, "Galmelio_Extension_Transact_DC_RoleSetting_CreateDC");
            if (AppPermissionInfo.Result != null)
            {
                // AppPermissionId must be set before CheckPermissionAsync because that call reads
                // it from the request; after the method returns the request keeps the last id set
                // here or in the loop.
                srequest.AppPermissionId = AppPermissionInfo.Result.AppPermissionId;
                PermissionLevel CreateDC_permission = await CheckPermissionAsync(srequest);
                values.Add("CreateDC", CreateDC_permission.ToString());
            }

            AppPermissionInfo = await _appManager.GetAppPermissionBySystemNameAsync(srequest, 0, "Galmelio_Extension_Transact_GRN_RoleSetting_CreateGRN");
            if (AppPermissionInfo.Result != null)
            {
                srequest.AppPermissionId = AppPermissionInfo.Result.AppPermissionId;
                PermissionLevel CreateGRN_permission = await CheckPermissionAsync(srequest);
                values.Add("CreateGRN", CreateGRN_permission.ToString());
            }

            AppPermissionInfo = await _appManager.GetAppPermissionBySystemNameAsync(srequest, 0, "Galmelio_Extension_Transact_Items_RoleSetting_CreateItems");
            if (AppPermissionInfo.Result != null)
            {
                srequest.AppPermissionId = AppPermissionInfo.Result.AppPermissionId;
                PermissionLevel CreateItem_permission = await CheckPermissionAsync(srequest);
                values.Add("CreateItem", CreateItem_permission.ToString());
            }
            if (AppInfo.Result != null)
            {
                // Each setting is looked up by display name within this installed app; settings
                // that don't exist are skipped, so the map may hold fewer keys than the arrays.
                for (int sn = 0; sn < SettingNames.Length; sn++)
                {
                    AppPermissionInfo = await _appManager.GetAppPermissionAsync(srequest, InstalledAppId, SettingNames[sn]);
                    if (AppPermissionInfo.Result != null)
                    {
                        srequest.AppPermissionId = AppPermissionInfo.Result.AppPermissionId;
                        PermissionLevel permission = await CheckPermissionAsync(srequest);
                        values.Add(SystemNames[sn], permission.ToString());
                    }
                }
            }

            return new SelectResponse<Dictionary<string, string>>() { Result = values };
        }

        /// <summary>
        /// Matches the given guid against SalesAgentVersionGuid, not VersionGuid, and returns every
        /// order that matches under the caller's existing filter.
        /// </summary>
        public async Task<SelectResponse<List<Order>>> GetOrdersAsync(SelectRequest srequest,string VersionGuid)
        {
            // Reading the current filter first keeps any conditions the caller already set; the
            // new equality is ANDed on, not substituted.
            var exp = srequest.Filter();
            exp &= Exp.Eq(Order.Property.SalesAgentVersionGuid, VersionGuid);
            srequest.Filter(exp);
            return await GetListAsync<Order>(srequest);

        }

        /// <summary>
        /// Unlike the list lookup above, this overload matches the order's own VersionGuid and
        /// expects a single order.
        /// </summary>
        public async Task<SelectResponse<Order>> GetOrderAsync(SelectRequest srequest, string VersionGuid)
        {
            var exp = srequest.Filter();
            // The order whose record guid a stage change names.
            exp &= Exp.Eq(Order.Property.VersionGuid.ToString(), VersionGuid);
            srequest.Filter(exp);
            return await GetSingleAsync<Order>(srequest);

        }

        /// <summary>
        /// Finds one order by its sales agent version guid, restricted to the organization given as
        /// ContactId.
        /// </summary>
        public async Task<SelectResponse<Order>> GetOrderAsync(SelectRequest request, string RefGuId, long ContactId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Order.Property.OrganizationId, ContactId);
            exp &= Exp.Eq(Order.Property.SalesAgentVersionGuid, RefGuId);
            request.Filter(exp);
            return await GetSingleAsync<Order>(request);
        }
        /// <summary>
        /// Single order by its OrderId, combined with any filter already on the request.
        /// </summary>
        [SelectMethod (ApiName = "getorderbyorderid",
            ParamName1 = "id",
            AppName = "transact",
            UniqueName = "galmelio_transact_orders_getorderbyorderid",
            Description = "get order details by orderid",
            MethodName = "getorderbyorderid",
            ModuleName = "orders",
            PackageName = "galmelio"
            )]
        public async Task<SelectResponse<Order>> GetOrderAsync(SelectRequest request, long Id)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Order.Property.OrderId, Id);
            request.Filter(exp);
            return await GetSingleAsync<Order>(request);
        }

        public async Task<SelectResponse<Order>> GetOrderByOrderNoAsync(SelectRequest request, string OrderNo)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Order.Property.OrderNo, OrderNo);
            request.Filter(exp);
            return await GetSingleAsync<Order>(request);
        }

        /// <summary>
        /// Reads the request's filter and sets it back unchanged, so the list is whatever the
        /// caller's filter already selects.
        /// </summary>
        public async Task<SelectResponse<List<Order>>> GetOrdersAsync(SelectRequest request)
        {
            var exp = request.Filter();
            request.Filter(exp);
            return await GetListAsync<Order>(request);
        }

        /// <summary>
        /// Lists the orders of one organization.
        /// </summary>
        [SelectMethod (ApiName = "getorderbyorganizationid",
            ParamName1 = "organizationid",
            AppName = "transact",
            UniqueName = "galmelio_transact_orders_getorderbyorganizationid",
            Description = "get order details by organizationid",
            MethodName = "getorderbyorganizationid",
            ModuleName = "orders",
            PackageName = "galmelio"
            )]
        public async Task<SelectResponse<List<Order>>> GetOrdersAsync(SelectRequest request, long OrganizationId)
        {
            // The filter is built from the organization alone, without first reading
            // request.Filter() as the sibling lookups do.
            var exp = Exp.Eq(Order.Property.OrganizationId, OrganizationId);
            request.Filter(exp);
            return await GetListAsync<Order>(request);
        }

        /// <summary>
        /// Single order whose RefNo equals the given text, within the caller's existing filter.
        /// </summary>
        public async Task<SelectResponse<Order>> GetOrderByRefNoAsync(SelectRequest request, string RefNo)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Order.Property.RefNo, RefNo);
            request.Filter(exp);
            return await GetSingleAsync<Order>(request);
        }

        /// <summary>
        /// Single order created from the given estimate, matched on RefEstimateId.
        /// </summary>
        public async Task<SelectResponse<Order>> GetOrderByRefEstimateIdAsync(SelectRequest request, long EstimateId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Order.Property.RefEstimateId, EstimateId);
            request.Filter(exp);
            return await GetSingleAsync<Order>(request);
        }

        /// <summary>
        /// Checks that the order header parameters carry non-zero ids and returns an error response
        /// naming every missing one, or a success response with no order.
        /// </summary>
        public async Task<SelectResponse<Order>> ValidateOrderAsync(SelectRequest request, DocParameter ordersinfo)
        {
            var msg = "";
            long OrgContactId=0;
            int OrderTypeId = 0;
            long SeriesId = 0;
            long LobId = 0;
            long SalesPersonId = 0;
            long StageId = 0;
            long OrganizationId = 0;
            long CompanyId = 0;
            long BillingAddressId = 0;
            long ShippingAddressId = 0;
            long ShipFromAddressId = 0;
            long BillFromAddressId = 0;
            long BranchId = 0;
            long PaymentTermId = 0;

            // A key that is absent leaves its value at 0, so absent and explicit zero are treated
            // the same; a value Convert cannot turn into a number throws instead of being reported
            // as missing.
            if (ordersinfo.Parameters.ContainsKey("ordertypeid")) { OrderTypeId = Convert.ToInt32(ordersinfo.Parameters["ordertypeid"]); }
            if (ordersinfo.Parameters.ContainsKey("stageid")) { StageId = Convert.ToInt64(ordersinfo.Parameters["stageid"]); }
            if (ordersinfo.Parameters.ContainsKey("paymenttermid")) { PaymentTermId = Convert.ToInt64(ordersinfo.Parameters["paymenttermid"]); }
            if (ordersinfo.Parameters.ContainsKey("organizationid")) { OrganizationId = Convert.ToInt64(ordersinfo.Parameters["organizationid"]); }
            if (ordersinfo.Parameters.ContainsKey("orgcontactid")) { OrgContactId = Convert.ToInt64(ordersinfo.Parameters["orgcontactid"]); }
            if (ordersinfo.Parameters.ContainsKey("companyid")) { CompanyId = Convert.ToInt64(ordersinfo.Parameters["companyid"]); }
            if (ordersinfo.Parameters.ContainsKey("lobid")) { LobId = Convert.ToInt64(ordersinfo.Parameters["lobid"]); }
            if (ordersinfo.Parameters.ContainsKey("salespersonid")) { SalesPersonId = Convert.ToInt64(ordersinfo.Parameters["salespersonid"]); }
            if (ordersinfo.Parameters.ContainsKey("billingaddressid")) { BillingAddressId = Convert.ToInt64(ordersinfo.Parameters["billingaddressid"]); }
            if (ordersinfo.Parameters.ContainsKey("shippingaddressid")) { ShippingAddressId = Convert.ToInt64(ordersinfo.Parameters["shippingaddressid"]); }
            if (ordersinfo.Parameters.ContainsKey("billfromaddressid")) { BillFromAddressId = Convert.ToInt64(ordersinfo.Parameters["billfromaddressid"]); }
            if (ordersinfo.Parameters.ContainsKey("shipfromaddressid")) { ShipFromAddressId = Convert.ToInt64(ordersinfo.Parameters["shipfromaddressid"]); }
            // Each failed check appends its name and a comma, in a fixed order from OrderType to
            // ShipFromAddress; payment term and org contact are read but not part of these checks.
            if (OrderTypeId == 0)
            {
                msg += "OrderType,";
            }
            if (StageId == 0)
            {
                msg += "Stage,";
            }
            if (OrganizationId == 0)
            {
                msg += "Organization,";
            }
            if (CompanyId == 0)
            {
                msg += "Company,";
            }
            if (LobId == 0)
            {
                msg += "Lob,";
            }
            if (SalesPersonId == 0)
            {
                msg += "SalesPerson,";
            }
            if (BillingAddressId == 0)
            {
                msg += "BillingAddress,";
            }
            if (ShippingAddressId == 0)
            {
                msg += "ShippingAddress,";
            }

            if (BillFromAddressId == 0)
            {
                msg += "BillFromAddress,";
            }
            if (ShipFromAddressId == 0)
            {
                msg += "ShipFromAddress,";
            }

            // Drops the trailing comma, e.g. "Stage,Lob," becomes "Stage,Lob".
            msg = msg.TrimEnd(',');
            await DoNothingAsync();
            if (msg != "")
            {
                // The count of non-empty names picks the verb: "Company" alone gives "Company is
                // mandatory", while "Stage,Lob" gives "Stage,Lob are mandatory".
                if (msg.Trim().Split(",").Where<string>(x => !string.IsNullOrEmpty(x)).ToArray().Length == 1)
                {
                    msg += " is mandatory";
                }
                else
                {
                    msg += " are mandatory";
                }
                // All missing-field failures share the error code "1"; the message lists the
                // fields.
                return SelectResponse<Order>.CreateErrorResponse("1", msg);
            }

            // Success carries no order, only the status text and 0.
            return SelectResponse<Order>.CreateSuccessResponse("Success", null, 0);
        }

        /// <summary>
        /// Finds the order that was created from another order, matched on RefOrderId, within the
        /// caller's existing filter.
        /// </summary>
        [SelectMethod(ApiName = "getorderbyreforderid",
            ParamName1 = "reforderid",
            AppName = "transact",
            UniqueName = "galmelio_transact_orders_getorderbyreforderid",
            Description = "get order by reforderid",
            MethodName = "getorderbyreforderid",
            ModuleName = "orders",
            PackageName = "galmelio"
            )]
        public async Task<SelectResponse<Order>> GetOrderByRefOrderIdAsync(SelectRequest request, long RefOrderId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(Order.Property.RefOrderId, RefOrderId);
            request.Filter(exp);
            var info = await GetSingleAsync<Order>(request);
            return info;
        }

    }
}
