/*
 * Runs before a ledger group form is saved and enriches the submitted field bag with the group's
 * current parent. It reads the group id and parent id from the request object, loads the stored
 * group through the resolved ledger manager, and, when the comparison on the two parent ids
 * passes, writes the stored parent under oldledgergroupid. The possibly modified object and the
 * default primary key are returned in a success response.
 */
using Galmelio.Transact.Accounting.Managers;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Ledgers.ActionProviders
{
    public class LedgerGroupPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Ledgers.LedgerGroupPreActionProvider";
        public string FormActionName => "Ledger Group Pre Action Provider";
        public string Description => "Ledger Group Pre Action Provider";
        public UniqueKey UniqueId => Actions.LedgerGroupPreActionProvider;
        public int ActionType => 1;
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var idValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var DocParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            // The same object is handled as a string-keyed dictionary, so the fields can be read
            // and added by name.
            IDictionary<string, dynamic> expando = obj;
            var sreq = SelectRequest.FromRequest(request);

            if (expando != null)
            {
                var LedgerManager = DependencyConfig.Resolve<ILedgerManager>();

                // The dictionary indexer throws if the key is absent, and the value must be
                // non-null and numeric for ChangeType to succeed.
                var GroupId = Convert.ChangeType(expando["ledgergroupid"].ToString(), typeof(long));
                var ParentId = Convert.ChangeType(expando["parentid"].ToString(), typeof(long));

                var LedgerGroup = await LedgerManager.GetLedgerGroupAsync(sreq, GroupId);

                // If no group is found, nothing is added and the object passes through unchanged.
                if (LedgerGroup.Result != null)
                {
                    var OldParentId = LedgerGroup.Result.ParentId;
                    if (ParentId != 0 && ParentId != OldParentId)
                    {
                        expando["oldledgergroupid"] = Convert.ToInt64(OldParentId);
                    }
                }

            }
            // A success response is built even when the request object was null, in which case Obj
            // is null.
            FormActionResponse res = new FormActionResponse();
            res.Obj = expando as ExpandoObject;
            res.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", res);
        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.LedgerGroupPreActionProvider };
    }
}
