/*
 * Handles a city form submission. When the submitted record has a positive id, it reads
 * installed-app metadata that names the tables and keys to use, loads the reference city row and
 * its counter, and gets a generated city code and a second code from the common manager. It then
 * writes the derived values back into the request object before merging listing rows. The public
 * ExecuteAsync unpacks the provider object and hands off to the private overload. Most steps read
 * Rows[0] of an earlier query, so an empty result throws and comes back as a "417" error response.
 */
using Galmelio.CRM.Accounts.Actions.JSONToAnother;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Helpers.JsonHelper;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Security.Principal;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    /// <summary>
    /// Works as a form action provider. AppliedApps returns the same key as UniqueId.
    /// </summary>
    public class CityPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get { return "Galmelio.CRM.Providers.ActionProviders.CityPreActionProvider,Galmelio.CRM.Contacts"; } }
        public string FormActionName { get { return "CityActionprovider"; } }
        public string Description { get { return "City ActionProvider"; } }
        public UniqueKey UniqueId { get { return Actions.CityActionprovider; } }
        public int ActionType { get { return 1; } }

        /// <summary>
        /// Does work only when obj is non-null and IdValue converts to a long above zero. Otherwise
        /// obj comes back unchanged, wrapped with docParametersList. defaultPKValue is the key used
        /// to find the reference city row and its M-table rows.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            if (obj != null)
            {
                // expando is the same object as obj, viewed as a dictionary. It is passed to the
                // merge at the end of the try, so the merge sees every key set on obj before it.
                var expando = obj as IDictionary<string, object>;
                // A zero or negative id skips all lookups and the merge, and the response still
                // returns obj as it came in.
                if (IdValue.ToLong() > 0)
                {
                    try
                    {
                        var Id = IdValue.ToLong();
                        // _TntConn is passed to the manager calls, and _TntCtx, built from it,
                        // runs the raw Select queries. The two parent-app lookups below instead
                        // build a new TenantConnection from the context's connection string.
                        var _TntConn = SelectRequest.TenantConnectionInfo(request.TenantId);
                        var UserMgr = IoC.Resolve<IUserManager>();
                        Unibase.Data.IDbContext _TntCtx = DataHelper.GetCurrentDbContext(_TntConn);
                        var _Icm = IoC.Resolve<ICommonManager>();
                        // Finds the connected tenant row matching either the session tenant id or
                        // the request user name as email, combined with OR. Its TENANT_NAME is
                        // read only in the InstalledAppKeyName branch.
                        var _Connected = await UserMgr.FindConnectedTenantAsync(_TntConn, new SelectRequest
                        {
                            Filter = new Criteria(new Filter(Fields.Id, request.Session.TenantId),
                        new Criteria(new Filter(Fields.Email, request.UserName), LogType.Or, CompareType.Equal), LogType.Or, CompareType.Equal)
                        });
                        var _App = IoC.Resolve<IAppManager>();
                        // Fetches at most one row for the requesting installed app. Its P_, M_, T_
                        // and C_TABLENAME, DOC_META_KEY, LABEL and UNIQUE_ID columns supply every
                        // table name and key used later.
                        var _RefIdApp = await _App.FindInstalledAppAsync(_TntConn, new SelectRequest
                        {
                            Filter = new Filter(Fields.Id, request.InstalledAppId),
                            Take = 1,
                            Skip = 0
                        });
                        // This looks up the installed app whose PARENT_APP_UNIQUE_ID matches the
                        // fixed key. The next query reads Rows[0] of this result. If no such app
                        // is installed it falls back to the requesting installed app.
                        var _Apps = await _App.FindInstalledAppAsync(new TenantConnection(_TntCtx.ConnectionInfo.ConnectionString), new SelectRequest
                        {
                            Filter = new Filter("PARENT_APP_UNIQUE_ID", Actions.adb1b3324f07437b875feaac6d34a77c),
                            Take = 1,
                            Skip = 0
                        });

                        // Re-reads, by ID, either the app found by the parent key or the
                        // requesting app, and keeps at most one row.
                        var Apps = await _App.FindInstalledAppAsync(new TenantConnection(_TntCtx.ConnectionInfo.ConnectionString), new SelectRequest
                        {
                            Filter = new Filter("ID", _Apps.Result.Rows.Count > 0 ? _Apps.Result.Rows[0]["ID"] : request.InstalledAppId),
                            Take = 1,
                            Skip = 0
                        });

                        // The scope for the duplicate check starts as the requesting app's id. It
                        // is replaced by the Id from Apps when that query returned a row.
                        Exp _AppWhr = new Filter(Fields.Id, request.InstalledAppId);
                        // If the requesting app row is missing, every lookup and write below is
                        // skipped, but the merge after this block still runs.
                        if (_RefIdApp.Result.Rows.Count > 0)
                        {
                            if (Apps.Result.Rows.Count != 0)
                            {
                                _AppWhr = new Filter(Fields.Id, Apps.Result.Rows[0]["Id"]);
                            }
                            // Reads the P-table row whose Id equals defaultPKValue. This row
                            // supplies T_PROVINCE_ID, T_COUNTRY_ID, LABEL, PARENT_CODE and the Ref
                            // field used below. If no row is found, the Rows[0] reads throw and
                            // the call ends as an error.
                            Select _Sql3 = Select.From(Select.Table(_RefIdApp.Result.Rows[0]["P_TABLENAME"].ToString()).AsSelectOnly()).Where(new Filter(Fields.Id, defaultPKValue));
                            var _RefCity = await _TntCtx.ExecuteTableAsync(_Sql3.Query);
                            // Reads the M-table rows whose P_CITY_ID equals defaultPKValue. Only
                            // the first row's COUNT is used.
                            Select _Sql = Select.From(Select.Table(_RefIdApp.Result.Rows[0]["M_TABLENAME"].ToString()).AsSelectOnly()).Where(new Filter("P_CITY_ID", defaultPKValue));
                            var _City = await _TntCtx.ExecuteTableAsync(_Sql.Query);
                            // The search filter carries the province and country ids of the
                            // reference row, and both GetCode calls use it.
                            CitySearch citySearch = new CitySearch(Convert.ToInt64(_RefCity.Rows[0]["T_PROVINCE_ID"]), Convert.ToInt64(_RefCity.Rows[0]["T_COUNTRY_ID"]));
                            // The sequence counter is the COUNT read from the first M-table row
                            // plus one, so a count of 4 gives a counter of 5. A missing first row
                            // or a null COUNT throws here, and the catch below answers it as an
                            // error.
                            int _Count = (int)Convert.ToInt64(_City.Rows[0]["COUNT"]) + 1;
                            // Generates the city code from the app's DOC_META_KEY with the counter
                            // passed as SequenceCounter. This code is reused as ACCOUNT_CODE,
                            // __FN__, the row CODE and the last segment of the category path.
                            var _CityCode = await _Icm.GetCode(_TntConn, new CodeRequest
                            {
                                Filter = citySearch,
                                TenantId = request.TenantId,
                                DateTime = request.DateTime,
                                TimeZoneOffset = request.TimeZoneOffset,
                                DocMetaKey = _RefIdApp.Result.Rows[0]["DOC_META_KEY"].ToString(),
                                DataModel = new
                                {
                                    SequenceCounter = _Count
                                }
                            });
                            // Looks for M-table rows in the app scope with the same country id as
                            // DOC_CATEGORY_PATH_ID and the same LABEL. Any match skips every write
                            // to obj below, though the merge still runs.
                            Select _Sqll = Select.From(Select.Table(_RefIdApp.Result.Rows[0]["M_TABLENAME"].ToString()).AsSelectOnly())
                      .Where(_AppWhr.And(Filter.Create("DOC_CATEGORY_PATH_ID", _RefCity.Rows[0]["T_COUNTRY_ID"].ToString())
                      .And(Filter.Create("LABEL", _RefCity.Rows[0]["LABEL"].ToString()))));
                            var _Duplicate = await _TntCtx.ExecuteTableAsync(_Sqll.Query);
                            if (_Duplicate.Rows.Count == 0)
                            {
                                // Asks for a second code under the CityInList meta key, with the
                                // city label as the data model. Its value is compared with "0"
                                // further down and stored as the row's Code.
                                var _Existing = await _Icm.GetCode(_TntConn, new CodeRequest
                                {
                                    Filter = citySearch,
                                    DocMetaKey = Actions.CityInList.ToString(),
                                    TenantId = request.TenantId,
                                    DateTime = request.DateTime,
                                    TimeZoneOffset = request.TimeZoneOffset,
                                    DataModel = _RefCity.Rows[0]["LABEL"].ToString(),
                                });

                                // Builds a six-slot array. Slot 5 starts as an empty string and is
                                // replaced in Expand by the generated row.
                                Json<object[]> json = new Json<object[]>(element =>
                                {
                                    element[0] = Actions.CityIn.Any();
                                    element[1] = _CityCode;
                                    element[2] = request.DateTime.ToString();
                                    element[3] = request.DateTime.ToString();
                                    element[4] = new object();
                                    element[5] = "";
                                });
                                var _Params = json;
                                // Expand fills slot 5 with the row built below, names the request,
                                // and marks REQUEST_DATETIME and REQUEST_DOCUMENT_DATETIME as
                                // date-time columns. The result is then read as a dictionary
                                // value.
                                ExpandoObject _Rows = _Params.Expand(element =>
                                {
                                    element[5] = new Json<Row>(Row =>
                                    {
                                        Row[Fields.Label] = _RefCity.Rows[0]["LABEL"].ToString();
                                        Row[Fields.Ref] = Actions.CityInList.ToString();
                                        Row[Fields.Code] = _Existing;
                                        // Merges the P-table row's columns into the row. The
                                        // assignments after this line run on the merged row, so
                                        // CODE and both dates come from this method and not from
                                        // the reference row.
                                        Row = new DataMapper().Merge(Row, _RefCity.Rows[0].ToDictionary()).Merged;
                                        Row["CODE"] = _CityCode;
                                        // DATE_CREATED and DATE_MODIFIED take the server's local
                                        // time, not request.DateTime.
                                        Row["DATE_CREATED"] = DateTime.Now;
                                        Row["DATE_MODIFIED"] = DateTime.Now;
                                        Row[Galmelio.CRM.Accounts.Providers.Fields.F_Country] = _RefCity.Rows[0].ToJson<object>()[Fields.Ref];
                                        Row[Galmelio.CRM.Accounts.Providers.Fields.F_Province] = _RefCity.Rows[0].ToJson<object>()["PARENT_CODE"];
                                        // The path runs CRM/StaticRows/Country/EditMode/Provider,
                                        // then PARENT_CODE, then Provider again, then PARENT_CODE
                                        // again, then Provider and the city code. For example,
                                        // parent code P1 and city code C9 end in
                                        // .../Provider/P1/Provider/P1/Provider/C9.
                                        Row.Ref[Fields.DocCategoryPath] = $"/{Actions.CRM}/{Actions.StaticRows}/{Actions.Country}/{Actions.EditMode}/{Actions.Provider}/{_RefCity.Rows[0].ToJson<object>()["PARENT_CODE"]}/{Actions.Provider}/{_RefCity.Rows[0].ToJson<object>()["PARENT_CODE"]}/{Actions.Provider}/{_CityCode}";
                                        Galmelio.CRM.Accounts.Actions.JSONToAnother.Element element1 = ElementHelper.ToElement(_CityCode);
                                        Galmelio.CRM.Accounts.Actions.JSONToAnother.Element element2 = ElementHelper.ToElement(Actions.CRM);
                                        Galmelio.CRM.Accounts.Actions.JSONToAnother.Element element3 = ElementHelper.ToElement(Actions.StaticRows);
                                        Galmelio.CRM.Accounts.Actions.JSONToAnother.Element element4 = ElementHelper.ToElement(Actions.Country);
                                        Galmelio.CRM.Accounts.Actions.JSONToAnother.Element element5 = ElementHelper.ToElement(Actions.EditMode);
                                        Galmelio.CRM.Accounts.Actions.JSONToAnother.Element element6 = ElementHelper.ToElement(Actions.Provider);
                                        Galmelio.CRM.Accounts.Actions.JSONToAnother.Element element7 = ElementHelper.ToElement(_RefCity.Rows[0].ToJson<object>()["PARENT_CODE"]);
                                        // Code holds the city code as an element, and RelativePath
                                        // repeats the path segments up to the second parent code,
                                        // leaving out the final Provider and the city code.
                                        Row.Code = element1;
                                        Row.RelativePath = (CombinedElement)new Galmelio.CRM.Accounts.Actions.JSONToAnother.Element[8]
                                        {
                  element2,
                  element3,
                  element4,
                  element5,
                  element6,
                  element7,
                  element6,
                  element7
                                        };
                                    }).Generate();
                                }, requestName: Actions.CityIn.Any(),
                                DatetimeColumns: new List<string>()
                                {
                    "REQUEST_DATETIME",
                    "REQUEST_DOCUMENT_DATETIME"
                                }).Value<Dictionary<string, object>>();
                                // record is the "Rows" entry of the entity collection. Its
                                // C_TABLENAME key is copied into obj below.
                                var entityColl = new EntityCollection(_Rows).CreateOptions(new EntityOptions() { DocTypeKey = null });
                                var record = entityColl["Rows"];
                                // Reads the T-table rows that share the city's PARENT_CODE. Only
                                // the first row is used, and only when _Existing is "0", where an
                                // empty result throws.
                                Select _Sql4 = Select.From(Select.Table(_RefIdApp.Result.Rows[0]["T_TABLENAME"].ToString()).AsSelectOnly())
                    .Where(new Filter("PARENT_CODE", _RefCity.Rows[0].ToJson<object>()["PARENT_CODE"]));
                                var _Connectse = await _TntCtx.ExecuteTableAsync(_Sql4.Query);
                                // The C-table entry, ACCOUNT_CODE and COUNTRY are set on obj only
                                // when the second code is the string "0".
                                if (_Existing == "0")
                                {
                                    obj.Set(new[]{
                                $"{_RefIdApp.Result.Rows[0]["C_TABLENAME"].ToString()}"
                            }, record[_RefIdApp.Result.Rows[0]["C_TABLENAME"].ToString()]);
                                    obj.Set(new[]{
                                "ACCOUNT_CODE"
                            }, _CityCode);
                                    obj.Set(new[]{
                                "COUNTRY"
                            }, _Connectse.Rows[0].ToString());
                                }
                                // This block depends only on InstalledAppKeyName being non-null,
                                // not on the "0" check above.
                                if (request.InstalledAppKeyName != null)
                                {
                                    // ToJson fills _NextCode through its out parameter. That value
                                    // keys the R: entry written below.
                                    long _NextCode = 0;
                                    string _DocumentTime = request.DateTime.ToString();
                                    string _Time = request.DateTime.ToString();
                                    string _Narrations = Convert.ToString(Actions.CityIn.Any());
                                    // ToJson combines a header with type, ref, code, time and zero
                                    // value and a detail row with label, references, path and
                                    // codes, then builds the province data from the two.
                                    var _ProvinceData = ToJson("{}", new Json<object>(element =>
                                    {
                                        element[Fields.Type] = Galmelio.CRM.Accounts.Providers.Fields.F_Province;
                                        element[Fields.Ref] = Actions.Province;
                                        element[Fields.Code] = _CityCode;
                                        element[Fields.Now] = _Time;
                                        element[Fields.Value] = 0;
                                    }), new Json<Row>(element =>
                                    {
                                        element[Fields.Label] = _RefCity.Rows[0]["LABEL"].ToString();
                                        element[Fields.Ref] = Actions.CityInList.ToString();
                                        element[Fields.Code] = _Existing;
                                        element[Galmelio.CRM.Accounts.Providers.Fields.F_Country] = _RefCity.Rows[0].ToJson<object>()[Fields.Ref];
                                        element[Galmelio.CRM.Accounts.Providers.Fields.F_Province] = _RefCity.Rows[0].ToJson<object>()["PARENT_CODE"];
                                        element.Ref[Fields.DocCategoryPath] = $"/{Actions.CRM}/{Actions.StaticRows}/{Actions.Country}/{Actions.EditMode}/{Actions.Provider}/{_RefCity.Rows[0].ToJson<object>()["PARENT_CODE"]}/{Actions.Provider}/{_RefCity.Rows[0].ToJson<object>()["PARENT_CODE"]}/{Actions.Provider}/{_CityCode}";
                                        element[Fields.DocReference] = _Existing;
                                        element[Fields.CreatedBy] = "";
                                        element[Fields.ModifiedBy] = "";
                                        element[Fields.Code] = _CityCode;
                                        element[Fields.Now] = _Time;
                                        element[Fields.Value] = 0;
                                    }), out _NextCode);
                                    // Wraps the province data in a row keyed by _NextCode, along
                                    // with the narration, city code and both times. The result is
                                    // stored on obj under the T-table name and "Col".
                                    var _RowCollection = new RowCollection(_Narrations, _CityCode, _DocumentTime, _Time, new RowAccess(), new Row(_NextCode, _ProvinceData));
                                    obj.Set(new[]{
                                $"{_RefIdApp.Result.Rows[0]["T_TABLENAME"].ToString()}",
                                "Col"
                            }, _RowCollection.ToExpando());
                                    // The key is "R:" followed by _NextCode, so a _NextCode of 7
                                    // gives "R:7". It holds I (province twice, 0.0 and the city
                                    // code), B (debit balance type and 0), DC, T and V.
                                    obj.Set(new[]{
                                $"{_RefIdApp.Result.Rows[0]["T_TABLENAME"].ToString()}",
                                $"R:{_NextCode}"
                            }, ToJson("{}", new Json<object>(element =>
                            {
                                List<List<object>> list0 = new List<List<object>>() { new List<object>() { Actions.Province, Actions.Province, 0.0, _CityCode } };
                                List<List<object>> list1 = new List<List<object>>() { new List<object>() { Actions.BalanceType.Debit, 0 } };
                                element["I"] = list0;
                                element["B"] = list1;
                                element["DC"] = _CityCode;
                                element["T"] = _Time;
                                element["V"] = 0;
                            })).ToExpando());
                                    // The double-underscore keys carry the tenant name, the
                                    // database name, the app label and unique id, the city code
                                    // and the C-table name for later steps. An empty _Connected
                                    // result throws here.
                                    obj.Set(new[]{
                                $"__TENANT__"
                            }, _Connected.Result.Rows[0]["TENANT_NAME"].ToString());
                                    obj.Set(new[]{
                                $"__SCHEMA__"
                            }, _TntCtx.ConnectionInfo.DataBaseName);
                                    obj.Set(new[]{
                                $"__APPLICATION__"
                            }, _RefIdApp.Result.Rows[0]["LABEL"].ToString());
                                    obj.Set(new[]{
                                $"__APP_KEY__"
                            }, _RefIdApp.Result.Rows[0]["UNIQUE_ID"].ToString());
                                    obj.Set(new[]{
                                $"__FN__"
                            }, _CityCode);
                                    // A new GUID is made on each run, so two submissions of the
                                    // same city get different __GOC__ values.
                                    obj.Set(new[]{
                                $"__GOC__"
                            }, Guid.NewGuid().ToString());
                                    obj.Set(new[]{
                                $"__TABLE_NAME__"
                            }, _RefIdApp.Result.Rows[0]["C_TABLENAME"].ToString());
                                }
                            }
                        }
                        // Runs for every positive id whose lookups did not throw, including when
                        // the app row was missing or a duplicate was found. The rows are merged
                        // under the "ACCOUNT_META_CITY_" prefix.
                        RequestSessionMerge.MergeListingViewRowsToAccountMETAHubInBatch(_TntCtx, _TntConn, request, expando, "ACCOUNT_META_CITY_", docParametersList);
                    }
                    catch (System.Exception ce)
                    {
                        // Any exception in the block becomes error code "417" with the exception
                        // message. Values already set on obj are left in place, but obj is not
                        // returned.
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", ce.Message);
                    }
                }


            }
            // The FormActionResponse converts to the ActionResponse return type and carries obj
            // with whatever was set on it.
            return new FormActionResponse(obj, docParametersList);
        }


        /// <summary>
        /// Entry point: it passes the provider object's id, request object, doc parameters and
        /// default key to the private overload.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);

        }

        /// <summary>
        /// Each read builds a new one-item list.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Actions.CityActionprovider };
            }
        }
    }
}
