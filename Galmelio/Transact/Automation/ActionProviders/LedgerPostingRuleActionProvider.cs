/*
 * Runs a custom form action for a ledger posting rule. It takes the rule's primary key from the
 * document parameters, loads that rule's row, and splits the row's pipe-separated company, branch,
 * line-of-business and tax group lists. It then saves one tax account setting row for each lob,
 * branch and tax group combination. Branches come from the rule itself, or else from the company
 * manager: per listed company, or all branches when no company is listed. The rule manager's
 * status change runs for the rule id before the rows are saved, and the incoming parameters are
 * returned in a success response.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Automation.ActionProviders
{
    public class LedgerPostingRuleActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Each identifying property returns a fixed value; UniqueId and AppliedApps both use the
        /// same LedgerPostingRule key.
        /// </summary>
        public string ControllerClass { get { return "Galmelio.Transact.Objects.Providers.ActionProviders.LedgerPostingRuleActionProvider"; } }
        public string FormActionName { get { return "LedgerPosting Rule"; } }
        public string Description { get { return "LedgerPosting ActionProvider"; } }
        public UniqueKey UniqueId { get { return Galmelio.Transact.Actions.LedgerPostingRule; } }
        /// <summary>
        /// The enum member Custom is exposed as its integer value.
        /// </summary>
        public int ActionType { get { return (int)FormActionTypes.Custom; } }

        /// <summary>
        /// Reads the rule, builds the branch list, calls the status change, then saves settings
        /// rows. Each save goes through the repository inherited from the base provider.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var idValue = providerObject.IdValue;
            dynamic requestObj = providerObject.RequestObject;
            var docParameters = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            // Uses the caller's transaction and identity, both for the rule lookup and for every
            // company manager branch query below.
            SelectRequest selectRequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            using (var transaction = await request.BeginTransactionAsync())
            {
                // The request object is used as a dictionary. An ExpandoObject without a
                // "DocParameters" entry throws KeyNotFoundException here.
                IDictionary<string, object> parameters = requestObj;
                dynamic DocParameters = parameters["DocParameters"];
                List<DocParameter> docParameters2 = DocParameters;
                IDictionary<string, object> reqObj = parameters["RequestObj"] as IDictionary<string, object>;
                // An entry for the ledger posting rule table must be present. If none is, Find
                // returns null and reading PrimaryKeyColumn on the next line throws.
                var details = docParameters2.Find(x => x.DocType == "galmeliotransact_ledgerpostingrules");
                var pk = details.PrimaryKeyColumn;
                // The key value goes through its string form into the type named by
                // Pk_DatatypeUniqueKey; for example "42" with "System.Int64" gives the long 42. A
                // type name that Type.GetType cannot resolve yields null, and ChangeType then
                // throws.
                var id = Convert.ChangeType(((IDictionary<string, object>)details.Parameters)[pk].ToString(), Type.GetType(details.Pk_DatatypeUniqueKey));
                dynamic reqOb = id;
                var selectQuery = new Select().AllColumns().From("galmeliotransact_ledgerpostingrules").Where("ledgerpostingruleid", reqOb);
                var param = new List<Parameter>();
                param.Add(new Parameter("@ledgerpostingruleid", reqOb));
                // The same id is passed both in the Where clause and as the named
                // @ledgerpostingruleid parameter.
                dynamic _dataTableResponse = await GetDataTableAsync(selectRequest, selectQuery, param);
                string tempBranches = "";
                if (_dataTableResponse != null)
                {
                    // The result is round-tripped through JSON into a DataTable, so each column
                    // can be read by name from DataRow.
                    var json = JsonConvert.SerializeObject(_dataTableResponse);
                    DataTable dataTable = (DataTable)JsonConvert.DeserializeObject(json, typeof(DataTable));

                    foreach (DataRow row in dataTable.Rows)
                    {
                        var companies = row["companies"].ToString();
                        // A stored "0" means no companies. Turning it into an empty string lets
                        // the split below produce no company ids.
                        if (companies == "0")
                            companies = "";

                        var lobs = row["lobids"].ToString();

                        var _branches = row["branches"].ToString();
                        if (_branches == "0")
                            _branches = "";
                        // Splitting "3|7|" gives "3", "7" and an empty string; the filter on the
                        // next line keeps only "3" and "7".
                        var branches = _branches.Split('|');
                        branches = branches.Where(x => !string.IsNullOrEmpty(x)).ToArray();

                        var journal = row["JournalTypeId"].ToString();


                        var ledger = row["ledgerid"].ToString();

                        var taxgroups = row["taxgroupids"].ToString();
                        var companies2 = companies.Split('|');
                        companies2 = companies2.Where(x => !string.IsNullOrEmpty(x)).ToArray();

                        var _companyManager = DependencyConfig.Resolve<Galmelio.CRM.Companies.Managers.ICompanyManager>();
                        // If the rule lists no branches but has companies, branches are fetched
                        // per company. If it has neither, every branch is fetched. Otherwise the
                        // rule's own branches are used.
                        if (branches.Length == 0 && companies2.Length != 0)
                        {
                            foreach (var item in companies2)
                            {
                                var response = await _companyManager.GetBranchesByCompanyAsync(selectRequest, Convert.ToInt64(item));
                                foreach (var item2 in response.Result)
                                {
                                    // Ids accumulate with a trailing pipe, for example "11|12|".
                                    // tempBranches is declared outside the row loop, so it keeps
                                    // growing across rows.
                                    tempBranches = tempBranches + item2.BranchId + "|";

                                }
                            }

                        }
                        else if(branches.Length == 0 && companies2.Length==0)
                        {
                            var respose=await _companyManager.GetBranchesAsync(selectRequest);
                            foreach (var item in respose.Result)
                            {
                                tempBranches = tempBranches + item.BranchId + "|";

                            }
                        }
                        else
                        {
                            foreach (var item in branches)
                            {
                                var br = item;
                                tempBranches = tempBranches + br + "|";
                            }
                        }
                        var _ruleManager = DependencyConfig.Resolve<Galmelio.Transact.Automation.Managers.IRuleManager>();
                        // Called once per row with the rule id, before any settings row for that
                        // row is saved.
                        var statusResponse = await _ruleManager.ChangeStatusByLedgerPostingRuleIdAsync(request, reqOb);
                        if (dataTable != null && lobs != null)
                        {
                            // Lob ids are reread from the row and split and filtered the same way
                            // as branches. Each lob multiplies the rows saved below.
                            var _lobIds = row["lobids"].ToString().Split('|');
                            _lobIds = _lobIds.Where(x => !string.IsNullOrEmpty(x)).ToArray();
                            foreach (var lob in _lobIds)
                            {
                                // Any accumulated string other than exactly "||" is split back
                                // into branch ids. Each branch id is then paired with every tax
                                // group.
                                if (tempBranches != "||")
                                {
                                    var _branch = tempBranches.Split('|');
                                    _branch = _branch.Where(x => !string.IsNullOrEmpty(x)).ToArray();
                                    if (_branch != null)
                                    {
                                        foreach (var branch in _branch)
                                        {
                                            if (taxgroups != null)
                                            {
                                                var taxgroupids = row["taxgroupids"].ToString().Split('|');
                                                // Empty segments are dropped, so a tax group value
                                                // of "5|" saves rows only for group 5.
                                                taxgroupids = taxgroupids.Where(x => !string.IsNullOrEmpty(x)).ToArray();
                                                foreach (var item in taxgroupids)
                                                {
                                                    bool IsNewEntity = true;
                                                    // Each combination is a new entity with an identity
                                                    // key. Id 0 leaves the key to the table's
                                                    // taxaccountsettingid column.
                                                    EntityOptions options = new EntityOptions
                                                    {
                                                        Id = 0,
                                                        IsIdentity = true,
                                                        IsNewEntity = IsNewEntity,
                                                        TableName = "galmeliotransact_taxaccountsettings",
                                                        PkColumn = "taxaccountsettingid",
                                                        IsExcludeFromAudit = false
                                                    };
                                                    IDictionary<string, object> columnValues = new Dictionary<string, object>();

                                                    // Each Convert call throws FormatException on
                                                    // non-numeric text, for example a lob segment like
                                                    // "a". Values saved before the failure remain in the
                                                    // transaction's hands.
                                                    columnValues.Add("lobId", Convert.ToInt64(lob));
                                                    columnValues.Add("taxgroupid", Convert.ToInt64(item));
                                                    columnValues.Add("journaltypeid", Convert.ToInt32(journal));
                                                    columnValues.Add("branchid", Convert.ToInt64(branch));
                                                    columnValues.Add("ledgerid", Convert.ToInt64(ledger));
                                                    columnValues.Add("ledgerpostingruleid", Convert.ToInt64(reqOb));
                                                    // "__Id" and "__IsNewEntity" repeat the options' Id
                                                    // and IsNewEntity values inside the column map.
                                                    columnValues.Add("__Id", 0);
                                                    columnValues.Add("__IsNewEntity", IsNewEntity);
                                                    // New settings rows are saved with statusid 0.
                                                    columnValues.Add("statusid", 0);

                                                    var __response = await _repository.SaveAsync(request, options, columnValues);
                                                }
                                            }
                                        }

                                    }
                                }
                                else if (tempBranches == "||")
                                {
                                    if (taxgroups != null)
                                    {
                                        // In this arm tax groups are read from the row's
                                        // taxgroupid column, split on pipes and filtered of empty
                                        // parts.
                                        var taxgroupids = row["taxgroupid"].ToString().Split('|');
                                        taxgroupids = taxgroupids.Where(x => !string.IsNullOrEmpty(x)).ToArray();
                                        foreach (var item in taxgroupids)
                                        {
                                            bool IsNewEntity = true;
                                            EntityOptions options = new EntityOptions
                                            {
                                                Id = 0,
                                                IsIdentity = true,
                                                IsNewEntity = IsNewEntity,
                                                TableName = "galmeliotransact_taxaccountsettings",
                                                PkColumn = "taxaccountsettingid",
                                                IsExcludeFromAudit = false
                                            };
                                            IDictionary<string, object> columnValues = new Dictionary<string, object>();

                                            columnValues.Add("lobid", Convert.ToInt64(lob));
                                            // Rows saved in this arm carry branchid 0 instead of a
                                            // real branch id.
                                            columnValues.Add("branchid", 0);
                                            columnValues.Add("taxgroupid", Convert.ToInt64(item));
                                            columnValues.Add("journaltypeid", Convert.ToInt32(journal));
                                            columnValues.Add("ledgerid", Convert.ToInt64(ledger));
                                            columnValues.Add("ledgerpostingruleid", Convert.ToInt64(reqOb));
                                            columnValues.Add("__Id", 0);
                                            columnValues.Add("__IsNewEntity", IsNewEntity);
                                            columnValues.Add("statusid", 0);

                                            // Saved with the same options shape as the branch arm
                                            // above. Only the branch value and the tax group
                                            // source column differ.
                                            var __response = await _repository.SaveAsync(request, options, columnValues);
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                FormActionResponse formActionresponse = new FormActionResponse();
                // Returns the incoming parameters. The `as` cast yields null when they are not an
                // ExpandoObject.
                formActionresponse.Obj = parameters as ExpandoObject;
                // PkValue comes from the provider object's default key, not from the rule id
                // loaded above.
                formActionresponse.PkValue = defaultPKValue;
                var response2 = ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formActionresponse);
                return response2;
            }
        }

        /// <summary>
        /// A new single-entry list is built on every get, so callers may change it without
        /// affecting later calls.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get { return new List<UniqueKey> { Galmelio.Transact.Actions.LedgerPostingRule }; }
        }
    }



}
