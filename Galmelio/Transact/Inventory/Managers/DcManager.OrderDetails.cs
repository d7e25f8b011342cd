/*
 * Builds a prefilled Dc record from an existing order, so that a Dc of the requested type starts
 * from the order's addresses, branch, party and Lob settings. The order is fetched first. The
 * branch and the organization's addresses follow. The order type and Dc type together pick one
 * address mapping, after which the common party fields are copied. The BranchId chosen by that
 * mapping is then passed to GetLobSettingsAsync and to the order manager's inventory apply type
 * lookup. A missing order or branch ends the call with a "417" error response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Places.Infos;
using Galmelio.CRM.Places.Managers;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : BaseManager_Ext, IDcManager
    {
        /// <summary>
        /// The attribute publishes this method under the API name shown, with OrderId and dctypeid
        /// as its two request parameters.
        /// </summary>
        [SelectMethod(ApiName = "getorderdetails", ParamName1 = "OrderId", ParamName2 = "dctypeid", AppName = "transact", Description = "get order details", UniqueName = "galmelio_transact_dc_getorderdetails", MethodName = "getorderdetails", ModuleName = "dc", PackageName = "galmelio")]
        public async Task<SelectResponse<Dc>> GetOrderDetailsAsync(SelectRequest srequest, long OrderId, int DcTypeId)
        {
            // res is filled step by step. Any field that no branch below assigns keeps the value a
            // new Dc starts with.
            Dc res = new Dc();
            // These managers are resolved from the container on each call rather than held as
            // fields.
            ICompanyManager _companyManager = DependencyConfig.Resolve<ICompanyManager>();
            IAddressManager _addressManager = DependencyConfig.Resolve<IAddressManager>();
            IOrderManager _ordermanager = DependencyConfig.Resolve<IOrderManager>();

            // Every later step reads this order. A null Result skips straight to the error return
            // in the else block.
            SelectResponse<Order> OrderInfo = await _ordermanager.GetOrderAsync(srequest, OrderId);
            if (OrderInfo.Result != null)
            {
                // The branch is needed for its ShortCode, which several mappings below append to
                // address names. A missing branch returns before any address or settings lookup.
                SelectResponse<Branch> BranchInfo = await _companyManager.GetBranchAsync(srequest, OrderInfo.Result.BranchId);
                if (BranchInfo.Result == null)
                {
                    return SelectResponse<Dc>.CreateErrorResponse("417", "Branch not found");
                }
                // Addresses are looked up by the order's OrganizationId. Two or more addresses set
                // MultipleAddress, while zero or one leaves it unset.
                SelectResponse<List<Address>> addressInfo = await _addressManager.GetAddressesByContactIdAsync(srequest, OrderInfo.Result.OrganizationId);
                if (addressInfo.Result.Count > 1)
                {
                    res.MultipleAddress = true;
                }
                // Order addresses are copied in their own direction, and BranchId comes from the
                // order's BranchId. Only the from-side names get " - " plus the branch ShortCode:
                // a ShipFromAddressName of "Main Store" with ShortCode "HQ" becomes "Main Store -
                // HQ".
                if ((OrderInfo.Result.OrderTypeId == (int)Orders.Enums.OrderType.SalesProformaInvoice && DcTypeId == (int)DcType.ReturnDc) ||
                    (OrderInfo.Result.OrderTypeId == (int)Orders.Enums.OrderType.CustomerDC && DcTypeId == (int)DcType.InDc))
                {
                    res.ShipToAddressName = OrderInfo.Result.ShippingAddressName;
                    res.ShipToAddressId = OrderInfo.Result.ShippingAddressId;
                    res.BillToAddressId = OrderInfo.Result.BillingAddressId;
                    res.BillToAddressName = OrderInfo.Result.BillingAddressName;
                    res.BillFromAddressId = OrderInfo.Result.BillFromAddressId;
                    res.BillFromAddressName = OrderInfo.Result.BillFromAddressName + " - " + BranchInfo.Result.ShortCode;
                    res.ShipFromAddressName = OrderInfo.Result.ShipFromAddressName + " - " + BranchInfo.Result.ShortCode;
                    res.ShipFromAddressId = OrderInfo.Result.ShipFromAddressId;
                    res.BranchId = OrderInfo.Result.BranchId;
                }
                else if (OrderInfo.Result.OrderTypeId == (int)Orders.Enums.OrderType.WorkOrder && DcTypeId == (int)DcType.CustomerDc)
                {
                    // WorkOrder with CustomerDc keeps the order's direction and suffixes all four
                    // address names with the ShortCode. Here BranchId is taken from
                    // ShippingAddressId, not from the order's BranchId.
                    res.ShipToAddressName = OrderInfo.Result.ShippingAddressName + " - " + BranchInfo.Result.ShortCode;
                    res.ShipToAddressId = OrderInfo.Result.ShippingAddressId;
                    res.BillToAddressId = OrderInfo.Result.BillingAddressId;
                    res.BillToAddressName = OrderInfo.Result.BillingAddressName + " - " + BranchInfo.Result.ShortCode;
                    res.BillFromAddressId = OrderInfo.Result.BillFromAddressId;
                    res.BillFromAddressName = OrderInfo.Result.BillFromAddressName + " - " + BranchInfo.Result.ShortCode;
                    res.ShipFromAddressName = OrderInfo.Result.ShipFromAddressName + " - " + BranchInfo.Result.ShortCode;
                    res.ShipFromAddressId = OrderInfo.Result.ShipFromAddressId;
                    res.BranchId = OrderInfo.Result.ShippingAddressId;
                }
                else if (OrderInfo.Result.OrderTypeId == (int)Orders.Enums.OrderType.SalesProformaInvoice
                        && (DcTypeId == (int)DcType.CustomerDc || DcTypeId == (int)DcType.ConsignedDc))
                {
                    // In this mapping the direction is reversed. The order's bill-from and
                    // ship-from addresses become the Dc's bill-to and ship-to, and the order's
                    // billing and shipping addresses become the from side. Only the to-side names
                    // get the ShortCode suffix, and BranchId is taken from ShippingAddressId.
                    res.ShipToAddressName = OrderInfo.Result.ShipFromAddressName + " - " + BranchInfo.Result.ShortCode;
                    res.ShipToAddressId = OrderInfo.Result.ShipFromAddressId;
                    res.BillToAddressId = OrderInfo.Result.BillFromAddressId;
                    res.BillToAddressName = OrderInfo.Result.BillFromAddressName + " - " + BranchInfo.Result.ShortCode;
                    res.BillFromAddressId = OrderInfo.Result.BillingAddressId;
                    res.BillFromAddressName = OrderInfo.Result.BillingAddressName;
                    res.ShipFromAddressName = OrderInfo.Result.ShippingAddressName;
                    res.ShipFromAddressId = OrderInfo.Result.ShippingAddressId;
                    res.BranchId = OrderInfo.Result.ShippingAddressId;

                }
                else if (OrderInfo.Result.OrderTypeId == (int)Orders.Enums.OrderType.PurchaseOrder && DcTypeId == (int)DcType.CustomerDc)
                {
                    // PurchaseOrder with CustomerDc keeps the order's direction and suffixes only
                    // the to-side names. BranchId is taken from ShippingAddressId.
                    res.ShipToAddressName = OrderInfo.Result.ShippingAddressName + " - " + BranchInfo.Result.ShortCode;
                    res.ShipToAddressId = OrderInfo.Result.ShippingAddressId;
                    res.BillToAddressId = OrderInfo.Result.BillingAddressId;
                    res.BillToAddressName = OrderInfo.Result.BillingAddressName + " - " + BranchInfo.Result.ShortCode;
                    res.BillFromAddressId = OrderInfo.Result.BillFromAddressId;
                    res.BillFromAddressName = OrderInfo.Result.BillFromAddressName;
                    res.ShipFromAddressName = OrderInfo.Result.ShipFromAddressName;
                    res.ShipFromAddressId = OrderInfo.Result.ShipFromAddressId;
                    res.BranchId = OrderInfo.Result.ShippingAddressId;

                }

                else if (OrderInfo.Result.OrderTypeId == (int)Orders.Enums.OrderType.WorkSheet
                        && (DcTypeId == (int)DcType.ReturnDc || DcTypeId == (int)DcType.InDc))
                {
                    // WorkSheet with ReturnDc or InDc reverses direction like the proforma mapping
                    // above. However, the suffix goes on the from-side names, and BranchId is the
                    // order's BranchId.
                    res.ShipToAddressName = OrderInfo.Result.ShipFromAddressName;
                    res.ShipToAddressId = OrderInfo.Result.ShipFromAddressId;
                    res.BillToAddressId = OrderInfo.Result.BillFromAddressId;
                    res.BillToAddressName = OrderInfo.Result.BillFromAddressName;
                    res.BillFromAddressId = OrderInfo.Result.BillingAddressId;
                    res.BillFromAddressName = OrderInfo.Result.BillingAddressName + " - " + BranchInfo.Result.ShortCode;
                    res.ShipFromAddressName = OrderInfo.Result.ShippingAddressName + " - " + BranchInfo.Result.ShortCode;
                    res.ShipFromAddressId = OrderInfo.Result.ShippingAddressId;
                    res.BranchId = OrderInfo.Result.BranchId;

                }

                else if (OrderInfo.Result.OrderTypeId == (int)Orders.Enums.OrderType.WorkSheet
                        && DcTypeId == (int)DcType.ConsignedDc)
                {
                    // WorkSheet with ConsignedDc keeps the order's direction and suffixes the
                    // to-side names. BranchId is taken from BillingAddressId.
                    res.ShipToAddressName = OrderInfo.Result.ShippingAddressName + " - " + BranchInfo.Result.ShortCode;
                    res.ShipToAddressId = OrderInfo.Result.ShippingAddressId;
                    res.BillToAddressId = OrderInfo.Result.BillingAddressId;
                    res.BillToAddressName = OrderInfo.Result.BillingAddressName + " - " + BranchInfo.Result.ShortCode;
                    res.BillFromAddressId = OrderInfo.Result.BillFromAddressId;
                    res.BillFromAddressName = OrderInfo.Result.BillFromAddressName;
                    res.ShipFromAddressName = OrderInfo.Result.ShipFromAddressName;
                    res.ShipFromAddressId = OrderInfo.Result.ShipFromAddressId;
                    res.BranchId = OrderInfo.Result.BillingAddressId;
                }
                // A type combination that matches none of the mappings above sets no address
                // fields and no BranchId. Even then, these party, company and Lob fields are
                // copied for every order that was found.
                res.SalesPersonId = OrderInfo.Result.SalesPersonId;
                res.SalesPersonName = OrderInfo.Result.SalesPersonName;
                res.LobId = OrderInfo.Result.LobId;
                res.LobName = OrderInfo.Result.LobName;
                res.CompanyId = OrderInfo.Result.CompanyId;
                res.CompanyName = OrderInfo.Result.CompanyName;
                res.RefNo = OrderInfo.Result.RefNo;
                res.OrganizationId = OrderInfo.Result.OrganizationId;
                res.OrganizationName = OrderInfo.Result.OrganizationName;
                res.OrgContactId = OrderInfo.Result.OrgContactId;
            }
            else
            {
                return SelectResponse<Dc>.CreateErrorResponse("417", "Order Not Found");
            }
            // OrderInfo.Result is known to be non-null here, because the else block above has
            // already returned.
            bool isworkorder = false;
            if (OrderInfo.Result.OrderTypeId == (int)Orders.Enums.OrderType.WorkOrder) isworkorder = true;
            // res.BranchId as set by the chosen mapping decides which settings apply. For an
            // unmatched combination, it is whatever value res started with.
            SelectResponse<Dc> settinginfo = await GetLobSettingsAsync(srequest, OrderInfo.Result.LobId, res.BranchId, DcTypeId, isworkorder);
            // With no settings found, ItemType, CheckAvailability, AutoMrp and the series fields
            // keep their starting values.
            if (settinginfo.Result != null)
            {
                res.ItemType = settinginfo.Result.ItemType;

                res.CheckAvailability = settinginfo.Result.CheckAvailability;

                res.AutoMrp = settinginfo.Result.AutoMrp;
                res.SeriesId = settinginfo.Result.SeriesId;
                res.SeriesName = settinginfo.Result.SeriesName;
            }

            // The numeric OrderTypeId is turned into the OrderType enum by parsing its string
            // form. For example, an id of 3 parses to (OrderType)3.
            SelectResponse<InventoryApplyType> InventoryInfo = await _ordermanager.GetInventoryApplyTypeAsync(srequest, res.LobId, (Orders.Enums.OrderType)Enum.Parse(typeof(Orders.Enums.OrderType), OrderInfo.Result.OrderTypeId.ToString(), true), res.BranchId);
            // The lookup result is stored on the Dc as its integer value.
            res.InventoryApplyType = (int)InventoryInfo.Result;

            return SelectResponse<Dc>.CreateSuccessResponse("", res, 0);
        }
    }
}
