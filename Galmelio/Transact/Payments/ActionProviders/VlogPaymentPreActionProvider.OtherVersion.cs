/*
 * Builds the pre-filled state of a payment form from values already in the submitted request
 * object. ExecuteAsync reads the amount, date, mode, stage and ledger from that object and looks
 * up the contact's default org contact through IOrgContactManager. It then wraps one Payment entry
 * built from these into a JSON-derived PaymentEntries value. That value and a few normalised
 * fields are written back into the same ExpandoObject, which is returned with the provider's
 * default primary key in a success response.
 */
namespace Galmelio.Transact.Payments.ActionProviders;

using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Adjustments.Managers;
using Galmelio.Transact.Payments.Requests;
using MongoDB.Driver;
using System.Text.Json;
using Unibase.Core.Helpers;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;

/// <summary>
/// VlogPaymentPreActionProvider
/// </summary>
public partial class VlogPaymentPreActionProvider : BaseFormActionProvider, IFormActionProvider
{
    /// <summary>
    /// Asynchronously executes the provided request and returns a result.
    /// </summary>
    /// <param name="request">The action request to be executed.</param>
    /// <param name="providerObject">The provider object associated with the form action.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the action response with form action details.</returns>
    public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
    {
        SelectRequest srequest = SelectRequest.FromRequest(request);
        object IdValue = providerObject.IdValue;
        System.Dynamic.ExpandoObject obj = providerObject.RequestObject;
        List<DocParameter> docParametersList = providerObject.DocParametersList;
        long defaultPKValue = providerObject.DefaultPKValue;
        IDictionary<string, object?> dictObj = obj;
        long paymentaccountid = 0;
        long contactid = 0;

        // Each optional field keeps its zero default when its key is absent; a key that is present
        // with a null value throws on ToString.
        if (dictObj.ContainsKey("payment_orgcontactid")) paymentaccountid = dictObj["payment_orgcontactid"].ToString().ToInt64();
        if (dictObj.ContainsKey("contactid")) contactid = dictObj["contactid"].ToString().ToInt64();

        IOrgContactManager _orgContactManager = DependencyConfig.Resolve<IOrgContactManager>();
        // The default org contact is fetched for the parsed contactid, which is 0 when the request
        // had none, and its OrgContactId is read below without a check, so the call must return a
        // non-null Result.
        SelectResponse<OrgContact> spocInfo = await _orgContactManager.GetDefaultOrgContactAsync(srequest, contactid);

        decimal PaymentAmt = 0;
        // Convert.ToDecimal and Convert.ToDateTime parse the string forms with the current culture
        // and throw FormatException on text they cannot read.
        if (dictObj.ContainsKey("PaymentAmount")) PaymentAmt = System.Convert.ToDecimal(dictObj["PaymentAmount"].ToString());

        DateTime refdate = DateTime.Now;
        // Without trenddate the date is the server's local now, and this single value feeds both
        // RefDate and PaymentDate.
        if (dictObj.ContainsKey("trenddate")) refdate = System.Convert.ToDateTime(dictObj["trenddate"].ToString());

        int paymentmodeid = 0;
        if (dictObj.ContainsKey("paymentmodeid")) paymentmodeid = System.Convert.ToInt32(dictObj["paymentmodeid"].ToString());

        long vlogaccountid = 0;

        long stageid = 0;
        if (dictObj.ContainsKey("currentstageid")) stageid = dictObj["currentstageid"].ToString().ToInt64();

        List<Payment> paymententries = new();
        Payment Payment_Entries = new()
        {
            PaymentAmount = PaymentAmt,
            PaymentModeId = paymentmodeid,
            RefDate = refdate,
            ContactId = contactid,
            PaymentTypeId = 1,
            PaymentDate = refdate,
            PaymentStatusId = 1,
            OrgContactId = spocInfo.Result.OrgContactId,
            StageId = stageid,
            RefNo = "",
            LedgerId = paymentaccountid,
            BusinessProcessId = request.App.ApplicationId
        };
        paymententries.Add(Payment_Entries);
        // System.Text.Json writes the property names as declared, so the JSON carries PascalCase
        // keys such as PaymentAmount.
        string jsondata = JsonSerializer.Serialize(paymententries);

        FormActionResponse formobj = new();
        // The list is serialized and parsed back, so the form stores whatever
        // JsonHelper.DeserializeJson builds from that JSON text rather than the Payment instances
        // themselves.
        object PaymentEntriesObj = JsonHelper.DeserializeJson(jsondata.ToString(), typeof(object));
        // IDictionary.Add on an ExpandoObject throws if PaymentEntries, Wallets or Dues already
        // exist, so the incoming request object must not carry these keys.
        dictObj.Add("PaymentEntries", PaymentEntriesObj);
        if (dictObj.ContainsKey("payment_orgcontactid")) dictObj["payment_orgcontactid"] = contactid;
        if (dictObj.ContainsKey("contactid")) dictObj["contactid"] = contactid;
        if (dictObj.ContainsKey("secondledgerid")) dictObj["secondledgerid"] = vlogaccountid;
        if (dictObj.ContainsKey("paymentmodeid")) dictObj["paymentmodeid"] = paymentmodeid;
        dictObj.Add("Wallets", "");
        dictObj.Add("Dues", "");
        // dictObj is the same instance as providerObject.RequestObject, so the caller's request
        // object has been changed in place and is also what the response carries.
        formobj.Obj = dictObj as System.Dynamic.ExpandoObject;
        formobj.PkValue = defaultPKValue;

        return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formobj);
    }

}
