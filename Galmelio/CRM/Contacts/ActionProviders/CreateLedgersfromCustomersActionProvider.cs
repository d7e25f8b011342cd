/*
 * Resolves a ledger for a customer contact, then returns the submitted object unchanged. It reads
 * a ledger group id, ledger name and contact id from the nested "RequestObj" dictionary. It looks
 * up the group's name through the ledger manager. It then passes the ledger name, group name, code
 * "CUS" and contact id to GetorCreateLedgerAsync.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Constants;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Galmelio.CRM.Requests;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Infos;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class CreateLedgersfromCustomersActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.CRM.Contacts.ActionProviders.CreateLedgersfromCustomersActionProvider";

        public string FormActionName => "CreateLedgersfromCustomers";

        public string Description => "Create Ledgers from Customers ActionProvider";

        public UniqueKey UniqueId => Actions.CreateLedgersfromCustomers;

        public int ActionType => 2;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(
            ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            // The keys "DocParameters" and "RequestObj" must exist, or a KeyNotFoundException is
            // thrown. If "RequestObj" is not a dictionary, the as cast yields null and reading its
            // fields throws NullReferenceException.
            IDictionary<string, dynamic> dictObj = obj;
            var srequest = SelectRequest.FromRequest(request);

            List<DocParameter> docParameters = dictObj["DocParameters"];
            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            IDictionary<string, dynamic> requestObj = dictObj["RequestObj"] as IDictionary<string, dynamic>;

            // Values go through ToString, so numbers and numeric strings both work. Non-numeric
            // text throws FormatException.
            long ledgerGroupId = Convert.ToInt64(requestObj["ledgergroupid"].ToString());
            string ledgerName = requestObj["ledgername"].ToString();
            long contactId = Convert.ToInt64(requestObj["contactid"].ToString());

            ILedgerManager _ledgerManager = DependencyConfig.Resolve<ILedgerManager>();

            var ledgerGroupRes = await _ledgerManager.GetLedgerGroupAsync(srequest, ledgerGroupId);

            // If the lookup returns no Result, this throws NullReferenceException before any
            // ledger call is made.
            var ledgerGroupName = ledgerGroupRes.Result.GroupName;

            // The response does not use the returned ledger. Success is reported whenever this
            // call completes without throwing.
            var ledgerInfo = await _ledgerManager.GetorCreateLedgerAsync(srequest, ledgerName, ledgerGroupName, "CUS", contactId);


            FormActionResponse returnresponse = new FormActionResponse();
            // Hands back the same request object, so callers see exactly what they submitted.
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", returnresponse);

        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.CreateLedgersfromCustomers };

    }

}
