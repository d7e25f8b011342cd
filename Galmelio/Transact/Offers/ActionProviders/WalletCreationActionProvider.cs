/*
 * Reacts to a change of a document's stage. It loads the contact tied to the document version,
 * then reads the new stage. On "Confirmed" it creates a wallet for the contact's organization if
 * none exists yet. On "Rejected" it marks the user of the organization's default contact inactive
 * in the common users table.
 */
using System;
using System.Dynamic;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Wallets.Managers;
using Galmelio.Transact.Wallets.Requests;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Dependency;
using Unibase.Platform.Managers;
using Unibase.Platform.Keys;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Membership.Managers;
using System.Collections.Generic;

namespace Galmelio.Transact.Offers.ActionProviders
{
    public class WalletCreationActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        /// <summary>
        /// The name is a fixed literal, so moving or renaming this class does not change what is
        /// reported here.
        /// </summary>
        public string ControllerClass
        {
            get { return "Galmelio.Transact.Objects.Providers.ActionProviders.Offers.WalletCreationActionProvider"; }
        }

        public string FormActionName
        {
            get { return "WalletCreation"; }
        }

        public string Description
        {
            get { return "WalletCreation ActionProvider"; }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.WalletCreation; }
        }

        public int ActionType
        {
            // The Changed action type matches OnChangedAsync, the only handler this class defines.
            get { return (int)ActionTypes.Changed; }
        }

        public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            var versionGuid = obj.Versionguid;
            var oldId = obj.OldId;
            var newId = obj.NewId;
            var walletManager = DependencyConfig.Resolve<IWalletManager>();   
            var CompanyManager = DependencyConfig.Resolve<IContactManager>();
            var stageManager = DependencyConfig.Resolve<IStageManager>();
            var memManager = DependencyConfig.Resolve<IMembershipManager>();
            // Reads use this SelectRequest, while the wallet save below uses the original request.
            var req = SelectRequest.FromRequest(request);
            var res = await CompanyManager.GetContactByVersionGuidAsync(req, versionGuid.ToString());
            var versionData = res;

           
            // A missing contact stops the handler with error code "501" before any stage lookup or
            // write.
            if (versionData.Result == null)
            {
                return ActionResponse.CreateErrorResponse("501", "Contact info doesn't exists");
            }
            // NewId is used as the stage id, and its status name is compared by exact,
            // case-sensitive string.
            var statusResponse = await stageManager.GetStageAsync(req, newId);
            var status = statusResponse;
            if (status.Result.StageStatusName == "Confirmed")
            {

                // Wallets are looked up by the organization id, so repeated confirmations for one
                // organization create at most one wallet.
                var walletDetails = await walletManager.GetWalletByRefidAsync(req, versionData.Result.OrganizationId);
                var walletdata = walletDetails;
                if (walletdata.Result == null)
                {
                    // A new wallet starts with zero additional and consumed amounts, an empty
                    // description and RefGuid "0".
                    var wallet = new Galmelio.Transact.Wallets.Requests.Wallet();
                    wallet.ContactId = versionData.Result.OrganizationId;
                    wallet.AdditionalAmount = 0;
                    wallet.AppliedTypeId = 1;
                    wallet.Description = "";
                    wallet.ConsumedValue = 0;
                    wallet.RefGuid = 0.ToString();
                    wallet.WalletTypeId = 8;
                    await walletManager.SaveWalletAsync(request, wallet, true);
                }
            }
            else if (status.Result.StageStatusName == "Rejected")
            {
                if (versionData.Result != null)
                {
                    var defaultUser = await memManager.GetUserAsync(req, versionData.Result.DefaultOrgContactId);
                    var defUser = defaultUser;

                    if (defUser.Result != null)
                    {
                        // The update runs on a separate request marked as common, carrying the
                        // caller's identity.
                        var actionRequest = new ActionRequest
                        {
                            Identity = request.Identity,
                            IsCommonRequest = true
                        };
                        
                        dynamic set = new System.Collections.Generic.Dictionary<string, object>();
                        set.Add("statusid", (int)Unibase.Platform.Common.UserStatus.InActive);
                        // This sets statusid to InActive only on rows whose username equals the
                        // user's UnibaseId.
                        var u = new Update("unibasecommon_users").Values(set).Where(Exp.Eq("username", defUser.Result.UnibaseId));

                        await _repository.ExecuteAsync(actionRequest, u);
                    }
                }
            }
            // Null is returned on every path except a missing contact, including stages other than
            // Confirmed and Rejected.
            return null;
        }
    }
}
