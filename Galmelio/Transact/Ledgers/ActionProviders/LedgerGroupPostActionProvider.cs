/*
 * Runs as the post-save step for a ledger group form, inside a transaction begun on the request.
 * It reads the saved group's values from the request's document parameters and, when the ledger
 * type is zero, takes the parent group's type instead. It then rewrites the group's rows in
 * galmeliotransact_balancesheetgroups for each report type that its flags select. A group without
 * a series gets the installed app's first series, a generated code and its ledger type written
 * back. When the parent group has changed, the parent rows of the group's ledgers in
 * galmeliotransact_ledgerparents are rebuilt.
 */
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;

namespace Galmelio.Transact.Ledgers.ActionProviders
{
    public partial class LedgerGroupPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        public string ControllerClass { get { return "Galmelio.Transact.Providers.ActionProviders.Ledgers.LedgerGroupPostActionProvider"; } }
        public string FormActionName { get { return "Ledger Group Post Action Provider"; } }
        public string Description { get { return "Ledger Group Post Action Provider"; } }

        public UniqueKey UniqueId { get { return Actions.LedgerGroupPostActionProvider; } }

        /// <summary>
        /// Marks this provider as a post-operation form action, which is how the form pipeline
        /// classifies it.
        /// </summary>
        public int ActionType { get { return (int)FormActionType.PostOperation; } }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var idValue = providerObject.IdValue;
            var requestObj = providerObject.RequestObject;
            var docParams = providerObject.DocParametersList;
            var pkValue = providerObject.DefaultPKValue;
            // Commit and rollback below run only when StartedLocal is set, so an enclosing
            // transaction is left to whoever began it.
            using var trans = await request.BeginTransactionAsync();

            IDictionary<string, dynamic> requestData = requestObj;
            var reqQuery = SelectRequest.FromRequest(request);
            // The RequestObj entry holds the submitted form values; its ledgergroupid becomes
            // balancesheetid, the filter for the report-group deletes below, and a missing key
            // throws.
            IDictionary<string, dynamic> objectEntity = (ExpandoObject)requestData["RequestObj"];
            long balancesheetid = Convert.ToInt64(objectEntity["ledgergroupid"].ToString());

            var ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
            var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
            List<DocParameter> docParam = requestData["DocParameters"];
            // Find returns null when no parameter set has this DocType, and the groupname read on
            // the next lines would then throw.
            var currentdoc = docParam.Find(x => x.DocType == "galmeliotransact_ledgergroups");
            object parameters = "";
            string id = "";
            dynamic ledgerGroupid = 0;
            dynamic pk_Value = 0;
            dynamic installedappid = 0;
            string groupname = string.Empty;
            groupname = (currentdoc.Parameters as IDictionary<string, object>)["groupname"].ToString();
            long parentlegerId = 0;
            dynamic seriesid = 0;
            string primaryKey = "";
            dynamic columns = new Dictionary<string, object>();
            parameters = currentdoc.Parameters as IDictionary<string, object>;
            primaryKey = currentdoc.PrimaryKeyColumn;
            id = (currentdoc.Parameters as IDictionary<string, object>)["ledgergroupid"].ToString();
            // Converts the raw id to the CLR type named by Pk_DatatypeUniqueKey so the later
            // primary-key filter compares like types; an unknown type name makes Type.GetType
            // return null and ChangeType throw.
            pk_Value = Convert.ChangeType(id, Type.GetType(currentdoc.Pk_DatatypeUniqueKey));

            // Each value goes through ToString then Convert.ToInt64, so a missing key throws
            // KeyNotFoundException and text such as "12" becomes 12.
            seriesid = Convert.ToInt64((currentdoc.Parameters as IDictionary<string, object>)["seriesid"].ToString());
            dynamic entityId = Convert.ToInt64((currentdoc.Parameters as IDictionary<string, object>)["__Id"].ToString());
            installedappid = Convert.ToInt64((currentdoc.Parameters as IDictionary<string, object>)["installedappid"].ToString());
            dynamic ledgertypevalue = Convert.ToInt64((currentdoc.Parameters as IDictionary<string, object>)["ledgertypeid"].ToString());
            parentlegerId = Convert.ToInt64((currentdoc.Parameters as IDictionary<string, object>)["parentid"].ToString());

            // Same converted id as pk_Value; it is used as ParentId for new ledger parent rows and
            // to find this group in the group list.
            ledgerGroupid = Convert.ChangeType(id, Type.GetType(currentdoc.Pk_DatatypeUniqueKey));
            // Convert.ToBoolean on a string accepts "True" or "false" in any case, while "1" or ""
            // throws FormatException.
            dynamic isblsheeet = Convert.ToBoolean((currentdoc.Parameters as IDictionary<string, object>)["isbalancesheet"].ToString());
            dynamic istrialbalance = Convert.ToBoolean((currentdoc.Parameters as IDictionary<string, object>)["istrialbalance"].ToString());
            dynamic isprofit = Convert.ToBoolean((currentdoc.Parameters as IDictionary<string, object>)["isprofitandloss"].ToString());

            object status_id = 0;
            // A single request object is reused for every report-group save below; only
            // ReportTypeId is changed between saves.
            dynamic request_obj = new System.Dynamic.ExpandoObject();

            request_obj.statusid = 1;
            request_obj.ledgertypeid = ledgertypevalue;
            request_obj.ledgergroupid = ledgerGroupid;

            var result = new ActionResponse();

            // A group saved with ledger type 0 inherits the type of its parent: the query is
            // filtered on the parent's id, and the value is kept at 0 if no parent is found.
            if (ledgertypevalue == 0)
            {
                var exp = Exp.Eq(Galmelio.Transact.Accounting.Infos.LedgerGroup.Property.LedgerGroupId.ToString(), parentlegerId);
                reqQuery.Filter(exp);
                var parentGroup = await GetSingleAsync<Galmelio.Transact.Accounting.Infos.LedgerGroup>(reqQuery);
                if (parentGroup.Result != null)
                {
                    ledgertypevalue = parentGroup.Result.LedgerTypeId;
                }
            }

            // On an edit (nonzero __Id and group id), old report rows are removed before
            // re-insertion so a resave does not duplicate them.
            if (entityId != 0 && balancesheetid != 0)
            {
                // This condition matches the report type 1 save below. For example, isbalancesheet
                // true with ledger type 2 deletes and then re-adds the type 1 row.
                if (isblsheeet == true && (ledgertypevalue == 1 || ledgertypevalue == 2 || ledgertypevalue == 5))
                {
                    string deleteQuery = "DELETE FROM galmeliotransact_balancesheetgroups  WHERE LedgerGroupid = " + balancesheetid + " and reporttypeid=" + 1;
                    var deleteParams = new List<Parameter>();
                    var connection = base.GetConnectionAsync(request);
                    await _dbContext.ExecuteAsync(connection, deleteQuery, InstructionType.Text, deleteParams);
                }
                // Any nonzero ledger type qualifies here, matching the report type 2 save below.
                if (istrialbalance == true && ledgertypevalue != 0)
                {
                    string deleteQuery = "DELETE FROM galmeliotransact_balancesheetgroups  WHERE LedgerGroupid = " + balancesheetid + " and reporttypeid=" + 2;
                    var deleteParams = new List<Parameter>();
                    var connection = base.GetConnectionAsync(request);
                    await _dbContext.ExecuteAsync(connection, deleteQuery, InstructionType.Text, deleteParams);
                }
                // The second branch also clears type 3 rows when isprofitandloss is false. For
                // example, an edited group with __Id 7 and the flag off loses its type 3 row, and
                // nothing re-adds it at the save below.
                if ((isprofit == true && (ledgertypevalue == 3 || ledgertypevalue == 4)) || (isprofit == false && entityId != 0))
                {
                    string deleteQuery = "DELETE FROM galmeliotransact_balancesheetgroups  WHERE LedgerGroupid = " + balancesheetid + " and reporttypeid=" + 3;
                    var deleteParams = new List<Parameter>();
                    var connection = base.GetConnectionAsync(request);
                    await _dbContext.ExecuteAsync(connection, deleteQuery, InstructionType.Text, deleteParams);
                }
            }

            // Report type 1 is saved for ledger types 1, 2 or 5 when the balance sheet flag is
            // set; an error rolls back a local transaction and returns code 417.
            if (isblsheeet == true && (ledgertypevalue == 1 || ledgertypevalue == 2 || ledgertypevalue == 5))
            {
                request_obj.ReportTypeId = 1;
                result = await ledgerManager.SaveBalanceSheetGroupIndexAsync(request, request_obj);
                if (result.Status == ResponseStatus.Error)
                {
                    if (trans.StartedLocal)
                        await request.RollbackTransactionAsync();
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Balance Sheet Not saved sucessfully");
                }
            }

            // Report type 2 is saved for every group with a known ledger type once the trial
            // balance flag is set.
            if (istrialbalance == true && ledgertypevalue != 0)
            {
                request_obj.ReportTypeId = 2;
                result = await ledgerManager.SaveBalanceSheetGroupIndexAsync(request, request_obj);
                if (result.Status == ResponseStatus.Error)
                {
                    if (trans.StartedLocal)
                        await request.RollbackTransactionAsync();
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Balance Sheet Not saved sucessfully");
                }
            }

            // Report type 3 is saved only for ledger types 3 or 4 with the profit and loss flag
            // set.
            if (isprofit == true && (ledgertypevalue == 3 || ledgertypevalue == 4))
            {
                request_obj.ReportTypeId = 3;
                result = await ledgerManager.SaveBalanceSheetGroupIndexAsync(request, request_obj);
                if (result.Status == ResponseStatus.Error)
                {
                    if (trans.StartedLocal)
                        await request.RollbackTransactionAsync();
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Balance Sheet Not saved sucessfully");
                }
            }

            // A seriesid of 0 means the group has no series code yet. The random code is replaced
            // by the generated one and is not written when the lookup returns no result.
            if (seriesid == 0)
            {
                string code = RandomString(10);
                var seriesResult = await seriesManager.GetSeriesByInstallAppIdAsync(reqQuery, installedappid);
                if (seriesResult.Result != null)
                {
                    // Takes the first series returned for the installed app; an empty list throws
                    // here.
                    seriesid = seriesResult.Result[0].SeriesId;
                    var generateSeries = new GenerateSeries();
                    generateSeries.SeriesId = seriesid;
                    generateSeries.TransactionDate = DateTime.Now;
                    generateSeries.TableName = "galmeliotransact_ledgergroups";
                    generateSeries.SeriesColumnName = "code";
                    // The generated code is drawn for the code column of the ledger groups table
                    // under the chosen series and dated now. A failure returns the series
                    // manager's own message.
                    var seriesResponse = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                    if (seriesResponse.Status == ResponseStatus.Error)
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", seriesResponse.Message);

                    code = seriesResponse.Result.SeriesCode;
                    // Writes seriesid, the new code and the ledger type back to the group row
                    // whose primary key equals pk_Value. The ledger type is the parent's when it
                    // was inherited above.
                    var update = new Update(currentdoc.DocType);
                    columns.Add("seriesid", seriesid);
                    columns.Add("code", code);
                    columns.Add("ledgertypeid", Convert.ToInt64(ledgertypevalue));
                    update.Values(columns).Where(Exp.Eq(primaryKey, pk_Value));
                    var updateResult = await _repository.ExecuteAsync(request, update);
                    if (updateResult.Status == ResponseStatus.Error)
                    {
                        if (trans.StartedLocal)
                            await request.RollbackTransactionAsync();
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "LedgerGroup not updated sucessfully");
                    }
                }
            }

            long curentLedgerparentid = 0;
            // Reparenting runs only when the request carries a nonzero oldledgergroupid that
            // differs from the new parentid. For example, old 12 and new 15 rebuild the parent
            // rows, while old 15 and new 15 skip this block.
            if (objectEntity.ContainsKey("oldledgergroupid"))
            {
                curentLedgerparentid = Convert.ToInt64(objectEntity["oldledgergroupid"].ToString());

                if (curentLedgerparentid != 0 && parentlegerId != curentLedgerparentid)
                {
                    // The new parent's GroupName is later written as ledgername on each ledger's
                    // parent row for that parent.
                    var ledgergroup = await ledgerManager.GetLedgerGroupAsync(reqQuery, parentlegerId);
                    string parentledgername = ledgergroup.Result.GroupName;
                    var ledgergrouplist = await ledgerManager.GetLedgerGroupsAsync(reqQuery);
                    var ledgerlist = await ledgerManager.GetLedgersAsync(reqQuery);
                    // Narrows the full group list to entries whose id equals the edited group. The
                    // ledgers of each match are then visited.
                    var groupledger = ((SelectResponse<List<Galmelio.Transact.Accounting.Infos.LedgerGroup>>)ledgergrouplist).Result.Where(a => a.LedgerGroupId == ledgerGroupid);
                    if (groupledger.Count() > 0)
                    {
                        foreach (var item in groupledger)
                        {
                            var currentGroupId = item.LedgerGroupId;
                            var ledgerdetails = ((SelectResponse<List<Galmelio.Transact.Accounting.Infos.Ledger>>)ledgerlist).Result.Where(x => x.LedgerGroupId == currentGroupId);
                            foreach (var ledgerData in ledgerdetails)
                            {
                                // delete already data save
                                string deleteQuery1 = "DELETE FROM galmeliotransact_ledgerparents " +
                                                            " WHERE ledgerid in(" + ledgerData.LedgerId + ") ";
                                // All parent rows of the ledger are removed first, so the rows
                                // written below replace rather than add to the old chain.
                                var connection = base.GetConnectionAsync(request);
                                var deleteParams = new List<Parameter>();
                                await _dbContext.ExecuteAsync(connection, deleteQuery1, InstructionType.Text, deleteParams);

                                // Seeds the recursive rebuild with the ledger as its own parent;
                                // the group's primary key value is passed alongside it.
                                dynamic request_obj1 = new System.Dynamic.ExpandoObject();
                                request_obj1.statusid = 1;
                                request_obj1.LedgerparentId = 0;
                                request_obj1.ParentId = ledgerData.LedgerId;
                                request_obj1.LedgerId = ledgerData.LedgerId;
                                request_obj1.__Id = 0;
                                request_obj1.LedgerName = ledgerData.LedgerName;

                                var recursiveResult = await ledgerManager.RecursiveLedgerParentsAsync(request, request_obj1, pk_Value);

                                // Adds a row linking the ledger to the edited group itself,
                                // labelled with the group's name.
                                var ledgerParent = new LedgerParentEntity
                                {
                                    LedgerparentId = 0,
                                    ParentId = ledgerGroupid,
                                    LedgerId = ledgerData.LedgerId,
                                    LedgerName = groupname,
                                    __Id = 0,
                                    __IsNewEntity = true,
                                };
                                var saveResult = await _repository.SaveAsync<LedgerParentEntity>(request, ledgerParent);

                                // Renames the row for the new parent and this ledger to the
                                // parent's group name. Single quotes are doubled so that a name
                                // like Cash 'A' becomes Cash ''A'' inside the literal.
                                string updateQuery1 = "update galmeliotransact_ledgerparents set ledgername='" + parentledgername?.Replace("'", "''") + "' where parentid= " + parentlegerId + " and ledgerid= " + ledgerData.LedgerId;
                                var updateConnection = base.GetConnectionAsync(request);
                                var updateParams = new List<Parameter>();
                                await _dbContext.ExecuteAsync(connection, updateQuery1, InstructionType.Text, updateParams);
                            }
                        }
                    }
                }
            }

            // The response returns the request data unchanged with the provider object's default
            // primary key, and the transaction is committed just before.
            var requestdata = new FormActionResponse();
            requestdata.Obj = (object)requestData as ExpandoObject;
            requestdata.PkValue = pkValue;

            if (trans.StartedLocal)
                await request.CommitTransactionAsync();
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", requestdata);
        }


        /// <summary>
        /// The provider applies only under its own action key.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> { Actions.LedgerGroupPostActionProvider }; // Specfic to App
            }
        }
        /// <summary>
        /// One shared generator serves all calls; RandomString picks each of length characters from
        /// 26 uppercase letters and 10 digits, so a length of 10 gives a 10-character code such as
        /// 7QK2M0ZB1D.
        /// </summary>
        private static Random random = new Random();
        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            return new string(Enumerable.Repeat(chars, length)
              .Select(s => s[random.Next(s.Length)]).ToArray());
        }
    }
}
