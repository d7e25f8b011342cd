/*
 * Prepares a receipt form from an existing order adjustment, named by orderadjustmentid in the
 * request object. ExecuteAsync reads the adjustment's header row and sums the absolute amounts of
 * its item rows. It subtracts that sum from the header total to get the receipt amount. Together
 * with the contact's default org contact, this amount becomes one Payment entry, stored as
 * PaymentEntries next to adjustment references in the same ExpandoObject. That object is returned
 * with the default primary key, and the descriptive properties give the provider's fixed name, key
 * and Provider action type.
 */
namespace Galmelio.Transact.Payments.ActionProviders;

using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Payments.Requests;
using System.Data;
using System.Text.Json;
using Unibase.Core.Helpers;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;

/// <summary>
/// VlogReceiptPreActionProvider
/// </summary>
public class VlogReceiptPreActionProvider : BaseFormActionProvider, IFormActionProvider
{
    /// <summary>
    /// Gets VlogReceiptPreActionProvider.
    /// </summary>
    public string ControllerClass
    {
        // The value is a literal, so moving or renaming the class does not change it.
        get { return "Galmelio.Transact.Providers.ActionProviders.Payments.VlogReceiptPreActionProvider"; }
    }

    /// <summary>
    /// Gets VlogReceiptPreActionProvider.
    /// </summary>
    public string FormActionName
    {
        get { return "VlogReceiptPreActionProvider"; }
    }

    /// <summary>
    /// Gets VlogReceiptPreActionProvider.
    /// </summary>
    public string Description
    {
        get { return "VlogReceiptPreActionProvider"; }
    }

    /// <summary>
    /// Gets VlogReceiptPreActionProvider.
    /// </summary>
    public UniqueKey UniqueId
    {
        get { return Actions.VlogReceiptPreActionProvider; }
    }

    /// <summary>
    /// Gets VlogReceiptPreActionProvider.
    /// </summary>
    public int ActionType
    {
        // Casts the FormActionType.Provider enum member to its integer value.
        get { return (int)FormActionType.Provider; }
    }

    /// <summary>
    /// Gets VlogReceiptPreActionProvider.
    /// </summary>
    public List<UniqueKey> AppliedApps
    {
        // A new empty list is built on each read, so changes a caller makes to it are not seen by
        // later reads.
        get { return new List<UniqueKey>(); }
    }

    /// <summary>
    /// Asynchronously executes the request and returns a `Task` that represents the asynchronous operation.
    /// </summary>
    /// <param name="request">The `ActionRequest` parameter represents the request made by the client to execute the action.</param>
    /// <param name="providerObject">The providerObject parameter represents an object that is used to provide additional information or context for the action provider. It can be used to pass data or configuration settings to the action provider.</param>
    /// <returns>
    /// The method is returning a Task object that represents the asynchronous operation. The Task is of type
    /// ActionResponse<FormActionResponse>, which means that it will eventually return an ActionResponse object containing a
    /// FormActionResponse object.
    /// </returns>
    public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
    {
        SelectRequest srequest = SelectRequest.FromRequest(request);
        object IdValue = providerObject.IdValue;
        System.Dynamic.ExpandoObject obj = providerObject.RequestObject;
        List<DocParameter> docParametersList = providerObject.DocParametersList;
        long defaultPKValue = providerObject.DefaultPKValue;
        IDictionary<string, object?> dictObj = obj;

        long orderadjustmentid = 0;
        long ContactId = 0;
        long OrgContactId = 0;

        long OrderAdjustmentId = 0;
        int paymentmodeid = 0;
        long vlogaccountid = 0;
        long paymentaccountid = 0;
        string Orderadj_VersionGuid = "";
        long Orderadj_Installedappid = 0;
        decimal TotalAmount = 0;
        DateTime refdate = DateTime.Now;

        // Without the key the id stays 0, and the header lookup below is made with 0.
        if (dictObj.ContainsKey("orderadjustmentid")) orderadjustmentid = Convert.ToInt64(dictObj["orderadjustmentid"].ToString());

        var select = new Select()
         .AllColumns()
         .From(new string[] { "galmeliotransact_orderadjustment" })
         .Where("orderadjustmentid", orderadjustmentid);

        List<Unibase.Data.Parameter> parameters = new();
        parameters.Add(new Unibase.Data.Parameter("@orderadjustmentid", orderadjustmentid));
        DataTable dt = await GetDataTableAsync(srequest, select, parameters);
        // When no adjustment row is found, every header value keeps its default: zero ids, mode
        // and total, an empty version guid, and the server's local now as the date.
        if (dt.Rows.Count > 0)
        {
            // The adjustment's organizationid column becomes the contact id. Convert.ToInt64 and
            // Convert.ToDateTime throw InvalidCastException on a DBNull column value, so these
            // columns must be filled.
            ContactId = Convert.ToInt64(dt.Rows[0]["organizationid"]);
            OrderAdjustmentId = Convert.ToInt64(dt.Rows[0]["orderadjustmentid"]);
            refdate = Convert.ToDateTime(dt.Rows[0]["refdate"]);
            paymentmodeid = Convert.ToInt32(dt.Rows[0]["paymentmodeid"].ToString());
            paymentaccountid = Convert.ToInt64(dt.Rows[0]["paymentaccountid"].ToString());
            TotalAmount = Convert.ToDecimal(dt.Rows[0]["totalamount"].ToString());
            Orderadj_VersionGuid = Convert.ToString(dt.Rows[0]["versionguid"]);
            Orderadj_Installedappid = Convert.ToInt64(dt.Rows[0]["installedappid"]);
        }

        // The filter uses OrderAdjustmentId read from the row, not the request value, so with no
        // row the sum is taken for id 0. Each item's adjustmentamount is made absolute and cast to
        // numeric(18,2) before summing, so positive and negative adjustments both reduce the
        // receipt.
        var sumquery = new Select()
                       .From(new string[] { "galmeliotransact_orderadjustmentitems " })
                       .Where("orderadjustmentid", OrderAdjustmentId)
                       .SelectSum("coalesce(ABS(adjustmentamount)::numeric(18,2), 0.00)", "adjustmentamount")
                      .ToString();
        List<Unibase.Data.Parameter> jparam = new List<Unibase.Data.Parameter>();
        jparam.Add(new Unibase.Data.Parameter("@orderadjustmentid", OrderAdjustmentId));

        decimal TotalAdjustAmount = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(request), sumquery, Unibase.Data.Enums.InstructionType.Sql, jparam);
        long contactid = ContactId;

        IOrgContactManager _orgContactManager = DependencyConfig.Resolve<IOrgContactManager>();
        SelectResponse<OrgContact> spocInfo = await _orgContactManager.GetDefaultOrgContactAsync(srequest, ContactId);

        // For example, a total of 1000.00 with items of -150.00 and 50.00 gives an adjustment sum
        // of 200.00 and a final amount of 800.00.
        decimal FinalAmount = TotalAmount - TotalAdjustAmount;

        List<Payment> paymententries = new();
        // Here StageId is fixed at 0 and no BusinessProcessId is set, unlike the entry built by
        // VlogPaymentPreActionProvider.
        Payment Payment_Entries = new()
        {
            PaymentAmount = FinalAmount,
            PaymentModeId = paymentmodeid,
            RefDate = refdate,
            ContactId = contactid,
            PaymentTypeId = 1,
            PaymentDate = refdate,
            PaymentStatusId = 1,
            OrgContactId = spocInfo.Result.OrgContactId,
            StageId = 0,
            RefNo = "",
            LedgerId = paymentaccountid
        };
        paymententries.Add(Payment_Entries);
        string jsondata = JsonSerializer.Serialize(paymententries);

        Unibase.Platform.Forms.Providers.FormActionResponse formobj = new();


        // The entry list goes through JSON and back, so the form holds the structure
        // JsonHelper.DeserializeJson builds rather than Payment instances.
        object PaymentEntriesObj = JsonHelper.DeserializeJson(jsondata.ToString(), typeof(object));
        // IDictionary.Add on the ExpandoObject throws if the key already exists, so the request
        // object must not already hold PaymentEntries, Wallets, Dues or adj_installedappid.
        dictObj.Add("PaymentEntries", PaymentEntriesObj);
        // The default person's id goes into both the payment entry and this field.
        if (dictObj.ContainsKey("payment_orgcontactid")) dictObj["payment_orgcontactid"] = spocInfo.Result.OrgContactId;
        if (dictObj.ContainsKey("contactid")) dictObj["contactid"] = contactid;
        if (dictObj.ContainsKey("secondledgerid")) dictObj["secondledgerid"] = vlogaccountid;
        if (dictObj.ContainsKey("paymentmodeid")) dictObj["paymentmodeid"] = paymentmodeid;
        if (dictObj.ContainsKey("paymentmodeid")) dictObj["paymentmodeid"] = paymentmodeid;
        // The adjustment's version guid becomes the receipt's refid, but only when the form
        // already has a refid field.
        if (dictObj.ContainsKey("refid")) dictObj["refid"] = Orderadj_VersionGuid;    
        dictObj.Add("Wallets", "");
        dictObj.Add("Dues", "");
        // Unlike the keyed overwrites above, this key is always added, carrying the adjustment's
        // installedappid into the form.
        dictObj.Add("adj_installedappid", Orderadj_Installedappid);

        // dictObj and RequestObject are one instance, so the provider's request object is changed
        // in place and is also the object the response returns.
        formobj.Obj = dictObj as System.Dynamic.ExpandoObject;
        formobj.PkValue = defaultPKValue;

        return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formobj);
    }

}
