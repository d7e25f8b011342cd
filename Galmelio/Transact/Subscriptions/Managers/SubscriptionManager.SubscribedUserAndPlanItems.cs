/*
 * Serves subscription endpoints for the transact app. They read subscription settings and leads,
 * list a plan's add-on items with offer flags and tenure prices, drop add-ons an organization has
 * already bought, and register an organization's email as a user in a common (tenant 0) user store
 * linked back to the current tenant. Several methods share one pattern: they collect every offer
 * id into a comma-separated string and ask the offer manager whether an offer or free-of-charge
 * deal applies to an item right now. WithoutPurchaseAddonItemListAsync builds on
 * GetAddonsItemsAsync.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Subscriptions.Infos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Membership.Infos;
using Unibase.Platform.Membership.Managers;
using Unibase.Platform.Membership.Requests;
using AddonsItems = Galmelio.Transact.Subscriptions.Infos.AddonsItems;
using User = Unibase.Platform.Membership.Infos.User;

namespace Galmelio.Transact.Subscriptions.Managers
{
    internal partial class SubscriptionManager : BaseManager, ISubscriptionManager
    {
        [SelectMethod(ApiName = "getsubscribtionsettingsinfo", AppName = "transact", Description = "getsubscribtionsettingsinfo", UniqueName = "galmeliotransact_subscriptions_getsubscribtionsettingsinfo", MethodName = "getsubscribtionsettingsinfo", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "settingtype")]
        public async Task<SelectResponse<SubscribtionSettings>> getSubscribtionSettingsbyTypeIdAsync(SelectRequest request, long SettingType)
        {
            // Adds the setting type to whatever filter the caller already set, so the single row
            // returned must match both.
            var exp = request.Filter();
            exp &= Exp.Eq(SubscribtionSettings.Property.SettingType.ToString(), SettingType);

            request.Filter(exp);

            return await GetSingleAsync<SubscribtionSettings>(request);
        }
        [SelectMethod(ApiName = "gettryuser", AppName = "transact", Description = "gettryuser", UniqueName = "galmeliotransact_subscriptions_gettryuser", MethodName = "gettryuserinfo", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "leadid")]

        public async Task<SelectResponse<Lead>> getTryUserInfoAsync(SelectRequest request, long leadid)
        {
            // Same pattern as above: the lead id condition is combined with the incoming filter
            // before the single-row lookup.
            var exp = request.Filter();
            exp &= Exp.Eq(Lead.Property.LeadId.ToString(), leadid);

            request.Filter(exp);

            return await GetSingleAsync<Lead>(request);
        }
        [SelectMethod(ApiName = "withoutpurchaseaddonitem", AppName = "transact", Description = "withoutpurchaseaddonitem", UniqueName = "galmeliotransact_subscriptions_withoutpurchaseaddonitem", MethodName = "withoutpurchaseaddonitem", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "organizationid",ParamName2 = "itemid",ParamName3 = "tenureid")]
        public async Task<SelectResponse<List<AddonsItems>>> WithoutPurchaseAddonItemListAsync(SelectRequest request, long OrganizationId, long ItemId, int TenureId)
        {
            // An order lookup with no result ends the call here and passes its code and message
            // through, so the add-on list is never built for it.
            var OrderItems = await paymentOrderItemAsync(request, OrganizationId);
            if (OrderItems.Result == null)
                return SelectResponse<List<AddonsItems>>.CreateErrorResponse(OrderItems.Code, OrderItems.Message);
            List<long> addOnItemId = new List<long>();
            // Only purchased order items whose SubscriptionItemType is 2 count as already-bought
            // add-ons; the rest are ignored.
            addOnItemId = OrderItems.Result.Where(s => s.SubscriptionItemType == 2).Select(s => s.ItemId).ToList();
            var AdonItems = await GetAddonsItemsAsync(request, ItemId, TenureId);
            // The purchased ids go into a set so each add-on check is a constant-time lookup. For
            // example, bought ids {5} against plan add-ons {5, 6} leave only item 6 in the result.
            HashSet<long> deleteids = new HashSet<long>(addOnItemId);
            var Info = AdonItems.Result.Where(a => !deleteids.Contains(a.ItemId)).ToList();
            var response = new SelectResponse<List<AddonsItems>> { Result = Info };
            return response;
        }
        [ActionMethod(ApiName = "assignroleosubcribeduser", AppName = "transact", Description = "assignroletosubcribeduser", UniqueName = "galmelio_transact_subscriptions_assignroletosubcribeduser", MethodName = "assignroletosubcribeduser", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "organizationid")]

        public async Task<ActionResponse> AssignRoleToSubcribedUserAsync(ActionRequest request, long OrganizationId)
        {
            // These managers are resolved on each call rather than injected.
            IIdentityManager _identityManager = DependencyConfig.Resolve<IIdentityManager>();
            IMembershipManager membershipManger = DependencyConfig.Resolve<IMembershipManager>();
            IOrganizationManager contactManager = DependencyConfig.Resolve<IOrganizationManager>();
            SelectRequest srequest = new SelectRequest(request.Transaction);
            srequest.Identity = request.Identity;
            var orgInfo = await contactManager.GetOrganizationAsync(srequest, OrganizationId);
            // The user is found by the organization's email address, so the organization must have
            // an email for a user to be found.
            var userInfo = await membershipManger.GetUserAsync(srequest, orgInfo.Result.EmailAddress);
            var roleInfo = await _identityManager.GetRoleAsync(srequest, "Subscription User");
            if (roleInfo.Result == null)
            {
                return ActionResponse.CreateErrorResponse("404", "RoleInfo doesn't exists");
            }

            // A missing user is not rejected here: UserId becomes 0 and the role assignment is
            // still attempted with it.
            UserRole userRoleObj = new UserRole
            {
                UserId = userInfo.Result != null ? userInfo.Result.UserId : 0,
                RoleId = roleInfo.Result.RoleId,
                UserRoleId = 0,
                IsSysGenerated = false,
            };
            // This uses the original action request, not the select request built above, so it
            // runs under the caller's transaction and identity.
            var data = await _identityManager.AddRoleToUserAsync(request, userRoleObj);
            if (data.Status == ResponseStatus.Failed)
                return ActionResponse.CreateErrorResponse("404", "User Assign Role failed");

            return ActionResponse.CreateSuccessResponse("User Assign Role Successfully", null);
        }
        [ActionMethod(ApiName = "saveuser", AppName = "transact", Description = "saveuserinparenttenant", UniqueName = "galmelio_transact_subscriptions_saveuserinparenttenant", MethodName = "savesubscribeduser", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "organizationid")]
        public async Task<ActionResponse<User>> SaveSubscribedUserAsync(ActionRequest request, long OrganizationId)
        {
            IMembershipManager membershipManger = DependencyConfig.Resolve<IMembershipManager>();
            ICommonManager commonMnager = DependencyConfig.Resolve<ICommonManager>();
            IOrganizationManager contactManager = DependencyConfig.Resolve<IOrganizationManager>();
            ICommonManager commonManager = DependencyConfig.Resolve<ICommonManager>();
            // The caller's tenant id is kept here because the identity is switched to tenant 0
            // below and has to be restored afterwards.
            long tenantid = request.Identity.TenantId;
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                // The tenant-scoped user is looked up before the switch to tenant 0, so it comes
                // from the caller's tenant.
                SelectRequest srequest = new SelectRequest(request.Transaction);
                srequest.Identity = request.Identity;
                var orginfo = await contactManager.GetOrganizationAsync(srequest, OrganizationId);

                var userinfo = await membershipManger.GetUserAsync(srequest, orginfo.Result.EmailAddress);
                // From here on, both requests point at the common store: IsCommonRequest is set
                // and the tenant id is 0. Both requests share request.Identity, so each later
                // TenantId change applies to both.
                request.IsCommonRequest = true;
                request.Identity.TenantId = 0;
                srequest.Identity.TenantId = 0;
                IUserManager usermanger = DependencyConfig.Resolve<IUserManager>();
                var commonUserInfo = await usermanger.GetUserByEmailAsync(srequest, orginfo.Result.EmailAddress);
                if (commonUserInfo.Result != null)
                {
                    // Links the common user (by UnibaseId) to the caller's tenant as a non-default
                    // membership with status 1.
                    var userTenant = new Unibase.Platform.Common.Requests.UserTenant
                    {
                        UnibaseId = commonUserInfo.Result.UnibaseId,
                        TenantId = tenantid,
                        IsDefault = false,
                        StatusId = Convert.ToSByte(1)
                    };
                    var userTenantInfo = await commonManager.SaveUserTenantAsync(request, userTenant);
                    // The tenant is restored before the failure check, so the caller's identity is
                    // put back on both the success and the failure path.
                    request.IsCommonRequest = false;
                    request.Identity.TenantId = tenantid;
                    srequest.Identity.TenantId = tenantid;
                    if (userTenantInfo.Status == ResponseStatus.Failed)
                    {
                        return ActionResponse<User>.CreateErrorResponse(userTenantInfo.Code, "User Tenant Save Failed");
                    }
                    SelectRequest csrequest = new SelectRequest(request.Transaction);
                    csrequest.Identity = request.Identity;
                    // If the tenant has a user with this email, that user's row in
                    // unibasecmn_users gets the common user's UnibaseId. Otherwise nothing is
                    // written, but the method still reports success.
                    if (userinfo.Result != null)
                    {
                        var UserId = userinfo.Result.UserId;
                        var select = new Update("unibasecmn_users")
                   .Value("unibaseid", commonUserInfo.Result.UnibaseId)
                   .Where(Exp.Eq("userid", UserId));
                        var data = await _repository.ExecuteAsync(request, select);

                    }
                    // Commits only when this method opened the transaction; an enclosing caller's
                    // transaction is left for that caller to commit. The failure return above
                    // exits before this line.
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    return ActionResponse<User>.CreateSuccessResponse("User UnibaseID Updated Successfully", null);
                }
                // Reached when no common user has the organization's email. The identity is
                // restored and nothing is saved, yet a success response is returned with a message
                // saying the update failed.
                request.IsCommonRequest = false;
                request.Identity.TenantId = tenantid;
                srequest.Identity.TenantId = tenantid;
                return ActionResponse<User>.CreateSuccessResponse("User Unibaseid Failed Updated ", null);
            }
        }
        [SelectMethod(ApiName = "getaddonsitemsdata", AppName = "transact", Description = "getaddonsitemsdata", UniqueName = "galmeliotransact_subscriptions_getaddonsitemsdata", MethodName = "getaddonsitemsdata", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "itemid", ParamName2 = "tenureid")]
        public async Task<SelectResponse<List<AddonsItems>>> GetAddonsItemsAsync(SelectRequest request, long ItemId, int TenureId)
        {
            // Narrows the caller's filter to items whose ParentItemId is the given plan item, i.e.
            // that plan's add-ons.
            var exp = request.Filter();
            exp &= Exp.Eq(AddonsItems.Property.ParentItemId.ToString(), ItemId);
            request.Filter(exp);
            var ItemInfo = await GetListAsync<AddonsItems>(request);
            // For each add-on the offer manager is resolved and all offers are fetched again, so
            // the cost grows with the number of add-ons.
            for (int i = 0; i < ItemInfo.Result.Count; i++)
            {
                IOfferManager _offerManager = DependencyConfig.Resolve<IOfferManager>();

                var Offers = await _offerManager.GetOffersAsync(request);
                string OfferIds = string.Empty;
                bool isOffer = false;
                bool isFoc = false;
                InvoiceApplyType type = InvoiceApplyType.None;
                if (Offers.Result != null)
                {
                    // Builds the id list by appending each id and a comma, then trimming the ends.
                    // Offers 3 and 7 give "3,7," and then "3,7". No offers give an empty string
                    // and skip the availability check.
                    foreach (Offer Offer in Offers.Result)
                        OfferIds += Offer.OfferId.ToString() + ",";
                    OfferIds = OfferIds.Trim(',');
                    if (OfferIds != "")
                    {
                        // The returned dictionary is read by the keys "Offer Available" and "FoC
                        // Available". The apply type passed is always None, and the current UTC
                        // time is the reference date.
                        var confirmOffer = await _offerManager.GetIsOffersAvailable_SubscriptionAsync(request, ItemInfo.Result[i].ItemId, OfferIds, type, DateTime.UtcNow);
                        isOffer = confirmOffer["Offer Available"];
                        isFoc = confirmOffer["FoC Available"];
                    }
                }
                ItemInfo.Result[i].IsOfferAvailable = isOffer;
                ItemInfo.Result[i].IsFocAvailable = isFoc;

                // Looks up the price for the requested tenure. With no tenure price the add-on is
                // shown at 0; otherwise the price, tenure and period all come from the tenure
                // record.
                var tenureprice = await GetTenureAsync(request, ItemInfo.Result[i].ItemId, TenureId);
                if (tenureprice.Result == null)
                {
                    ItemInfo.Result[i].SalesPrice = 0;
                }
                else
                {
                    ItemInfo.Result[i].SalesPrice = tenureprice.Result.Price;
                    ItemInfo.Result[i].Tenure = tenureprice.Result.Tenure;
                    ItemInfo.Result[i].TenurePeriod = tenureprice.Result.TenurePeriod;

                }
            }
            return ItemInfo;
        }
        [SelectMethod(ApiName = "getplanitemslist", AppName = "transact", Description = "getplanitemslist", UniqueName = "galmelio_transact_subscriptions_getplanitemslist", MethodName = "getplanitemslist", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "token", ParamName2 = "mail")]
        public async Task<SelectResponse<List<Item>>> GetPlanItemsListAsync(SelectRequest request, string token, string mail)
        {
            // Cart rows are matched by both the registration token and the email, so both must
            // agree with what was stored at registration.
            var exp = request.Filter();
            exp &= Exp.Eq(SubscriptionCartItems.Property.RegisterToken.ToString(), token);
            exp &= Exp.Eq(SubscriptionCartItems.Property.RegisterMail.ToString(), mail);

            request.Filter(exp);

            var ItemsInfo = await GetListAsync<SubscriptionCartItems>(request);
            IOfferManager _offerManager = DependencyConfig.Resolve<IOfferManager>();

            // Offers are fetched once for the whole cart, unlike the per-item fetch in
            // GetAddonsItemsAsync.
            var Offers = await _offerManager.GetOffersAsync(request);
            string OfferIds = string.Empty;
            bool isOffer = false;
            bool isFoc = false;
            InvoiceApplyType type = InvoiceApplyType.None;
            var confirmOffer = new Dictionary<string, bool>();
            if (Offers.Result != null)
            {
                foreach (Offer Offer in Offers.Result)
                    OfferIds += Offer.OfferId.ToString() + ",";
                OfferIds = OfferIds.Trim(',');
            }
            var model = new SelectResponse<List<Item>>();
            Item ItemInfo = new Item();
            List<Item> list = new List<Item>();
            foreach (var item in ItemsInfo.Result)
            {
                // isOffer and isFoc are declared outside the loop and only set when offer ids
                // exist. With no offers both stay false for every item.
                if (OfferIds != "")
                {

                    confirmOffer = await _offerManager.GetIsOffersAvailable_SubscriptionAsync(request, item.ItemId, OfferIds, type, DateTime.UtcNow);
                    isOffer = confirmOffer["Offer Available"];
                    isFoc = confirmOffer["FoC Available"];
                }
                // The item lookup filter is set from the item id alone, built with a new
                // expression rather than from request.Filter().
                var exp1 = Exp.Eq(AddonsItems.Property.ItemId.ToString(), item.ItemId);
                request.Filter(exp1);
                var ItmInfo = await GetSingleAsync<Item>(request);
                // A new Item is built with only the listed fields copied from the stored item,
                // plus the offer flags. Any other field keeps its default value.
                Item itemss = new Item
                {
                    IsOfferAvailable = isOffer,
                    IsFocAvailable = isFoc,
                    ItemId = ItmInfo.Result.ItemId,
                    SetupFee = ItmInfo.Result.SetupFee,
                    SalesPrice = ItmInfo.Result.SalesPrice,
                    OneTime = ItmInfo.Result.OneTime,
                    Recurring = ItmInfo.Result.Recurring,
                    ItemName = ItmInfo.Result.ItemName,
                    SKU = ItmInfo.Result.SKU,
                    SubscriptionItemType = ItmInfo.Result.SubscriptionItemType,
                    InternalName = ItmInfo.Result.InternalName
                };
                list.Add(itemss);
            }
            var response = new SelectResponse<List<Item>> { Result = list };

            return response;
        }

         [SelectMethod(ApiName = "getplanitemdata", AppName = "transact", Description = "getplanitem", UniqueName = "galmeliotransact_subscriptions_getplanitemdata", MethodName = "getplanitemdata", ModuleName = "subscriptions", PackageName = "galmelio", ParamName1 = "itemid", ParamName2 = "tenureid")]
        public async Task<SelectResponse<Item>> GetPlanItemAsync(SelectRequest request, long itemid, int TenureId)
        {
            // Offer flags for a single item, worked out the same way as in the list methods; both
            // stay false when there are no offers.
            IOfferManager _offerManager = DependencyConfig.Resolve<IOfferManager>();

            var Offers = await _offerManager.GetOffersAsync(request);
            string OfferIds = string.Empty;
            bool isOffer = false;
            bool isFoc = false;
            InvoiceApplyType type = InvoiceApplyType.None;
            var confirmOffer = new Dictionary<string, bool>();
            if (Offers.Result != null)
            {
                foreach (Offer Offer in Offers.Result)
                    OfferIds += Offer.OfferId.ToString() + ",";
                OfferIds = OfferIds.Trim(',');
                if (OfferIds != "")
                {
                    confirmOffer = await _offerManager.GetIsOffersAvailable_SubscriptionAsync(request, itemid, OfferIds, type, DateTime.UtcNow);
                    isOffer = confirmOffer["Offer Available"];
                    isFoc = confirmOffer["FoC Available"];
                }
            }
            // The item is selected by its id through the AddonsItems ItemId property name, and
            // this condition is not combined with the incoming filter.
            var exp = Exp.Eq(AddonsItems.Property.ItemId.ToString(), itemid);
            request.Filter(exp);
            var ItemInfo = await GetSingleAsync<Item>(request);
            // The tenure lookup reuses the same request, so it runs after the filter above has
            // been set on it.
            var tenureprice = await GetTenureAsync(request, itemid, TenureId);
            ItemInfo.Result.IsOfferAvailable = isOffer;
            ItemInfo.Result.IsFocAvailable = isFoc;
            // Unlike GetAddonsItemsAsync, a missing tenure price keeps the item's stored sales
            // price instead of setting it to 0.
            if (tenureprice.Result != null)
            {
                ItemInfo.Result.SalesPrice = tenureprice.Result.Price;
            }
            return ItemInfo;
        }
   }

 }
