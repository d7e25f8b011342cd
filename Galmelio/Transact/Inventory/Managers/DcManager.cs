/*
 * Builds a pre-filled delivery challan header for a new document from the caller's identity
 * settings and the chosen counterparty, ready for a form to show. It first checks that the app for
 * the document type is installed, then fills the company side from the configured branch or its
 * default warehouse and the counterparty side from the organization's default address. Next it
 * works out the line of business, the sales person, the LoB settings and the organization contact,
 * and for transfers it swaps in the transfer account. Each step depends on values set earlier,
 * mainly BranchId, BillingAddressId and LobId. Most stops return a success response carrying a
 * message and the partly filled result, so callers must read the message as well as the status.
 */
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Managers;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Infos;
using System.Linq;
using System.Threading.Tasks;
using System;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : Unibase.Platform.Managers.BaseManager_Ext, IDcManager
    {
        /// <summary>
        /// The attribute publishes this method as the "getdetails" select API, and its four
        /// parameter names match, in lower case, the method parameters after srequest.
        /// </summary>
        [SelectMethod(ApiName = "getdetails", ParamName1 = "organizationid", ParamName2 = "dctypeid", ParamName3 = "istransfer", ParamName4 = "lobid", AppName = "transact", Description = "getdetails", UniqueName = "galmelio_transact_dc_getdetails", MethodName = "getdetails", ModuleName = "dc", PackageName = "galmelio")]
        public async Task<SelectResponse<Dc>> GetDetailsAsync(SelectRequest srequest, long OrganizationId, DcType DcTypeId, bool IsTransfer, long LobId)
        {
            // Every early return hands back this same object with whatever fields were filled up
            // to that point.
            Dc res = new Dc();

            var _companyManager = DependencyConfig.Resolve<ICompanyManager>();
            var _addressManager = DependencyConfig.Resolve<IAddressManager>();
            var _lobManager = DependencyConfig.Resolve<ILobManager>();
            var _contactManager = DependencyConfig.Resolve<IContactManager>();
            var _appManager = DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();
            var _tagmanager = DependencyConfig.Resolve<Unibase.Platform.Forms.Managers.ITagManager>();
            var _organizationManager = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IOrganizationManager>();
            var _orgContactManager = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IOrgContactManager>();
            // BranchId starts as the configured branch, and for GRN types it may become the
            // default warehouse. The LoB settings and transfer account lookups use whichever value
            // it holds at that time.
            long BranchId = 0;
            // This stays 0 unless an organization with a default address is given, and 0 turns off
            // the LoB checks and the manager lookups below.
            long BillingAddressId = 0;

            string appUniqueName = "";
            // GRN receipt and GRN return map to the GRN app. Outward, DC return, online sales and
            // any other value map to the DC app.
            switch (DcTypeId)
            {
                case DcType.GRNRECEIPT:
                    appUniqueName = "Galmelio_Extension_Transact_GRN_App_GRN";
                    break;
                case DcType.OUTWARD:
                    appUniqueName = "Galmelio_Extension_Transact_DC_App_DC";
                    break;
                case DcType.GRNRETURN:
                    appUniqueName = "Galmelio_Extension_Transact_GRN_App_GRN";
                    break;
                case DcType.DCRETURN:
                    appUniqueName = "Galmelio_Extension_Transact_DC_App_DC";
                    break;
                case DcType.ONLINESALES:
                default:
                    appUniqueName = "Galmelio_Extension_Transact_DC_App_DC";
                    break;
            }
            SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
            if (InstalledAppInfo.Result == null)
            {
                // A missing app is reported as a success response with a message and an empty
                // result, not as an error.
                return SelectResponse<Dc>.CreateSuccessResponse("App with UniqueId - " + appUniqueName + " not found", res);
            }

            long CompanyId = Convert.ToInt64(srequest.Identity.GetSetting("companyid").SettingValue);
            // A company id of 0 is treated as no default branch being configured, so the method
            // stops before any branch lookup.
            if (CompanyId == 0)
            {
                return SelectResponse<Dc>.CreateSuccessResponse("Please Configure Default Branch", res);
            }

            // Unlike the company id, a branch id of 0 is not rejected here.
            BranchId = Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue);
            res.CompanyId = CompanyId;

            var companyInfo = await _companyManager.GetBranchAsync(srequest, BranchId);
            if (companyInfo.Result != null)
            {
                res.CompanyId = CompanyId;
                res.CompanyName = companyInfo.Result.CompanyName;
                res.BranchId = BranchId;
                // The display name joins the branch name and short code, so "Main" and "MN" give
                // "Main - MN".
                res.BranchName = companyInfo.Result.BranchName + " - " + companyInfo.Result.ShortCode;
                res.BranchShortCode = companyInfo.Result.ShortCode;
            }
            // This keeps the configured branch before any warehouse swap below.
            long DefaultBranchId = BranchId;
            // GRN receipt and return are inbound, so the company fills the ship-to and bill-to
            // side. Every other type fills ship-from and bill-from.
            if (DcTypeId == DcType.GRNRECEIPT || DcTypeId == DcType.GRNRETURN)
            {
                // A non-zero default warehouse replaces the ship-to address, the branch fields and
                // the local BranchId, so later lookups keyed by BranchId use the warehouse.
                if (companyInfo.Result.DefaultWarehouseId != 0)
                {
                    res.ShipToAddressId = companyInfo.Result.DefaultWarehouseId;
                    res.ShipToAddressName = companyInfo.Result.DefaultWarehouseName;
                    res.BranchId = companyInfo.Result.DefaultWarehouseId;
                    BranchId = companyInfo.Result.DefaultWarehouseId;
                    res.BranchName = companyInfo.Result.DefaultWarehouseName + " - " + companyInfo.Result.ShortCode;
                    res.BranchShortCode = companyInfo.Result.ShortCode;
                }
                else
                {
                    res.ShipToAddressId = BranchId;
                    res.ShipToAddressName = companyInfo.Result.BranchName + " - " + companyInfo.Result.ShortCode;
                }
                // BillTo uses the configured branch, before any warehouse swap, matching the
                // branch name.
                res.BillToAddressId = DefaultBranchId;
                res.BillToAddressName = companyInfo.Result.BranchName + " - " + companyInfo.Result.ShortCode;
            }
            else
            {
                // For outbound types the warehouse becomes ship-from and res.BranchId, but the
                // local BranchId keeps the configured branch. Bill-from and the later lookups
                // therefore still use the branch, and BranchShortCode keeps the branch's code.
                if (companyInfo.Result.DefaultWarehouseId != 0)
                {
                    res.ShipFromAddressId = companyInfo.Result.DefaultWarehouseId;
                    res.ShipFromAddressName = companyInfo.Result.DefaultWarehouseName;
                    res.BranchId = companyInfo.Result.DefaultWarehouseId;
                    res.BranchName = companyInfo.Result.DefaultWarehouseName + " - " + companyInfo.Result.ShortCode;
                }
                else
                {
                    res.ShipFromAddressId = BranchId;
                    // res.BranchName already holds the "name - shortcode" text set above when the
                    // branch lookup returned a result.
                    res.ShipFromAddressName = res.BranchName;
                }
                res.BillFromAddressId = BranchId;
                res.BillFromAddressName = companyInfo.Result.BranchName + " - " + companyInfo.Result.ShortCode;
            }

            // With no organization, the counterparty addresses stay empty and BillingAddressId
            // stays 0.
            if (OrganizationId != 0)
            {

                var addressInfo = await _addressManager.GetDefaultAddressByContactIdAsync(srequest, OrganizationId);
                if (addressInfo.Result != null && addressInfo.Result != null)
                {
                    // The organization's default address id becomes the billing address, which
                    // drives the LoB and manager lookups.
                    BillingAddressId = addressInfo.Result.ContactAddressId;
                    // The organization sits opposite the company. For GRN types it is the source,
                    // so one address fills both ship-from and bill-from. Otherwise the same
                    // address fills ship-to and bill-to.
                    if (DcTypeId == DcType.GRNRECEIPT || DcTypeId == DcType.GRNRETURN)
                    {
                        res.ShipFromAddressId = addressInfo.Result.ContactAddressId;
                        res.ShipFromAddressName = addressInfo.Result.AddressName;
                        res.BillFromAddressId = addressInfo.Result.ContactAddressId;
                        res.BillFromAddressName = addressInfo.Result.AddressName;
                    }
                    else
                    {
                        res.ShipToAddressId = addressInfo.Result.ContactAddressId;
                        res.ShipToAddressName = addressInfo.Result.AddressName;
                        res.BillToAddressId = addressInfo.Result.ContactAddressId;
                        res.BillToAddressName = addressInfo.Result.AddressName;
                    }
                }
                else
                {
                    // An organization without a default address stops the build here.
                    return SelectResponse<Dc>.CreateSuccessResponse("Please Assign Billing Address & Shipping Address", res);
                }
            }


            //Get LoB
            if (BillingAddressId != 0 && LobId == 0)
            {
                // With no LoB supplied, the LoBs linked to the billing address are fetched.
                // Exactly one is picked automatically. With several, LobId stays 0, so the manager
                // and settings steps are skipped. With none, or a null result, the method stops
                // with the lookup's own message.
                var LobInfo = await _lobManager.LobsByAddressIdAsync(srequest, BillingAddressId);
                if (LobInfo.Result != null)
                {
                    if (LobInfo.Result.Count > 0)
                    {

                        if (LobInfo.Result.Count == 1)
                        {
                            LobId = LobInfo.Result[0].LobId;
                            res.LobId = LobId;
                            res.LobName = LobInfo.Result[0].LobName;
                        }
                    }
                    else
                    {
                        return SelectResponse<Dc>.CreateSuccessResponse(LobInfo.Message, res);
                    }
                }
                else
                {
                    return SelectResponse<Dc>.CreateSuccessResponse(LobInfo.Message, res);
                }
            }
            else
            {
                // This branch runs when a LoB was supplied or there is no billing address, and it
                // records the supplied id as is, even 0.
                res.LobId = LobId;
                if (BillingAddressId != 0)
                {
                    var LobInfo = await _lobManager.LobsByAddressIdAsync(srequest, BillingAddressId);
                    if (LobInfo.Result != null && LobInfo.Result.Count > 0)
                    {
                        // A supplied LoB must belong to the billing address. For example, if the
                        // address has LoBs 3 and 5 and 4 is supplied, the list is empty and the
                        // build stops. If the lookup returns nothing, no check is made and LobName
                        // stays empty.
                        var LoBCount = LobInfo.Result.FindAll(s => s.LobId == LobId).ToList();
                        if (LoBCount.Count == 0)
                        {
                            return SelectResponse<Dc>.CreateSuccessResponse("LoB not found", res);
                        }
                        else
                        {
                            res.LobName = LoBCount[0].LobName;
                        }
                    }
                }
            }
            //Get LoB

            //Get Transfer Account and get lob of current user
            if (IsTransfer)
            {
                // For transfers, the LoB comes from the user's tag group. Only one tag with a
                // non-zero group counts, and its LoB replaces any LoB chosen or checked above.
                var UsertagInfo = await _tagmanager.GetGroupWiseTagAsync(srequest, srequest.Identity.UserId);
                if (UsertagInfo.Result != null && UsertagInfo.Result.Count > 0)
                {
                    if (UsertagInfo.Result.Count == 1)
                    {
                        if (UsertagInfo.Result[0].TagGroupId != 0)
                        {
                            var info = await _lobManager.GetLobTagGroupsAsync(srequest, UsertagInfo.Result[0].TagGroupId);
                            if (info.Result != null)
                            {
                                LobId = info.Result.LobId;
                                res.LobId = LobId;
                                res.LobName = info.Result.LobName;
                            }
                        }
                    }
                }

                // Any non-zero LobId, from any earlier step, makes the current user the sales
                // person when their contact is found.
                if (LobId != 0)
                {
                    var contactinfo = await _contactManager.GetContactAsync(srequest, srequest.Identity.UserId);
                    if (contactinfo.Result != null)
                    {
                        res.SalesPersonId = srequest.Identity.UserId;
                        res.SalesPersonName = contactinfo.Result.ContactName;
                    }
                }
            }
            //Get Transfer Account and get lob of current user

            //Get Manager of Billing address and LoB
            if (LobId != 0 && BillingAddressId != 0)
            {
                // When both a LoB and a billing address are known, the manager found for them
                // replaces any sales person set in the transfer step. A missing manager stops the
                // build.
                var SalesPersonInfo = await _contactManager.GetManagerAsync(srequest, LobId, BillingAddressId);
                if (SalesPersonInfo.Result != null)
                {
                    res.SalesPersonId = SalesPersonInfo.Result.EmployeeId;
                    res.SalesPersonName = SalesPersonInfo.Result.ManagerName;
                }
                else
                {
                    return SelectResponse<Dc>.CreateSuccessResponse("Sales Person Not found", res);
                }
            }

            //Get Manager of Billing address and LoB

            //Get Lob settings Info
            if (LobId != 0)
            {
                // Settings are keyed by LoB, by BranchId (the warehouse for GRN types when one is
                // set) and by the enum's numeric value.
                var settinginfo = await GetLobSettingsAsync(srequest, LobId, BranchId, Convert.ToInt32(DcTypeId));
                if (settinginfo.Status == ResponseStatus.ERROR)
                {
                    // This is the only step that returns an error response, with code "417" and
                    // the settings message.
                    return SelectResponse<Dc>.CreateErrorResponse("417", settinginfo.Message.ToString());
                }
                else
                {
                    if (settinginfo.Result != null)
                    {
                        res.ItemType = settinginfo.Result.ItemType;
                        res.CheckAvailability = settinginfo.Result.CheckAvailability;
                        res.AutoMrp = settinginfo.Result.AutoMrp;
                        res.InventoryApplyType = settinginfo.Result.InventoryApplyType;
                        res.SeriesId = settinginfo.Result.SeriesId;
                        res.SeriesName = settinginfo.Result.SeriesName;
                    }
                }
            }
            //Get Lob settings Info

            //Get Organization Info
            res.OrganizationId = OrganizationId;
            // The organization id serves as the contact id until a manager's default contact point
            // resolves to an org contact below.
            res.OrgContactId = OrganizationId;
            // This lookup runs even when OrganizationId is 0.
            var organizationInfo = await _organizationManager.GetOrganizationByIdAsync(srequest, OrganizationId);
            if (organizationInfo.Result != null)
            {
                res.OrganizationTypeId = organizationInfo.Result.OrganizationTypeId;
                // For organization type 2 the contact stays equal to the organization id. Other
                // types repeat the manager lookup with the current LobId and BillingAddressId,
                // which may be 0 at this point, and use its default contact point.
                if (organizationInfo.Result.OrganizationTypeId != 2)
                {
                    var ManagerInfo = await _contactManager.GetManagerAsync(srequest, LobId, BillingAddressId);
                    if (ManagerInfo.Result != null)
                    {
                        var orgContactInfo = await _orgContactManager.GetOrgContactAsync(srequest, ManagerInfo.Result.DefaultContactPointId);
                        if (orgContactInfo.Result != null)
                        {
                            res.OrgContactId = orgContactInfo.Result.OrgContactId;
                            res.OrgContactName = orgContactInfo.Result.OrgContactName;
                        }
                    }
                }
            }

            //Get Organization Info

            if (IsTransfer && BranchId != 0)
            {
                var AccountInfo = await GetTransferAccDetailsAsync(srequest, BranchId);
                if (AccountInfo.Result != null)
                {
                    res.OrganizationId = AccountInfo.Result.OrganizationId;
                    res.OrgContactId = AccountInfo.Result.OrgContactId;
                }
                else
                {
                    res.OrganizationId = res.CompanyId;
                    res.OrgContactId = res.CompanyId;
                }
            }
            // Only a full run reaches this point, and it returns an empty message.
            return SelectResponse<Dc>.CreateSuccessResponse("", res);
        }
    }
}
