/*
 * Builds an inward-transfer delivery challan record from a source Dc and its items and saves it
 * through the dynamic form manager. Header fields are copied from the source Dc onto an
 * ExpandoObject, fixed status, type and transfer values are added, and the items travel as one
 * serialized JSON string. The form save runs only when a FormId is given, and its error status
 * decides the response.
 */
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Requests;
using Newtonsoft.Json;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Managers;
using Newtonsoft.Json.Linq;
using System.Dynamic;

using Dc = Galmelio.Transact.Inventory.Infos.Dc;
using DcItem = Galmelio.Transact.Inventory.Infos.DcItem;
namespace Galmelio.Transact.Inventory.Managers;
internal partial class DcManager : BaseManager_Ext, IDcManager
{
    public async Task<ActionResponse<Dc>> SaveDC(ActionRequest request, Dc Dcinfo, List<DcItem> DcItemReq, long FormId, long StageId, long SeriesId)
    {
        var selectRequest = SelectRequest.FromRequest(request);
        dynamic formresponse = null;
        var formMgr = Unibase.Dependency.DependencyConfig.Resolve<IFormManager>();

        // Items are serialized with System.Text.Json into a single string, later assigned to the
        // DcItem field, rather than passed as a list.
        string itemdetails = System.Text.Json.JsonSerializer.Serialize(DcItemReq);

        dynamic obj = new ExpandoObject();
        string refNo = Dcinfo.RefNo;
        // The purchase reference falls back to RefNo: with RefNo "R1" and PurchaseRefno empty or
        // null, both fields carry "R1".
        string purchaseRefNo = refNo;
        if (!string.IsNullOrEmpty(Dcinfo.PurchaseRefno))
        {
            purchaseRefNo = Dcinfo.PurchaseRefno;
        }

        var appMgr = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
        var inwardapp = await appMgr.GetInstalledAppAsync(selectRequest,
                   "Galmelio_Extension_Transact_InwardTransfer_App_InwardTransfer");

        // If the app is not installed, no installedappid key is ever added to the expando, so the
        // payload lacks it entirely.
        if (inwardapp.Result != null)
        {
            obj.installedappid = inwardapp.Result.InstalledAppId;
        }
        obj.dcid = 0;
        obj.dcstatusid = 3;
        obj.orderid = Dcinfo.OrderId;
        obj.shipperrefno = Dcinfo.ShipperRefNo;
        obj.shipperid = Dcinfo.ShipperId;
        obj.shippercontactperson = Dcinfo.ShipperContactPerson;
        obj.shippercontactno = Dcinfo.ShipperContactNo;
        // Shipment, due and LR dates all take the current UTC time rather than values from Dcinfo,
        // unlike dcdate.
        obj.shipmentdate = DateTime.UtcNow;
        obj.shipmentduedate = DateTime.UtcNow;
        obj.lrdate = DateTime.UtcNow;
        obj.lobid = Dcinfo.LobId;
        obj.salespersonid = Dcinfo.SalesPersonId;
        obj.companyid = Dcinfo.CompanyId;
        obj.purchaserefno = purchaseRefNo;
        obj.refno = refNo;
        obj.dctypeid = 1;
        obj.shipfromaddressid = Dcinfo.ShipFromAddressId;
        obj.shiptoaddressid = Dcinfo.ShipToAddressId;
        obj.billfromaddressid = Dcinfo.BillFromAddressId;
        obj.billtoaddressid = Dcinfo.BillToAddressId;
        obj.DcItem = itemdetails;
        obj.stageid = StageId;
        obj.dcitemid = 0;
        obj.istransfer = true;
        obj.dcdate = Dcinfo.DcDate;
        // The source DcId is kept as refdcid while dcid itself is sent as 0.
        obj.refdcid = Dcinfo.DcId;
        obj.seriesid = SeriesId;
        obj.refdate = DateTime.UtcNow;
        obj.organizationid = Dcinfo.OrganizationId;
        obj.orgcontactid = Dcinfo.OrgContactId;

        if (FormId != 0)
        {
            // Only the caller's Identity is copied into this fresh request.
            var actionRequest = new ActionRequest();
            actionRequest.Identity = request.Identity;
            formresponse = await formMgr.SaveDynFormAsync(actionRequest, FormId, obj);
        }

        // When FormId is 0 the save is skipped and formresponse stays null, so this status check
        // passes it by.
        if (formresponse != null && formresponse.Status == ResponseStatus.Error)
        {
            // The form manager's message is returned under code "417".
            return ActionResponse<Dc>.CreateErrorResponse("417", formresponse.Message.ToString());
        }
        // Success carries no Dc data, and is returned too when FormId was 0 and no save ran.
        return ActionResponse<Dc>.CreateSuccessResponse("GRN Saved Successfully.", null);
    }
}
