/*
 * Builds an unsaved order pre-filled from an existing record: Sales and Purchase start from an
 * estimate, and every other order type starts from an opportunity. The source record is read
 * through a dynamic value. The order type then picks an installed app and a settings key. Next the
 * code copies branch and address fields, mirroring them between the sales side and the purchase
 * side, and fills in names from other managers. It then chooses a numbering series, payment term
 * and price code, and, when a line of business is set, inventory, permission, setting, leverage
 * and item data. Each check that fails ends the method early and returns the partly filled order.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Estimates.Managers;
using Galmelio.Transact.Opportunities.Infos;
using Galmelio.Transact.Opportunities.Managers;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.PriceLists.Managers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;

namespace Galmelio.Transact.Orders.Managers
{
    partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        /// <summary>
        /// Every return goes through CreateSuccessResponse, so callers see a problem only in the
        /// message text, never as a failed response. The order comes back filled as far as the
        /// method got before stopping.
        /// </summary>
        async Task<SelectResponse<Order>> IOrderManager.InitOrderAsync(Request request, Galmelio.Transact.Orders.Enums.OrderType OrderType, long PkId)
        {
            Order order = new Order();
            // These managers are resolved from DependencyConfig on each call rather than held in
            // fields.
            ICompanyManager _companyManager = DependencyConfig.Resolve<ICompanyManager>();
            IRuleManager _ruleManager = DependencyConfig.Resolve<IRuleManager>();
            ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            ILobManager _lobManager = DependencyConfig.Resolve<ILobManager>();
            IPriceListManager _priceListManager = DependencyConfig.Resolve<IPriceListManager>();
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            IEmployeeLeverageManager _employeeLeverageManager = DependencyConfig.Resolve<IEmployeeLeverageManager>();
            IOrganizationManager _organizationManager = DependencyConfig.Resolve<IOrganizationManager>();
            // Most lookups use this derived select request, while the source record and its items
            // are fetched with the original request.
            var selectRequest = SelectRequest.FromRequest((Unibase.Platform.Data.Request)request);

            SelectResponse<Estimate> estimate;
            SelectResponse<Opportunity> opportunity;
            object _sourceManager;
            // Info is dynamic, so each later Info.Result member is bound at run time against
            // either an Estimate or an Opportunity. A member missing on the type actually loaded
            // throws a RuntimeBinderException only when that line runs.
            dynamic Info;
            int Type = (int)OrderType;
            // CreditNote, DebitNote and any unlisted type value take the opportunity branch.
            if (OrderType == Galmelio.Transact.Orders.Enums.OrderType.Sales || OrderType == Galmelio.Transact.Orders.Enums.OrderType.Purchase)
            {
                _sourceManager = DependencyConfig.Resolve<IEstimateManager>();
                estimate = await (_sourceManager as IEstimateManager).GetEstimateAsync(request, PkId);
                Info = estimate;
            }
            else
            {
                _sourceManager = DependencyConfig.Resolve<IOpportunityManager>();
                opportunity = await (_sourceManager as IOpportunityManager).GetOpportunityAsync(request, PkId);
                Info = opportunity;
            }

            // The same message is returned whichever source was looked up, and the order is still
            // empty at this point.
            if (Info.Result == null)
            {
                return SelectResponse<Order>.CreateSuccessResponse("Estimate Not Found", order);
            }

            var AppOrderUniqueId = "";
            var AppOrderSettings = "";
            // CreditNote shares the sales app and settings key, and DebitNote shares the purchase
            // ones. Any value not listed falls back to sales; for example, DebitNote resolves to
            // the purchase order app identifier.
            switch (Type)
            {
                case (int)Galmelio.Transact.Orders.Enums.OrderType.Sales:
                    AppOrderUniqueId = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder";
                    AppOrderSettings = "Galmelio_Extension_Transact_Orders_Setting_SalesOrder";
                    break;
                case (int)Galmelio.Transact.Orders.Enums.OrderType.Purchase:
                    AppOrderUniqueId = "Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder";
                    AppOrderSettings = "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder";
                    break;
                case (int)Galmelio.Transact.Orders.Enums.OrderType.CreditNote:
                    AppOrderUniqueId = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder";
                    AppOrderSettings = "Galmelio_Extension_Transact_Orders_Setting_SalesOrder";
                    break;
                case (int)Galmelio.Transact.Orders.Enums.OrderType.DebitNote:
                    AppOrderUniqueId = "Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder";
                    AppOrderSettings = "Galmelio_Extension_Transact_Orders_Setting_PurchaseOrder";
                    break;
                default:
                    AppOrderUniqueId = "Galmelio_Extension_Transact_SalesOrder_App_SalesOrder";
                    AppOrderSettings = "Galmelio_Extension_Transact_Orders_Setting_SalesOrder";
                    break;
            }

            // The installed app id found here later gates series selection and is used to load
            // permissions.
            var apps = await _appManager.GetInstalledAppAsync(selectRequest, AppOrderUniqueId);
            if (apps.Result != null)
            {
                order.InstalledAppId = apps.Result.InstalledAppId;
            }
            else
            {
                return SelectResponse<Order>.CreateSuccessResponse("App with UniqueId - " + AppOrderUniqueId + " not found", order);
            }

            // The company id setting is used only as a gate here: when it is 0 the method stops.
            // The order's own CompanyId is copied from the source record further down.
            var companyId = Convert.ToInt64(selectRequest.Identity.GetSetting<long>("companyid"));
            if (companyId == 0)
            {
                return SelectResponse<Order>.CreateSuccessResponse("Please Configure Default Branch", order);
            }

            // Sales-side types take the branch from the source's BranchId, while purchase-side
            // types take it from BillingAddressId. The branch and billing roles are mirrored again
            // in the address blocks below.
            if (OrderType == Galmelio.Transact.Orders.Enums.OrderType.Sales || OrderType == Galmelio.Transact.Orders.Enums.OrderType.CreditNote)
            {
                order.BranchId = Info.Result.BranchId;
            }
            else
            {
                order.BranchId = Info.Result.BillingAddressId;
            }
            order.CompanyId = Info.Result.CompanyId;
            // When the branch is not found, the company name, branch name and short code simply
            // stay unset, with no error.
            var company = await _companyManager.GetBranchAsync(selectRequest, order.BranchId);
            if (company.Result != null)
            {
                order.CompanyName = company.Result.CompanyName;
                order.BranchName = company.Result.BranchName;
                order.BranchShortCode = company.Result.ShortCode;
            }

            if (OrderType == Galmelio.Transact.Orders.Enums.OrderType.Sales || OrderType == Galmelio.Transact.Orders.Enums.OrderType.CreditNote)
            {
                order.ShipFromAddressId = Info.Result.ShipFromAddressId;
                order.BillFromAddressId = Info.Result.BranchId;
            }
            else
            {
                order.ShipFromAddressId = Info.Result.ShippingAddressId;
                order.BillFromAddressId = Info.Result.BillingAddressId;
            }
            // A second branch lookup on the ship-from address supplies its name and the warehouse
            // short code.
            var organization = await _companyManager.GetBranchAsync(selectRequest, order.ShipFromAddressId);
            if (organization.Result != null)
            {
                order.ShipFromAddressName = organization.Result.BranchName;
                order.WarehouseShortCode = organization.Result.ShortCode;
            }

            // For purchase-side types, the source's own branch and ship-from become the order's
            // billing and shipping addresses.
            if (OrderType == Galmelio.Transact.Orders.Enums.OrderType.Sales || OrderType == Galmelio.Transact.Orders.Enums.OrderType.CreditNote)
            {
                order.BillingAddressId = Info.Result.BillingAddressId;
                order.BillingAddressName = Info.Result.BillingAddressName;
                order.ShippingAddressId = Info.Result.ShippingAddressId;
                order.ShippingAddressName = Info.Result.ShippingAddressName;
            }
            else
            {
                order.BillingAddressId = Info.Result.BranchId;
                order.BillingAddressName = Info.Result.BranchName;
                order.ShippingAddressId = Info.Result.ShipFromAddressId;
                order.ShippingAddressName = Info.Result.ShipFromAddressName;
            }

            order.IsMultipleLobs = false;
            order.LobId = Info.Result.LobId;
            order.LobName = Info.Result.LobName;

            // A LOB id of 0 is still passed to this lookup, and TagGroupId is set only when a LOB
            // record comes back.
            var lob = await _lobManager.GetLobAsync(selectRequest, order.LobId);
            if (lob.Result != null)
            {
                order.TagGroupId = lob.Result.TagGroupId;
            }

            order.OrganizationId = Info.Result.OrganizationId;

            // When the source has no organization, the id of a contact whose refid equals the
            // source's LeadId, and that has a matching organization row, becomes the order's
            // OrganizationId.
            if (Info.Result.OrganizationId == 0)
            {
                var sql = new Select().From("galmeliocrm_contacts").InnerJoin("galmeliocrm_organizations org", Exp.EqColumns("org.organizationid", "galmeliocrm_contacts.contactid")).Where("refid", Info.Result.LeadId).Columns("contactid");
                var leadContactId = await _dbContext.ExecuteScalarAsync<long>(GetConnectionAsync(selectRequest), sql.ToString(), InstructionType.Text, sql.GetParameters(SqlDialect.Default()));
                order.OrganizationId = leadContactId;
            }

            // For a sales order built from a lead, the billing and shipping values copied above
            // are cleared to 0 and empty strings. Credit and debit notes keep them.
            if (OrderType == Galmelio.Transact.Orders.Enums.OrderType.Sales)
            {
                if (Info.Result.LeadId != 0)
                {
                    order.BillingAddressId = 0;
                    order.BillingAddressName = "";
                    order.ShippingAddressId = 0;
                    order.ShippingAddressName = "";
                }
            }

            // This lookup uses the organization id that may have just been derived from the lead.
            var organizationDetail = await _organizationManager.GetOrganizationByIdAsync(selectRequest, order.OrganizationId);
            if (organizationDetail.Result != null)
            {
                order.OrganizationName = organizationDetail.Result.OrganizationName;
                order.OrganizationTypeId = organizationDetail.Result.OrganizationTypeId;
            }

            order.OrgContactId = Info.Result.OrgContactId;
            order.OrgContactName = Info.Result.OrgContactName;
            order.SalesPersonId = Info.Result.SalesPersonId;
            order.SalesPersonName = Info.Result.SalesPersonName;

            order.SeriesSettings = new List<SeriesSetting>();
            order.SeriesList = new List<Series>();
            // A series is chosen only when both LobId and InstalledAppId are non-zero. Otherwise
            // SeriesId keeps its default and both lists stay empty.
            if (order.LobId != 0 && order.InstalledAppId != 0)
            {
                // The order's branch id is what is passed as the type argument of the rule lookup.
                var type = order.BranchId;
                var SeriesSettings = await _ruleManager.GetSeriesSettingsAsync(selectRequest, order.LobId, type, order.InstalledAppId);
                if (SeriesSettings.Result.Count > 0)
                {
                    if (SeriesSettings.Result.Count > 0)
                    {
                        // Only the first configured setting decides the outcome. For example, with
                        // two settings whose first has status 1, the order takes that first series
                        // and SeriesSettings holds both settings. Any other status stops the
                        // method with a message naming that series.
                        if (SeriesSettings.Result[0].SeriesStatusId == 1)
                        {
                            order.SeriesId = SeriesSettings.Result[0].SeriesId;
                            order.SeriesName = SeriesSettings.Result[0].SeriesName;
                            order.SeriesSettings = SeriesSettings.Result;
                            order.ManualNumbering = SeriesSettings.Result[0].ManualNumbering;
                            order.SeriesList = new List<Series>();
                        }
                        else
                        {
                            return SelectResponse<Order>.CreateSuccessResponse("Configured Series ('" + SeriesSettings.Result[0].SeriesName + "') is De-Activated. Please Activate/Re-Configure the Series to Continue.", order);
                        }
                    }
                }
                else
                {
                    // This is the fallback when no rule is configured: the first active series for
                    // the app is taken, and the whole list goes into SeriesList while
                    // SeriesSettings stays empty. If no active series is found, the method stops.
                    var Allseries = await _seriesManager.GetActiveSeriesListAsync(selectRequest, 0, order.InstalledAppId);
                    if (Allseries.Result != null && Allseries.Result.Count > 0)
                    {
                        order.SeriesId = Allseries.Result[0].SeriesId;
                        order.SeriesName = Allseries.Result[0].SeriesName;
                        order.ManualNumbering = Allseries.Result[0].ManualNumbering;
                        order.SeriesSettings = new List<SeriesSetting>();
                        order.SeriesList = Allseries.Result;
                    }
                    else
                    {
                        return SelectResponse<Order>.CreateSuccessResponse("No Series Found", order);
                    }
                }
            }

            // Payment terms are copied only for estimate-based types. An id of 0 means no term, so
            // no lookup is made.
            if (OrderType == Galmelio.Transact.Orders.Enums.OrderType.Sales || OrderType == Galmelio.Transact.Orders.Enums.OrderType.Purchase)
            {
                order.PaymentTermId = Info.Result.PaymentTermId;
                if (order.PaymentTermId != 0)
                {
                    var _paymentTermManager = DependencyConfig.Resolve<IPaymentTermManager>();
                    var paymentTerm = await _paymentTermManager.GetPaymentTermAsync(selectRequest, order.PaymentTermId);
                    order.PaymentTermName = paymentTerm.Result.PaymentTermName;
                    // The terms text is URL-decoded, so for example "%20" and "+" both become
                    // spaces.
                    order.Terms = HttpUtility.UrlDecode(paymentTerm.Result.Terms);
                }
            }

            // The price code is looked up for the organization, or for the contact person when
            // there is no organization; for example, OrganizationId 0 with OrgContactId 42 looks
            // up contact 42.
            var contactId = order.OrganizationId == 0 ? order.OrgContactId : order.OrganizationId;
            var priceCode = await _priceListManager.GetPriceCodeByContactAsync(selectRequest, contactId, order.LobId);
            if (priceCode.Result != null)
            {
                order.PriceCodeId = priceCode.Result.PriceCodeId;
                order.IsSeperateExcise = priceCode.Result.IsSeperateExcise;
                order.AdvancePriceCodeId = priceCode.Result.AdvancePriceCodeId;
            }

            // With LobId 0, none of the following are filled: inventory apply type, permissions,
            // settings, leverage, items, dates, reference fields or the order name.
            if (order.LobId != 0)
            {
                // The select request is rebuilt fresh from the original request before this group
                // of calls.
                selectRequest = SelectRequest.FromRequest((Unibase.Platform.Data.Request)request);
                // The apply type is requested for the OrderType passed in and the order's branch.
                var applyType = await GetInventoryApplyTypeAsync(selectRequest, order.LobId, OrderType, order.BranchId);
                order.InventoryApplyType = (int)applyType.Result;

                var permissions = await GetPermissionsAsync(selectRequest, order.InstalledAppId);
                order.Permissions = permissions.Result;

                var settings = await GetSettingByLobIdAsync(selectRequest, AppOrderSettings, order.LobId, order.BranchId);
                if (settings.Result != null)
                {
                    // An empty CompositePriceType defaults to Row. Any other value is parsed by
                    // name with Enum.Parse, which is case-sensitive here and throws
                    // ArgumentException for text that names no member.
                    order.CompositePriceType = string.IsNullOrEmpty(settings.Result.CompositePriceType) ? CompositePriceType.Row : (CompositePriceType)Enum.Parse(typeof(CompositePriceType), settings.Result.CompositePriceType);
                    order.CalculateTax = settings.Result.CalculateTax;
                }

                // Leverage is looked up for the requesting user's id, not for the SalesPersonId
                // copied from the source. IsLeverageApplied becomes true only when a leverage
                // record exists.
                var SalesPersonId = selectRequest.Identity.UserId;
                var leverage = await _employeeLeverageManager.GetEmployeeLeverageAsync(selectRequest, SalesPersonId, order.LobId);
                if (leverage.Result != null)
                {
                    order.LeveragePercent = leverage.Result.LeveragePercent;
                    order.IsLeverageApplied = true;
                }

                if (OrderType == Galmelio.Transact.Orders.Enums.OrderType.Sales || OrderType == Galmelio.Transact.Orders.Enums.OrderType.Purchase)
                {
                    // The items come from the same source manager that loaded the header, keyed by
                    // the same PkId.
                    var items = await (_sourceManager as IEstimateManager)._GetEstimateItemAsync(request, PkId);
                    if (items.Result != null)
                    {
                        order.EstimateItems = items.Result;
                    }
                    // For estimate-based types the order date is the estimate's date; for the
                    // others it is the opportunity's date.
                    order.OrderDate = Info.Result.EstimateDate;
                }
                else
                {
                    var items = await (_sourceManager as IOpportunityManager).GetOpportunityItemsAsync(request, PkId);
                    if (items.Result != null)
                    {
                        order.OpportunityItems = items.Result;
                    }
                    order.OrderDate = Info.Result.OpportunityDate;
                }

                // These reference fields are read through the dynamic Info, so both Estimate and
                // Opportunity must expose them.
                order.RefNo = Info.Result.RefNo;
                order.ExpectedDeliveryDate = Info.Result.ExpectedDeliveryDate;
                order.RefDate = Info.Result.RefDate;
                order.Description = Info.Result.Description;

                // The order name is taken only from an estimate's name; opportunity-based orders
                // leave it unset.
                if (OrderType == Galmelio.Transact.Orders.Enums.OrderType.Sales || OrderType == Galmelio.Transact.Orders.Enums.OrderType.Purchase)
                {
                    order.OrderName = Info.Result.EstimateName;
                }
            }

            // An empty message is the only sign that every step ran to the end.
            return SelectResponse<Order>.CreateSuccessResponse("", order);
        }
    }
}
