/*
 * Runs after a payout request form is posted. It reads the contact id, redeem value and optional
 * request date from the posted dynamic object, and builds a WalletPayout keyed by the saved payout
 * request's primary key. It then saves the payout through the wallet manager. A failed save
 * becomes a "417" error response; otherwise the posted object is returned with the default primary
 * key value.
 */
using System.Collections.Generic;
using System.Dynamic;

using Galmelio.Transact.Wallets.Managers;
using Galmelio.Transact.Wallets.Requests;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System;
using System.Threading.Tasks;

namespace Galmelio.Transact.Offers.ActionProviders
{
    public class PayoutRequestPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.PayoutRequestPostActionProvider";

        public string FormActionName => "PayoutRequest PostActionProvider";

        public string Description => "PayoutRequest PostActionProvider";
        public UniqueKey UniqueId => Actions.PayoutRequestPostAction;


        public int ActionType => 2;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>()
        {
            Actions.PayoutRequestPostAction,
        };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            var IdValue = providerObject.IdValue;
            dynamic obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            var srequest = SelectRequest.FromRequest(request);

            // The wallet manager is resolved from DependencyConfig on each call rather than held
            // in a field.
            var _walletManager = DependencyConfig.Resolve<IWalletManager>();
            // This is a dictionary view of the same posted object; it is handed back unchanged in
            // the response.
            IDictionary<string, object> dictObj = obj;
            List<DocParameter> docParameters = obj.DocParameters;
            dynamic reqObj = obj.RequestObj;
            IDictionary<string, object> req = reqObj;
            
            // If no parameter has this DocType, Find returns null and reading PrimaryKeyColumn
            // below throws.
            DocParameter payoutrequestinfo = docParameters.Find(x => x.DocType == "galmeliotransact_payoutrequest");
            // The contact id doubles as the wallet id; a missing key throws KeyNotFoundException.
            string walletId = req["contactid"].ToString();
            string walletvalue = req["walletvalue"].ToString();
            var redeemvalue = Convert.ChangeType(req["redeemvalue"].ToString(), typeof(object));
            // The value goes through its string form and is parsed with the current culture, so
            // "150.50" becomes 150.50m.
            decimal redeemValue = Convert.ToDecimal(redeemvalue);
            long walletid = Convert.ToInt64(walletId);
            DateTime payoutrequestDate;
            // Without a posted date, today's date is formatted and parsed back, which leaves
            // midnight with no time part.
            if (req.ContainsKey("payoutrequestdate"))
            { 
                string payoutrequestdate = req["payoutrequestdate"].ToString();
            
                payoutrequestDate = Convert.ToDateTime(payoutrequestdate);
            }
            else
            {
                payoutrequestDate = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
            }
           
           

            string pkColumn = payoutrequestinfo.PrimaryKeyColumn;
            // The key is converted to the type named by Pk_DatatypeUniqueKey, for example
            // "System.Int64" giving a long. If Type.GetType cannot resolve that name, ChangeType
            // throws.
            dynamic payoutrequestid = Convert.ChangeType(payoutrequestinfo.Parameters[pkColumn].ToString(), Type.GetType(payoutrequestinfo.Pk_DatatypeUniqueKey));
           
            decimal walletValue = Convert.ToDecimal(walletvalue);
            // The redeemed amount becomes the payout value, and the payout request id fills both
            // PayoutRequestId and InvoiceItemId.
            WalletPayout payout = new WalletPayout()
            {
                WalletId = walletid,
                WalletValue = redeemValue,
                PayoutRequestId = payoutrequestid,
                PayoutDate = payoutrequestDate,
                InvoiceItemId = payoutrequestid,
            };
            var data=await _walletManager.SavePayoutAsync(request, payout);
            // Only an Error status stops the action; any other status is treated as success.
            if (data.Status == ResponseStatus.Error)
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", data.Message);
            var returnresponse = new FormActionResponse();
            // The "as" cast yields null if the posted object is not an ExpandoObject.
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess",returnresponse);
        }


    }

}
