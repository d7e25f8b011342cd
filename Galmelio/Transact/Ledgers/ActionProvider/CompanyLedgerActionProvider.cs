/*
 * Keeps a ledger in step with a company when the form's document parameters include a company
 * record. It finds ledgers whose pipe-separated portalgroupids contain the company id. It then
 * overwrites the first match's name, notes and portalgroupids, or, if none matches, gets or
 * creates a "Sundry Creditors" ledger named after the company and stamps it the same way. In every
 * case the request object is returned as is, with the default primary key, as a success response.
 */
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Constants;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Ledgers.ActionProvider
{
    public class CompanyLedgerActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.Transact.Ledgers.ActionProvider.CompanyLedgerActionProvider"; }
        }

        public string FormActionName { get { return "Company Ledger"; } }

        public string Description { get { return "Company Ledger Post Action Provider"; } }

        public UniqueKey UniqueId { get { return Actions.CompanyLedger; } }

        public int ActionType { get { return 2; } }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            ILedgerManager ledgerManager = DependencyConfig.Resolve<ILedgerManager>();

            IDictionary<string, object> dictObj = obj as ExpandoObject;

            // The doc type is matched case-insensitively through ToLower; without such a parameter
            // no ledger work happens at all.
            DocParameter companyInfo = docParametersList.Find(x => x.DocType.ToLower() == "galmeliocrm_companies");

            var srequest = SelectRequest.FromRequest(request);

            if (companyInfo != null)
            {
                // The dictionary indexer throws if the companyname or companyid key is missing,
                // and ChangeType to Int64 throws on a non-numeric id.
                var companyname = Convert.ChangeType(((IDictionary<string, object>)companyInfo.Parameters)["companyname"].ToString(), Type.GetType("System.String"));
                var companyid = Convert.ChangeType(((IDictionary<string, object>)companyInfo.Parameters)["companyid"].ToString(), Type.GetType("System.Int64"));

                var _dbContext = DependencyConfig.Resolve<IDbContext>();
                // unnest splits portalgroupids on '|' into one row per token, each cast to bigint,
                // so a ledger with "3|17" yields rows 3 and 17 and matches company 17.
                var select = " select * from (select cast(s.token as Bigint) as companyid,t.ledgerid,t.ledgername FROM galmeliotransact_ledgers t, unnest(string_to_array(t.portalgroupids, '|')) s(token) ) m  where m.companyid =" + companyid + " ";
                var dt = await _dbContext.GetTableAsync(GetConnectionAsync(srequest), select, InstructionType.Select, null);

                dynamic Ldgrparameters = new Dictionary<string, object>();
                Update ledgerupdate = new Update("galmeliotransact_ledgers");
                // portalgroupids is replaced by the single company id, so "3|17" becomes "17"
                // after the update.
                Ldgrparameters.Add("portalgroupids", companyid);
                Ldgrparameters.Add("notes", companyname);
                Ldgrparameters.Add("ledgername", companyname);

                // A null table skips both the update and the ledger creation.
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // When several ledgers carry the company id, only the first returned row
                        // is updated.
                        long ledgerid = Convert.ToInt64(dt.Rows[0]["ledgerid"].ToString());
                        ledgerupdate.Values(Ldgrparameters).Where(Exp.Eq("ledgerid", ledgerid));
                        var upresponse = await BaseManager._repository.ExecuteAsync(request, ledgerupdate);

                    }
                    else
                    {
                        string groupname = "Sundry Creditors";
                        var info = await ledgerManager.GetorCreateLedgerAsync(srequest, companyname.ToString(), groupname,String.Empty,0);

                        // If no ledger comes back, the new ledger is not stamped with the company
                        // values.
                        if (info.Result != null)
                        {
                            ledgerupdate.Values(Ldgrparameters).Where(Exp.Eq("ledgerid", info.Result.LedgerId));
                            var response = await BaseManager._repository.ExecuteAsync(request, ledgerupdate);
                        }
                    }
                }

            }

            FormActionResponse returnresponse = new FormActionResponse();
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;

            // Success is reported whether or not either update ran, since the repository responses
            // are not inspected.
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", returnresponse);
        }

        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>(); } }
    }
}
