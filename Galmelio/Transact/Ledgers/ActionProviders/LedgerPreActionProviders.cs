/*
 * Prepares a posted ledger record before it is inserted by editing its field dictionary in place.
 * Blank numeric fields are set to 0, and an existing ledger gets its opening-balance journal id,
 * code and previous group copied from the ledgers table. Opening-balance direction text is mapped
 * to an id. A series code is generated when the code is empty or "0". When no series id is posted,
 * the series is found through the ledger group's ledger type and the installed ledgers app.
 */
namespace Galmelio.Transact.Ledgers.ActionProviders
{
    using Galmelio.Transact.Accounting.Infos;
    using Galmelio.Transact.Accounting.Managers;
    using Unibase.Data.Expressions;
    using Unibase.Dependency;
    using Unibase.Platform.Apps.Managers;
    using Unibase.Platform.Data;
    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Keys;
    using static Unibase.Platform.Constants.ActionTypes;
    using Unibase.Platform.Series.Managers;
    using Unibase.Platform.Series.Requests;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class LedgerPreActionProviders : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Ledgers.LedgerPreActionProviders";

        public string FormActionName => "Ledger Pre Action Provider";

        public string Description => "Ledger Pre Action Provider";

        public UniqueKey UniqueId => Actions.LedgerPreAction;

        /// <summary>
        /// Registers the provider for the pre-insert stage, so the edits below reach the record
        /// before it is saved.
        /// </summary>
        public int ActionType => (int)OnPreActions.OnPreInsert;

        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.LedgerPreAction };

        /// <summary>
        /// Returns a success response carrying the edited dictionary and the default primary key
        /// value. The only failure path is a series code generation failure, which returns an error
        /// response instead.
        /// </summary>
        public new async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var id = providerObject.IdValue;
            var requestObject = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            // obj refers to the same object as the request object, so every write through obj
            // changes the record that is returned at the end.
            IDictionary<string, dynamic> obj = requestObject;
            var selectRequest = SelectRequest.FromRequest(request);

            if (obj != null)
            {
                var appManager = DependencyConfig.Resolve<IAppManager>();
                var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                // seriesId and code are dynamic: seriesId holds either a long or the series
                // manager's SeriesId, and code later holds the whole generation response rather
                // than a string.
                dynamic seriesId = 0;
                dynamic code = "";

                // Each of these four fields, when present and null or empty text, becomes 0 so
                // that later numeric handling sees a number. Absent keys stay absent, and
                // whitespace such as " " is not treated as empty.
                if (obj.ContainsKey("applytypeid") && (obj["applytypeid"] == null || Convert.ChangeType(obj["applytypeid"].ToString(), Type.GetType("System.String")) == ""))
                    obj["applytypeid"] = 0;

                if (obj.ContainsKey("appliedwholetypeid") && (obj["appliedwholetypeid"] == null || Convert.ChangeType(obj["appliedwholetypeid"].ToString(), Type.GetType("System.String")) == ""))
                        obj["appliedwholetypeid"] = 0;

                if (obj.ContainsKey("defaultpercent") && (obj["defaultpercent"] == null || Convert.ChangeType(obj["defaultpercent"].ToString(), Type.GetType("System.String")) == ""))
                    obj["defaultpercent"] = 0;

                if (obj.ContainsKey("defaultvalue") && (obj["defaultvalue"] == null || Convert.ChangeType(obj["defaultvalue"].ToString(), Type.GetType("System.String")) == ""))
                    obj["defaultvalue"] = 0;

                if (obj.ContainsKey("ledgerid"))
                {
                    // The value must be numeric text; a non-numeric value makes Convert.ToInt64
                    // throw a FormatException.
                    var ledgerid = Convert.ToInt64(obj["ledgerid"].ToString());

                    // A non-zero ledgerid means the record matches an existing ledger row, whose
                    // stored values are read back below.
                    if (ledgerid != 0)
                    {
                        var query = new Unibase.Data.Sql.Select()
                            .Columns(new string[] { "objournalid", "ledgergroupid", "code" })
                            .From(new string[] { "galmeliotransact_ledgers" })
                            .Where("ledgerid", ledgerid);

                        // The parameter name matches the placeholder that the Where clause is
                        // expected to bind for ledgerid.
                        List<Unibase.Data.Parameter> ldgParamList = new List<Unibase.Data.Parameter>();
                        ldgParamList.Add(new Unibase.Data.Parameter("@ledgerid", ledgerid));

                        var objLedger = await GetDataTableAsync(selectRequest, query, ldgParamList);
                        // Only the first row is used; if no row matches, nothing is copied and the
                        // code step relies on whatever code was posted.
                        if (objLedger != null && objLedger.Rows.Count != 0)
                        {
                            obj["objournalid"] = Convert.ToInt64(objLedger.Rows[0]["objournalid"].ToString());
                            obj["code"] = objLedger.Rows[0]["code"].ToString();
                            if (obj.ContainsKey("obaction"))
                            {
                                // For an existing ledger, "Cr" maps to 1 and any other text,
                                // including "Dr" or an empty string, maps to 2.
                                if (obj["obaction"].ToString() == "Cr")
                                {
                                    obj["obactionid"] = 1;
                                }
                                else { obj["obactionid"] = 2; }
                            }
                            // The stored group is kept as oldledgergroupid so that later steps can
                            // see which group the ledger belonged to before the edit.
                            obj["oldledgergroupid"] = Convert.ToInt64(objLedger.Rows[0]["ledgergroupid"].ToString());
                            Int64 oldgroupid = Convert.ToInt64(objLedger.Rows[0]["ledgergroupid"].ToString());
                            // The posted ledgergroupid must be present and numeric here. For
                            // example, with a stored group of 5 and a posted group of 7, the code
                            // becomes "0", which the series step below treats as missing and
                            // regenerates.
                            Int64 newgroupid = Convert.ChangeType(obj["ledgergroupid"].ToString(), typeof(long));
                            if (oldgroupid != newgroupid)
                            {
                                //ledger group changed, so need to generate code afresh
                                obj["code"] = "0";

                            }
                        }
                        objLedger = null;
                    }
                    else if (obj.ContainsKey("obaction"))
                    {
                        // For a new ledger, only "Cr" (1) and "Dr" (2) set obactionid; any other
                        // text leaves it unset.
                        if (obj["obaction"].ToString() == "Cr")
                        {
                            obj["obactionid"] = 1;
                        }
                        else if (obj["obaction"].ToString() == "Dr")
                        {
                            obj["obactionid"] = 2;
                        }
                    }
                }

                if (obj.ContainsKey("seriesid"))
                {
                    seriesId = Convert.ToInt64(obj["seriesid"].ToString());
                    // A series id of 0 triggers a lookup through the ledger group, but only when
                    // ledgertypeid is present and 0 and the posted group is non-zero.
                    if(seriesId == 0)
                    {
                        if (obj.ContainsKey("ledgertypeid"))
                        {
                            var ledgerTypeId = Convert.ChangeType(obj["ledgertypeid"].ToString(), typeof(long));
                            var groupId = Convert.ChangeType(obj["ledgergroupid"].ToString(), typeof(long));

                            if (ledgerTypeId == 0 && groupId != 0)
                            {
                                // Each Exp.Eq assignment replaces the filter rather than adding to
                                // it. The resulting selectRequest is also passed to the app and
                                // series lookups that follow.
                                var filter = selectRequest.Filter();
                                var groupName = Convert.ChangeType(obj["ledgergroupid_groupname"].ToString(), typeof(string));
                                if (!string.IsNullOrEmpty(groupName) && groupName != "0")
                                    filter = Exp.Eq(LedgerGroup.Property.GroupName.ToString(), groupName);
                                if (groupId != 0)
                                    filter = Exp.Eq(LedgerGroup.Property.LedgerGroupId.ToString(), Convert.ToInt64(groupId));
                                selectRequest.Filter(filter);

                                var getResponse = await GetSingleAsync<LedgerGroup>(selectRequest);
                                if (getResponse.Result != null)
                                {
                                    ledgerTypeId = getResponse.Result.LedgerTypeId;
                                    // The series is tied to the installed ledgers app, so its key
                                    // id is needed to find the series by the group's
                                    // LedgerTypeName.
                                    var app = await appManager.GetInstalledAppAsync(selectRequest, "Galmelio_Extension_Transact_Ledgers_App_Ledgers");
                                    if (app.Result != null)
                                    {
                                        var installedAppId = app.Result.InstalledAppId;
                                        var appKeyId = app.Result.AppKeyId;

                                        var series = await seriesManager.GetSeriesAsync(selectRequest, appKeyId, getResponse.Result.LedgerTypeName);
                                        if (series.Result != null)
                                        {
                                            seriesId = series.Result.SeriesId;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // A positive seriesId comes either from the posted seriesid or from the group
                    // lookup; in any other case the code is left as it is.
                    if (seriesId > 0)
                    {
                        if (obj.ContainsKey("code"))
                        {
                            var existingCode = Convert.ChangeType(obj["code"].ToString(), typeof(string));
                            // A code is generated only when the code is empty or "0". "0" is also
                            // the marker set above when the ledger moves to a different group.
                            if (string.IsNullOrEmpty(existingCode) || existingCode == "0")
                            {
                                var generateSeries = new GenerateSeries();
                                generateSeries.SeriesId = seriesId;
                                // The local current time is used as the transaction date for the
                                // generated code.
                                generateSeries.TransactionDate = System.DateTime.Now;
                                generateSeries.TableName = "galmeliotransact_ledgers";
                                generateSeries.SeriesColumnName = "code";
                                code = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                                // A failed generation stops processing and returns status "417"
                                // with the series manager's message. Fields already edited in obj
                                // are not restored.
                                if (code.Status == ResponseStatus.Failure)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", code.Message);
                                }
                                obj["code"] = code.Result.SeriesCode;
                            }
                        }
                    }
                }
                
            }

            // The as cast yields null when the request object is not an ExpandoObject, so Obj is
            // null in that case and also when no request object was given.
            var fao = new FormActionResponse { Obj = obj as System.Dynamic.ExpandoObject, PkValue = defaultPKValue };
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess",fao);
        }

    }
}
