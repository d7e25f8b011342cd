/*
 * Runs before the payment settings form is saved, reading every input from the nested "RequestObj"
 * entry of the request object. When payment settings are sent, the first setting's series id
 * becomes the returned key value. When a journal type id is sent, its journal type is looked up by
 * name and classified as adjustment, cash or bank, and that account type is written to the ledger
 * row. The request object goes back unchanged in a success response.
 */
using Galmelio.Transact.Payments.Enums;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.Transact.Accounting.Infos;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Payments.ActionProviders;

/// <summary>
/// Action to run before posting payment.
/// </summary>
public class PaymentSettingsActionProvider : BaseFormActionProvider, IFormActionProvider
{
    public string ControllerClass { get { return "Galmelio.Transact.Providers.ActionProviders.Payments.PaymentSettingsActionProvider"; } }

    public string FormActionName { get { return "PaymentSettings"; } }
    public string Description { get { return "  ActionProvider"; } }
    public UniqueKey UniqueId => Actions.PaymentSettings;

    public int ActionType => (int)ActionTypes.PreAction;

    public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
    {
        var IdValue = providerObject.IdValue;
        ExpandoObject requestObject = providerObject.RequestObject;
        List<DocParameter> docParametersList = providerObject.DocParametersList;
        long defaultPKValue = providerObject.DefaultPKValue;

        IDictionary<string, object> dictObj = requestObject;
        SelectRequest srequest = SelectRequest.FromRequest(request);

        // A missing "RequestObj" entry throws here, and a value that is not a dictionary leaves
        // requestObj null, so the ContainsKey checks below throw.
        IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
        var voucherManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.Accounting.Managers.IVoucherManager>();


        // Each id stays 0 when its key is absent from the request.
        int paymentModeId = 0;
        int journalTypeId = 0;
        int accountTypeId = 0;
        long ledgerId = 0;

        if (requestObj.ContainsKey("paymentsettings"))
        {
            // The value is turned back into a JSON string and parsed as a list, and only the first
            // element is read, so an empty list throws on index 0. For example,
            // [{"paymentseriesid":"12"}] makes the returned key value 12.
            List<ExpandoObject> paymentSettingsInfo = (List<ExpandoObject>)JsonHelper.DeserializeJson(requestObj["paymentsettings"].ToString(), typeof(List<ExpandoObject>));
            IDictionary<string, object> paymentSettingsObj = paymentSettingsInfo[0];
            long paymentSeriesId = Convert.ToInt64(Convert.ToString(paymentSettingsObj["paymentseriesid"]));
            defaultPKValue = paymentSeriesId;
        }

        if (requestObj.ContainsKey("ledgerid"))
        {
            // Going through Convert.ToString lets the id arrive either as a number or as numeric
            // text.
            ledgerId = Convert.ToInt64(Convert.ToString(requestObj["ledgerid"]));
        }

        if (requestObj.ContainsKey("paymentmodeid"))
        {
            paymentModeId = Convert.ToInt32(Convert.ToString(requestObj["paymentmodeid"]));
        }

        if(requestObj.ContainsKey("journaltypeid"))
        {
            journalTypeId = Convert.ToInt32(Convert.ToString(requestObj["journaltypeid"]));
            var journalTypeInfo = await voucherManager.GetJournalTypeByJournalTypeIdAsync(srequest, journalTypeId);
            string journalTypeName = journalTypeInfo.Result?.JournalTypeName;
            // If the lookup finds no journal type, accountTypeId stays 0, and the update below
            // still writes that 0.
            if (journalTypeInfo.Result != null)
            {
                // Names are compared exactly and case-sensitively, and every name other than the
                // four listed maps to Bank.
                if (journalTypeName == "Adjustment Receipt" || journalTypeName == "Adjustment Payment")
                {
                    accountTypeId = (int)PaymentModeMethod.Adjustment;
                }
                else if (journalTypeName == "Cash Payment" || journalTypeName == "Cash Receipt")
                {
                    accountTypeId = (int)PaymentModeMethod.Cash;
                }
                else
                {
                    accountTypeId = (int)PaymentModeMethod.Bank;
                }
            }

            // The update runs whenever journaltypeid is present and targets ledgerId, which is 0
            // if no ledgerid was sent.
            var updateAccountType = new Unibase.Data.Sql.Update("galmeliotransact_ledgers")
               .Value("accounttypeid", accountTypeId)
               .Where(Unibase.Data.Expressions.Exp.Eq("ledgerid", ledgerId));
            await _repository.ExecuteAsync(request, updateAccountType);
        }
      
  
        FormActionResponse returnresponse = new FormActionResponse();
        // The whole outer object is returned, not just RequestObj; PkValue is the series id when
        // settings were sent, otherwise the provider's default key.
        returnresponse.Obj = dictObj as ExpandoObject;
        returnresponse.PkValue = defaultPKValue;


        return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponse);

    }


    /// <summary>
    /// This provider applies only to the Payments app key.
    /// </summary>
    public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.Payments };
}
