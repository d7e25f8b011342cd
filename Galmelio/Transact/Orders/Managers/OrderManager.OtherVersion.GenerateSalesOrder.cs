/*
 * Builds a new draft sales order from an existing estimate or opportunity, as part of the
 * OrderManager partial class. GenerateSalesOrder loads the source record by id. It then starts
 * lookups for the line of business, the installed sales-order app, the billing and shipping
 * branches and the organization, and awaits them one at a time while checking each result. A
 * failed check throws an ApplicationException with a user-facing message. When every check passes,
 * company, branch and lob codes are resolved, the source's header values are copied onto a new
 * Order in Draft status, and AddRelatedData decides whether that order or null is returned.
 */
using System;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Paybacks.Datas;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Automation.Enums;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Common.Datas.QueryBuilders;
using Galmelio.Transact.Credits.Infos;
using Galmelio.Transact.Crons.Infos;
using Galmelio.Transact.Estimates.Infos;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Licenses.Managers;
using Galmelio.Transact.Opportunities.Infos;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Reports.Payloads.V1;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Orders.StatusBusinessRules;
using Galmelio.Transact.Pdf.Managers;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.Reports.Managers;
using Galmelio.Transact.UnitConversions.Infos;
using Galmelio.Transact.UnitConversions.Managers;
using Unibase.Core;
using Unibase.Platform.Access.Managers;
using Unibase.Platform.Apps.Enums;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.CronJobs.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Tenancy.Managers;
using Unibase.Platform.Users.Managers;
using Unibase.Platform.Utility;
using Unibase.Platform.WebForms.Managers;
using Unibase.Platform.Apps.Exceptions;
using Unibase.Platform.Logs.Managers;
using Unibase.Platform.Logs.Enums;
using System.Threading.Tasks;
using Unibase.Platform.Series.Enums;
using Unibase.Platform.Series.Infos;
using System.Collections.Generic;
using Unibase.Platform.Crons.Managers;
using Unibase.Platform.Crons.Infos;
using Galmelio.Paybacks.Enums;
using Unibase.Helpers.NumberHelper;
using Galmelio.Transact.Jobs.Managers;
using Galmelio.Transact.CRM.Opportunities.Managers;
using Galmelio.Transact.CRM.Estimates.Managers;
using Galmelio.Transact.Orders.Views;
using Galmelio.Transact.Yields.Managers;
using Galmelio.Transact.Yields.Enums;
using Galmelio.Transact.Common.Datas.QueryBuilders.Helpers;
using Unibase.Platform.Objects.Managers;
using Unibase.Helpers.JsonHelper;
using Galmelio.Transact.Dos.Managers;
using Galmelio.Transact.Dos.Infos;
using Galmelio.Transact.Dos.Providers.Oms;
using Galmelio.Transact.Dos.Enums;
using Galmelio.CRM.Contacts.Enums;
using Galmelio.Transact.Dispatch.Managers;
using Galmelio.Transact.Dispatch.Infos;
using Galmelio.Transact.Common;
using Unibase.Platform.Caching.Managers;
using Unibase.Platform.PushNotifications.Managers;
using Galmelio.Transact.Edm.Managers;
using Unibase.Platform.Data.Exceptions;

using Galmelio.Transact.Compute.Managers;
using Galmelio.Transact.Orders.Datas.QueryBuilders;
using Galmelio.Transact.Orders.Mobile.Payloads.V1;
using Unibase.Platform.Attachments.Managers;
using Galmelio.Transact.Common.AIO.Client.Managers;

using Order = Galmelio.Transact.Orders.Infos.Order;
namespace Galmelio.Transact.Orders.Managers
{
    internal partial class OrderManager : BaseManager_Ext, IOrderManager
    {
        /// <summary>
        /// Returns an OK response wrapping a draft Order built from the estimate or opportunity
        /// whose id is PkId; OrderType chooses which source is read. Only FromEstimate and
        /// FromOpportunity are handled. Any other OrderType, or a null result from AddRelatedData,
        /// ends in a null return rather than an error response, so callers must check for null.
        /// Validation failures are thrown as ApplicationException, not reported through status
        /// codes.
        /// </summary>
        public async Task<SelectResponse<Order>> GenerateSalesOrder(SelectRequest request, long PkId, OrderType OrderType)
        {
            // order starts as an empty Order and is replaced inside each case; it is only returned
            // after the source fields have been copied onto it.
            var order = new Order();
            // Managers are resolved from the endpoint once, up front, and both source cases below
            // share them.
            var ICompanyManager = base.Endpoint.GetInstance<ICompanyManager>();
            var IRuleManager = base.Endpoint.GetInstance<IRuleManager>();
            var ISeriesManager = base.Endpoint.GetInstance<ISeriesManager>();
            var ILobManager = base.Endpoint.GetInstance<ILobManager>();
            var IPriceListManager = base.Endpoint.GetInstance<IPriceListManager>();
            var IAppManager = base.Endpoint.GetInstance<IAppManager>();
            var IEmployeeLeverageManager = base.Endpoint.GetInstance<IEmployeeLeverageManager>();
            var IOrganizationManager = base.Endpoint.GetInstance<IOrganizationManager>();
            // selectRequest is used as a scratch variable. Each case assigns a fresh SelectRequest
            // to it and copies the reference into a named local before building the next one, so
            // every lookup gets its own request object.
            SelectRequest selectRequest = default(SelectRequest);
            // These result locals are declared outside the switch so that both cases can assign
            // them; each case sets every one it reads before reading it.
            SelectResponse<InstalledApp> salesOrderApp;
            long salesOrderAppId;
            SelectResponse<Branch> billingBranch;
            SelectResponse<Branch> shippingBranch;
            SelectResponse<Lob> lobResponse;
            SelectResponse<Organization> organizationResponse;
            long organizationId;
            // The switch has no default, so an unhandled OrderType goes straight to the final
            // return null.
            switch (OrderType)
            {
                case OrderType.FromEstimate:
                    {
                        var estimateManager = this.Endpoint.GetInstance<IEstimateManager>();
                        var estimateRequest = new SelectRequest();
                        // The estimate request asks for three item columns: an IsItem boolean
                        // column plus ItemId and ItemName. Each column takes its SortOrder from
                        // the pre-incremented request counter, so with the counter at 0 the
                        // columns are numbered 1, 2 and 3 in the order they are added.
                        estimateRequest.Columns.Add(new FilterColumn
                        {
                            ColumnName = "EstimateItem",
                            QueryColumn = QueryBuilderHelper.GetColumnQuery<EstimateItem>((EstimateQueryFilter x) => x.Required.IsItem, CompareType.Boolean, 0, null, ColumnType.Boolean),
                            SortOrder = ++estimateRequest.SortOrder
                        });
                        var itemIdColumn = new FilterColumn();
                        itemIdColumn.ColumnName = "ItemId";
                        itemIdColumn.QueryColumn = QueryBuilderHelper.GetColumnQuery<EstimateItem>((EstimateQueryFilter x) => x.Required.ItemId, 0, null);
                        itemIdColumn.SortOrder = ++estimateRequest.SortOrder;
                        estimateRequest.Columns.Add(itemIdColumn);
                        var itemNameColumn = new FilterColumn();
                        itemNameColumn.ColumnName = "ItemName";
                        itemNameColumn.QueryColumn = QueryBuilderHelper.GetColumnQuery<EstimateItem>((EstimateQueryFilter x) => x.Required.ItemName, 0, null);
                        itemNameColumn.SortOrder = ++estimateRequest.SortOrder;
                        estimateRequest.Columns.Add(itemNameColumn);
                        // Once numbering is done, the counter is set back to 0. The request then
                        // reaches GetById with its own SortOrder at 0, while each column keeps the
                        // number it was given.
                        estimateRequest.SortOrder = 0;
                        // The estimate is loaded first and awaited straight away because its
                        // LobId, branch ids and OrgId are the keys for every lookup started below.
                        Task<SelectResponse<Estimate>> estimateTask = estimateManager.GetById(estimateRequest, PkId);
                        SelectResponse<Estimate> estimateResponse = await estimateTask;
                        // estimate is read from the first await and checked for null here,
                        // before it is dereferenced below (estimate.LobId).
                        var estimate = estimateResponse.Data;
                        if (estimate == null)
                        {
                            // Thrown when GetById returns no data for PkId.
                            throw new ApplicationException("Invalid estimate Id");
                        }
                        // Each related-entity request expands exactly one entity (Organization,
                        // BillingBranch, ShippingBranch or Lob) so each lookup pulls only its own
                        // relation.
                        selectRequest = new SelectRequest();
                        selectRequest.Expand.Add(RelatedEntity.Organization);
                        var organizationRequest = selectRequest;
                        selectRequest = new SelectRequest();
                        selectRequest.Expand.Add(RelatedEntity.BillingBranch);
                        var billingBranchRequest = selectRequest;
                        selectRequest = new SelectRequest();
                        selectRequest.Expand.Add(RelatedEntity.ShippingBranch);
                        var shippingBranchRequest = selectRequest;
                        selectRequest = new SelectRequest();
                        selectRequest.Expand.Add(RelatedEntity.Lob);
                        var lobRequest = selectRequest;
                        // The lob, app, billing-branch, shipping-branch and organization lookups
                        // are all started here before any is awaited, so they can be in flight
                        // together. Each is awaited later, at the point where its result is
                        // checked, and a lookup that faults surfaces its exception at that await.
                        Task<SelectResponse<Lob>> lobTask = ILobManager.GetById(lobRequest, estimate.LobId);
                        Task<SelectResponse<InstalledApp>> appTask = IAppManager.GetByAppNamespace(AppType.SalesOrder);
                        Task<SelectResponse<Branch>> billingBranchTask = ICompanyManager.GetBranchById(billingBranchRequest, estimate.BillingBranchId);
                        Task<SelectResponse<Branch>> shippingBranchTask = ICompanyManager.GetBranchById(shippingBranchRequest, estimate.ShippingBranchId);
                        selectRequest = new SelectRequest();
                        selectRequest.Columns.Add(QueryBuilderHelper.GetColumnForSelect<Organization>((OrganizationQueryFilter filter) => filter.Required.OrganizationId, 0, null));
                        selectRequest.Columns.Add(QueryBuilderHelper.GetColumnForSelect<Organization>((OrganizationQueryFilter org) => org.Custom.Discount, 0, null, ColumnType.Decimal));
                        selectRequest.Filters.Add(QueryBuilderHelper.GetParameterFilter<Organization>((OrganizationQueryFilter filter) => filter.Required.OrganizationId, CompareType.Equal, estimate.OrgId, RequestType.Filter, FilterType.Required, ColumnType.Long, ValueStatus.Required));
                        // The organization is fetched by the estimate's OrgId alone.
                        Task<SelectResponse<Organization>> organizationTask = IOrganizationManager.GetById(estimate.OrgId);
                        // The app check comes after the estimate check, so a missing sales-order app
                        // is reported before any problem with the branches, customer or lob. An
                        // InstalledAppId of 0 means the app is not installed.
                        salesOrderApp = await appTask;
                        // InstalledAppId is read from the app response and later copied onto the
                        // new order, which ties the order to the installed sales-order app.
                        salesOrderAppId = salesOrderApp.Data.InstalledAppId;
                        var InstalledAppId = salesOrderAppId;
                        if (salesOrderAppId == 0)
                        {
                            throw new ApplicationException("App does not exists");
                        }
                        estimateResponse = await estimateTask;
                        if (estimateResponse.Data == null)
                        {
                            throw new ApplicationException("Invalid estimate Id");
                        }

                        // The shipping branch is awaited before the billing branch, but the
                        // billing branch is checked first, so when both are missing the
                        // billing-branch message is the one thrown. A branch counts as missing
                        // when its response has status NoContent.
                        shippingBranch = await shippingBranchTask;
                        billingBranch = await billingBranchTask;
                        if (billingBranch.StatusCode == Unibase.Core.Enums.StatusCode.NoContent)
                        {
                            throw new ApplicationException("Due To Company Branch Configuration Issue Sales Orders Can not be Placed With the Selected Estimates !.Please Contact Your Implementation Team For More Details.");
                        }
                        if (shippingBranch.StatusCode == Unibase.Core.Enums.StatusCode.NoContent)
                        {
                            throw new ApplicationException("Due To Company shipping Branch Configuration Issue Sales Orders Can not be Placed With the Selected Estimate !.Please Contact Your Implementation Team For More Details.");
                        }
                        // The bill-customer check uses only the estimate, yet it runs after both
                        // branch checks, so a branch configuration error is reported ahead of a
                        // missing bill customer. A BillCustomerId of 0 counts as no customer.
                        if (estimate.BillCustomerId == 0)
                        {
                            throw new ApplicationException("Bill Customer Is Required.");
                        }
                        // The lob result is awaited last of the validated lookups; a NoContent
                        // response means no lob matched the estimate's LobId.
                        lobResponse = await lobTask;
                        if (lobResponse.StatusCode == Unibase.Core.Enums.StatusCode.NoContent)
                        {
                            throw new ApplicationException("Due To Company LOb Configuration Issue Sales Orders Can not be Placed With the Selected Estimate !.Please Contact Your Implementation Team For More Details.");
                        }

                        // The order's OrganizationId comes from the organization lookup's OrgId,
                        // while its OrgId field is copied directly from the estimate.
                        organizationResponse = await organizationTask;
                        organizationId = organizationResponse.Data.OrgId;
                        // Company, branch and lob codes are resolved only after every check has
                        // passed, so a rejected estimate never reaches this lookup. The three
                        // codes are stored on the order next to the matching ids.
                        var codesResponse = await ResolveCompanyCodes(estimate.CompanyId, estimate.BranchId, estimate.LobId);

                        // The order copies the estimate's header: parties, branches, addresses,
                        // price and tax codes, totals, the seven AddColumn values and remarks. The
                        // estimate's id, number and date fill the ReferenceOrder fields, and
                        // RefEstimateId fills RefOrderId. Total, BalanceAmount and RoundedTotal
                        // all take GrandTotal, so a GrandTotal of 1180 gives a starting balance of
                        // 1180. ShippingAddressId feeds both DeliveryAddressId and
                        // ShippingAddressId, and ExpectedDeliveryDate becomes DeliveryDate.
                        // OrderDate, DueDate and RevisionDate each read DateTime.Now separately,
                        // so they can differ slightly.
                        order = new Order()
                        {
                            BillingAddressId = estimate.BillAddressId,
                            BillingBranchId = estimate.BillingBranchId,
                            BillingBranchName = estimate.BillingBranchName,
                            CompanyId = estimate.CompanyId,
                            BillCustomerId = estimate.BillCustomerId,
                            BillCustomerName = estimate.BillCustomerName,
                            CompanyName = estimate.CompanyName,
                            ReferenceOrderId = estimate.EstimateId,
                            ReferenceOrderNumber = estimate.EstimateNumber,
                            ReferenceOrderDate = estimate.EstimateDate,
                            MileStoneStatus = estimate.MileStoneStatus,
                            RefMileStoneId = estimate.RefMileStoneId,
                            BranchId = estimate.BranchId,
                            OrderType = OrderType.FromEstimate,
                            BranchName = estimate.BranchName,
                            DeliveryAddressId = estimate.ShippingAddressId,
                            ShippingBranchId = estimate.ShippingBranchId,
                            ShippingBranchName = estimate.ShippingBranchName,
                            Discount = estimate.DiscountValue,
                            DeliveryDate = estimate.ExpectedDeliveryDate,
                            EmailAddress = estimate.EmailAddress,
                            EnquiryId = estimate.EnquiryId,
                            OrgId = estimate.OrgId,
                            CreditBuyerId = estimate.CreditBuyerId,
                            CreditBuyerName = estimate.CreditBuyerName,
                            CustomerDescription = estimate.CustomerDescription,
                            DueDate = DateTime.Now,
                            InstalledAppId = InstalledAppId,
                            InternalDescription = estimate.InternalDescription,
                            LobId = estimate.LobId,
                            LobName = estimate.LobName,
                            OrderDate = DateTime.Now,
                            ContactId = estimate.ContactId,
                            OrganizationId = organizationId,
                            PriceCodeId = estimate.PriceCodeId,
                            PriceCodeName = estimate.PriceCodeName,
                            RevisionDate = DateTime.Now,
                            RevisionNumber = 0,
                            RevisionOrderId = 0,
                            RoundOffValue = estimate.RoundOffValue,
                            RoundOffType = estimate.RoundOffType,
                            RefOrderId = estimate.RefEstimateId,
                            ShippingAddressId = estimate.ShippingAddressId,
                            Status = OrderStatus.Draft,
                            SubTotal = estimate.SubTotal,
                            TaxCodeId = estimate.TaxCodeId,
                            TaxTotal = estimate.TaxTotal,
                            Total = estimate.GrandTotal,
                            BalanceAmount = estimate.GrandTotal,
                            RoundedTotal = estimate.GrandTotal,
                            TotalInclusiveDiscount = estimate.TotalInclusiveDiscount,
                            CompanyCode = codesResponse.CompanyCode,
                            BranchCode = codesResponse.BranchCode,
                            LobCode = codesResponse.LobCode,
                            AddColumn1 = estimate.AddColumn1,
                            AddColumn2 = estimate.AddColumn2,
                            AddColumn3 = estimate.AddColumn3,
                            AddColumn4 = estimate.AddColumn4,
                            AddColumn5 = estimate.AddColumn5,
                            AddColumn6 = estimate.AddColumn6,
                            AddColumn7 = estimate.AddColumn7,
                            Remarks = estimate.Remarks,
                            DeliveryEnquiry = estimate.DeliveryEnquiry,
                            EstModifiedDate = estimate.EstModifiedDate
                        };
                        // AddRelatedData receives the new order. A non-null result makes the
                        // method return an OK response carrying this same order object, not the
                        // value AddRelatedData returned. A null result breaks out of the switch
                        // and leads to the null return.
                        if ((await AddRelatedData(order)) != null)
                        {
                            return new SelectResponse<Order>
                            {
                                Data = order,
                                StatusCode = Unibase.Core.Enums.StatusCode.OK
                            };
                        }

                        // Reached only when AddRelatedData returned null.
                        break;
                    }
                case OrderType.FromOpportunity:
                    {
                        var oppManager = this.Endpoint.GetInstance<IOpportunityManager>();
                        var opportunityRequest = new SelectRequest();
                        // The opportunity request first adds an OpportunityItem column keyed on
                        // OpportunityItemId and numbered from the request counter, as in the
                        // estimate case.
                        opportunityRequest.Columns.Add(new FilterColumn
                        {
                            ColumnName = "OpportunityItem",
                            QueryColumn = QueryBuilderHelper.GetColumnQuery<OpportunityItem>((OpportunityQueryFilter x) => x.OpportunityItem.OpportunityItemId, 0, null),
                            SortOrder = ++opportunityRequest.SortOrder
                        });
                        // The ItemId and ItemName columns are defined without a SortOrder. The
                        // ForEach below numbers them in list order, so with the counter at 0 they
                        // become 2 and 3, after the OpportunityItem column's 1.
                        var list= new List<FilterColumn>()
                        {
                            new FilterColumn
                            {
                                ColumnName="ItemId",
                                QueryColumn=QueryBuilderHelper.GetColumnQuery<OpportunityItem>(x=>x.ItemId)
                            },
                            new FilterColumn
                            {
                                ColumnName="ItemName",
                                QueryColumn=QueryBuilderHelper.GetColumnQuery<OpportunityItem>(x=>x.ItemName)
                            }
                        };
                        list.ForEach(x =>
                        {
                            x.SortOrder = ++opportunityRequest.SortOrder;
                            opportunityRequest.Columns.Add(x);
                        });
                        // Resetting to 0 leaves each column with its assigned number and the
                        // request's own SortOrder at 0 when GetById receives it.
                        opportunityRequest.SortOrder = 0;
                        // The opportunity is awaited immediately because its LobId, branch ids and
                        // OrgId key every lookup that follows.
                        var opportunityTask = oppManager.GetById(opportunityRequest, PkId);
                        SelectResponse<Opportunity> opportunityResponse = await opportunityTask;
                        // opportunity is checked for null here, before it is dereferenced
                        // (opportunity.LobId) below.
                        var opportunity = opportunityResponse.Data;
                        if (opportunity == null)
                        {
                            throw new ApplicationException("Invalid Opportunity Id");
                        }
                        // As in the estimate case, each related-entity request gets its own
                        // SelectRequest with a single expansion.
                        selectRequest = new SelectRequest();
                        selectRequest.Expand.Add(RelatedEntity.Organization);
                        var organizationRequest = selectRequest;
                        selectRequest = new SelectRequest();
                        selectRequest.Expand.Add(RelatedEntity.BillingBranch);
                        var billingBranchRequest = selectRequest;
                        selectRequest = new SelectRequest();
                        selectRequest.Expand.Add(RelatedEntity.ShippingBranch);
                        var shippingBranchRequest = selectRequest;
                        selectRequest = new SelectRequest();
                        selectRequest.Expand.Add(RelatedEntity.Lob);
                        var lobRequest = selectRequest;
                        // The lob, app, branch and organization lookups start here without being
                        // awaited, then are awaited in check order below. The lookups and checks
                        // match the estimate case, but the messages name the opportunity instead.
                        Task<SelectResponse<Lob>> lobTask = ILobManager.GetById(lobRequest, opportunity.LobId);
                        Task<SelectResponse<InstalledApp>> appTask = IAppManager.GetByAppNamespace(AppType.SalesOrder);
                        Task<SelectResponse<Branch>> billingBranchTask = ICompanyManager.GetBranchById(billingBranchRequest, opportunity.BillingBranchId);
                        Task<SelectResponse<Branch>> shippingBranchTask = ICompanyManager.GetBranchById(shippingBranchRequest, opportunity.ShippingBranchId);
                        selectRequest = new SelectRequest();
                        selectRequest.Columns.Add(QueryBuilderHelper.GetColumnForSelect<Organization>((OrganizationQueryFilter filter) => filter.Required.OrganizationId, 0, null));
                        selectRequest.Columns.Add(QueryBuilderHelper.GetColumnForSelect<Organization>((OrganizationQueryFilter org) => org.Custom.Discount, 0, null, ColumnType.Decimal));
                        selectRequest.Filters.Add(QueryBuilderHelper.GetParameterFilter<Organization>((OrganizationQueryFilter filter) => filter.Required.OrganizationId, CompareType.Equal, opportunity.OrgId, RequestType.Filter, FilterType.Required, ColumnType.Long, ValueStatus.Required));
                        Task<SelectResponse<Organization>> organizationTask = IOrganizationManager.GetById(opportunity.OrgId);
                        salesOrderApp = await appTask;
                        // InstalledAppId2 is captured before the zero check, but it is only used
                        // in the order built after every check has passed.
                        var InstalledAppId2 = salesOrderApp.Data.InstalledAppId;
                        if (salesOrderApp.Data.InstalledAppId == 0)
                        {
                            throw new ApplicationException("App does not exists");
                        }
                        opportunityResponse = await opportunityTask;
                        if (opportunityResponse.Data == null)
                        {
                            throw new ApplicationException("Invalid Opportunity Id");
                        }

                        // Billing is checked before shipping even though shipping is awaited
                        // first, so the billing message wins when both branches return NoContent.
                        shippingBranch = await shippingBranchTask;
                        billingBranch = await billingBranchTask;
                        if (billingBranch.StatusCode == Unibase.Core.Enums.StatusCode.NoContent)
                        {
                            throw new ApplicationException("Due To Company Branch Configuration Issue Sales Orders Can not be Placed With the Selected Opportunity !.Please Contact Your Implementation Team For More Details.");
                        }
                        if (shippingBranch.StatusCode == Unibase.Core.Enums.StatusCode.NoContent)
                        {
                            throw new ApplicationException("Due To Company shipping Branch Configuration Issue Sales Orders Can not be Placed With the Selected Opportunity !.Please Contact Your Implementation Team For More Details.");
                        }

                        // A BillCustomerId of 0 rejects the opportunity, but only after both
                        // branch checks have passed.
                        if (opportunity.BillCustomerId == 0)
                        {
                            throw new ApplicationException("Bill Customer Is Required.");
                        }

                        // The lob lookup started earlier is awaited only now; a NoContent status
                        // stops the conversion with the lob configuration message.
                        lobResponse = await lobTask;
                        if (lobResponse.StatusCode == Unibase.Core.Enums.StatusCode.NoContent)
                        {
                            throw new ApplicationException("Due To Company LOb Configuration Issue Sales Orders Can not be Placed With the Selected Opportunity !.Please Contact Your Implementation Team For More Details.");
                        }

                        // The organization lookup's OrgId fills OrganizationId, while the order's
                        // OrgId is copied from the opportunity.
                        organizationResponse = await organizationTask;
                        organizationId = organizationResponse.Data.OrgId;
                        // Codes are resolved from the opportunity's company, branch and lob ids
                        // once all opportunity checks have passed.
                        var codesResponse = await ResolveCompanyCodes(opportunity.CompanyId, opportunity.BranchId, opportunity.LobId);

                        // The mapping mirrors the estimate case with these differences: the
                        // opportunity's ExpectedDeliveryDate goes to ExpectedDeliveryDate rather
                        // than DeliveryDate, no milestone fields or RefOrderId are set, the
                        // ReferenceOrder fields take the opportunity's id, number and date, and
                        // OrderType is FromOpportunity. Total, BalanceAmount and RoundedTotal
                        // again all equal GrandTotal.
                        order = new Order()
                        {
                            BillingAddressId = opportunity.BillAddressId,
                            BillingBranchId = opportunity.BillingBranchId,
                            BillingBranchName = opportunity.BillingBranchName,
                            CompanyId = opportunity.CompanyId,
                            BillCustomerId = opportunity.BillCustomerId,
                            BillCustomerName = opportunity.BillCustomerName,
                            CompanyName = opportunity.CompanyName,
                            ReferenceOrderId = opportunity.OpportunityId,
                            ReferenceOrderNumber = opportunity.OpportunityNumber,
                            ReferenceOrderDate = opportunity.OpportunityDate,
                            BranchId = opportunity.BranchId,
                            OrderType = OrderType.FromOpportunity,
                            BranchName = opportunity.BranchName,
                            DeliveryAddressId = opportunity.ShippingAddressId,
                            ShippingBranchId = opportunity.ShippingBranchId,
                            ShippingBranchName = opportunity.ShippingBranchName,
                            Discount = opportunity.DiscountValue,
                            ExpectedDeliveryDate = opportunity.ExpectedDeliveryDate,
                            EmailAddress = opportunity.EmailAddress,
                            EnquiryId = opportunity.EnquiryId,
                            OrgId = opportunity.OrgId,
                            CreditBuyerId = opportunity.CreditBuyerId,
                            CreditBuyerName = opportunity.CreditBuyerName,
                            CustomerDescription = opportunity.CustomerDescription,
                            DueDate = DateTime.Now,
                            InstalledAppId = InstalledAppId2,
                            InternalDescription = opportunity.InternalDescription,
                            LobId = opportunity.LobId,
                            LobName = opportunity.LobName,
                            OrderDate = DateTime.Now,
                            ContactId = opportunity.ContactId,
                            OrganizationId = organizationId,
                            PriceCodeId = opportunity.PriceCodeId,
                            PriceCodeName = opportunity.PriceCodeName,
                            RevisionDate = DateTime.Now,
                            RevisionNumber = 0,
                            RevisionOrderId = 0,
                            RoundOffValue = opportunity.RoundOffValue,
                            RoundOffType = opportunity.RoundOffType,
                            ShippingAddressId = opportunity.ShippingAddressId,
                            Status = OrderStatus.Draft,
                            SubTotal = opportunity.SubTotal,
                            TaxCodeId = opportunity.TaxCodeId,
                            TaxTotal = opportunity.TaxTotal,
                            Total = opportunity.GrandTotal,
                            BalanceAmount = opportunity.GrandTotal,
                            RoundedTotal = opportunity.GrandTotal,
                            TotalInclusiveDiscount = opportunity.TotalInclusiveDiscount,
                            CompanyCode = codesResponse.CompanyCode,
                            BranchCode = codesResponse.BranchCode,
                            LobCode = codesResponse.LobCode,
                            AddColumn1 = opportunity.AddColumn1,
                            AddColumn2 = opportunity.AddColumn2,
                            AddColumn3 = opportunity.AddColumn3,
                            AddColumn4 = opportunity.AddColumn4,
                            AddColumn5 = opportunity.AddColumn5,
                            AddColumn6 = opportunity.AddColumn6,
                            AddColumn7 = opportunity.AddColumn7,
                            Remarks = opportunity.Remarks,
                            DeliveryEnquiry = opportunity.DeliveryEnquiry,
                            EstModifiedDate = opportunity.EstModifiedDate
                        };
                        // The same AddRelatedData check decides between an OK response holding
                        // this order and a null return.
                        if ((await AddRelatedData(order)) != null)
                        {
                            return new SelectResponse<Order>
                            {
                                Data = order,
                                StatusCode = Unibase.Core.Enums.StatusCode.OK
                            };
                        }

                        // Falls through to return null after AddRelatedData returns null.
                        break;
                    }
            }
            // Null is the result for any OrderType other than FromEstimate and FromOpportunity,
            // and for either case when AddRelatedData returns null; no error status accompanies
            // it.
            return null;
        }
    }
}
