/*
 * Checks a requested wallet redemption before a form action goes ahead. ExecuteAsync reads the
 * redeem amount and wallet balance from the request's dynamic object and rejects amounts that are
 * not positive or that exceed the balance. It then reads the payout settings table and checks
 * against the first row's maxpayout. If every check passes, it returns the request object
 * unchanged, with the default primary key value, as a success response.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Offers.ActionProviders
{
    /// <summary>
    /// The action's UniqueId and its only applied app are the same key,
    /// Actions.WalletPayoutSettings.
    /// </summary>
    public class WalletPayoutSettingsPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
       

        public string ControllerClass
        {

            get
            {
                return "Galmelio.Transact.Objects.Providers.ActionProviders.WalletPayoutSettingsPreActionProvider";
            }
        }

        public string FormActionName
        {
            get
            {
                return "Wallet Payout Settings";
            }
        }

        public string Description
        {

            get
            {
                return "WalletPayoutSettings ActionProvider";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.WalletPayoutSettings;
            }
        }

        public int ActionType
        {

            get
            {
                return 1;
            }
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Actions.WalletPayoutSettings };
            }
        }





        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;

            long defaultPKValue = providerObject.DefaultPKValue;

            SelectRequest srequest = SelectRequest.FromRequest(request);

            IDictionary<string, object> dictObj = obj;
            // A missing key makes the dictionary indexer throw, and non-numeric text makes
            // Convert.ToDecimal throw, instead of producing an error response.
            object redeemvalue = Convert.ToString(dictObj["redeemvalue"]);
            object walletvalue = Convert.ToString(dictObj["walletvalue"]);

            var _walletvalue = Convert.ToDecimal(walletvalue);

            var redeemValue = Convert.ToDecimal(redeemvalue);

           
            // For example, a redeem amount of 0 or -5 stops here, and 150 against a wallet of 100
            // stops at the next branch.
            if(redeemValue <= 0)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Redeem Amount Should not Be Zero");

            }
            else if(redeemValue > _walletvalue)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Redeem Amount Should not Be Greater than Wallet Value");

            }

           
            var sql = new Select().AllColumns().From("galmeliotransact_walletpayoutsettings").OrderBy("galmeliotransact_walletpayoutsettings.createddate", false);
            List<Parameter> parameters = new List<Parameter>();

            IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
            // The parameter list is empty, so the whole settings table is read and only its first
            // row in createddate order is used.
            var dt = await GetDataTableAsync(srequest, sql, parameters);

            // With no settings rows, only the two earlier checks apply.
            if (dt != null && dt.Rows.Count > 0)
            {
                // With maxpayout 500, a redeem of 600 fails the first check, and a redeem of 200
                // from a wallet of 300 fails the second. A redeem of 200 from a wallet of 800
                // passes, so success needs redeem ≤ maxpayout ≤ wallet.
                var maxpayout = (Convert.ToDecimal(dt.Rows[0]["maxpayout"]));
                   

                if (redeemValue > maxpayout)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Maximium Amount to Redeem from Wallet " + maxpayout);
                }
                else if (_walletvalue < maxpayout)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Maximium Amount to Redeem from Wallet " + maxpayout);
                }


               
            }

            FormActionResponse returnresponse = new FormActionResponse();
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;


            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", returnresponse);
        }

    }
}
