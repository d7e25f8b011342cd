/*
 * Post-action handler for the TargetSaveBreakupTenureDates form action: it replaces the stored
 * breakup tenure date ranges of one target definition and saves the SQL aggregate expressions that
 * measure achievement in each range. It finds the target provider row by id or by name, deletes
 * the definition's old ranges, and then takes the ranges either from the target manager's
 * GetBreakupDatesAsync, when the first requested range is flagged as portability data, or from the
 * JSON sent in the request. Each distinct range is inserted with an AchievedN column name and
 * becomes a Sum or Count expression over the provider's date column. The definition row is then
 * updated with the joined expressions and the AchievedN list. LiteralText and AliasName prepare
 * the range values and names that go into that expression text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Helpers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Galmelio.TM.Targets.Infos;
using Galmelio.TM.Targets.Requests;
using Galmelio.TM.Targets.Managers;


namespace Galmelio.TM.Targets.ActionProviders
{
    /// <summary>
    /// Exposes its identity through the IFormActionProvider members and does all its work in
    /// ExecuteAsync, which reads the form's request object rather than the ActionRequest body.
    /// </summary>
    public class TargetSaveBreakupTenureDatesPostActionProvider
     : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get { return "Galmelio.Transact.Providers.ActionProviders.TargetSaveBreakupTenureDatesPostActionProvider"; } }

        public string FormActionName { get { return "TargetSaveBreakupTenureDates"; } }
        public string Description { get { return "Targets"; } }

        public UniqueKey UniqueId { get { return Resources.Actions.TargetSaveBreakupTenureDates; } }

        /// <summary>
        /// Registers the class as a PostActionHandler-type action.
        /// </summary>
        public int ActionType { get { return (int)ActionTypes.PostActionHandler; } }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic Id = providerObject.IdValue;
            var requestObject = providerObject.RequestObject;

            var formParameters = providerObject.DocParametersList;

            long defaultPKValue = providerObject.DefaultPKValue;

            var schemamanager = DependencyConfig.Resolve<ITargetManager>();
            // The dynamic request object is used as a string-keyed dictionary. It must hold
            // DocParameters and RequestObj, and RequestObj must hold providerid, breakupTenure
            // JSON under breakuptenure and, when the id is 0, providerid_providername.
            IDictionary<string, object> obj = requestObject;
            var selectRequest = SelectRequest.FromRequest(request);
            var breakuptenure = string.Empty;
            List<DocParameter> docParameters = (dynamic)obj["DocParameters"];
            var dbContext = DependencyConfig.Resolve<IDbContext>();
            var requ = obj["RequestObj"] as IDictionary<string, object>;
            var pid = requ["providerid"];

                    // The condition here and the parameter list built below both branch on the
                    // same test of providerid, so a change to one must be matched in the other.
                    var pdata = new Unibase.Data.Sql.Select()
                                .AllColumns()
                                .From("galmeliotm_targetproviders")
                                .Where(Convert.ToInt64(pid.ToString()) != 0 ? Exp.Eq("targetproviderid", Convert.ToInt64(pid.ToString())) : Exp.Eq("providername", requ["providerid_providername"], "targetprovidername"));


            var parameters = new List<Parameter>();
            // Provider id 0 means no id was chosen, so the provider name is passed instead, and the
            // select filters on the name.
            if (Convert.ToInt64(pid.ToString()) != 0)
            {
                parameters.Add(new Parameter("@targetproviderid", Convert.ToInt64(pid.ToString())));
            }
            else 
            {
                parameters.Add(new Parameter("@targetprovidername", requ["providerid_providername"]));
            }

            // The provider row found here supplies calculatedtype, breakupdatecolumn and
            // calculatedcolumn for every expression, so at least one row must match; Rows[0] is
            // read without a count check.
            var providerData = await GetDataTableAsync(selectRequest, pdata.ToString(), parameters);

            breakuptenure = requ["breakuptenure"].ToString();

            
            // The request's ranges are the source in the non-portability branch; each has an id, a
            // name, a from date and a to date.
            var breakupTenureList = breakuptenure.DeserializeJson<List<BreakupTenureDates>>();

            // The target definition id comes from the first doc parameter and keys the delete,
            // every inserted range and the final update.
            var peid = ((IDictionary<string, object>)docParameters[0].Parameters)["targetdefinitionid"];
          
            var columnsdata = "select * from galmeliotm_breakuptenuredates where targetdefinitionid=@targetdefinitionid";
            var sqlParameters = new List<Parameter>();
            sqlParameters.Add(new Parameter("@targetdefinitionid", Convert.ToInt64(peid)));

            // The select only decides whether to delete. Removing all of the definition's old
            // ranges before inserting means a repeated save replaces the ranges rather than adding
            // duplicates.
            var columnsData = await GetDataTableAsync(selectRequest, columnsdata, sqlParameters);
            if (columnsData.Rows.Count > 0)
            {
                var deletescript = "delete from galmeliotm_breakuptenuredates where targetdefinitionid=@targetdefinitionid";
                var executedata = await ExecuteAsync(selectRequest, deletescript, sqlParameters);
            }
            var breakUpTenures = breakuptenure.DeserializeJson<List<BreakupTenureDates>>();
            var data = new SelectResponse<List<BreakupTenuresDates>>();
            // The first range's IsPortabilityData flag picks the branch for the whole list, so the
            // list must hold at least one entry.
            if (breakUpTenures[0].IsPortabilityData == true)
            {
                var fromDate = ((IDictionary<string, object>)docParameters[0].Parameters)["fromdate"].ToString();
                var toDate = ((IDictionary<string, object>)docParameters[0].Parameters)["todate"].ToString();
                var periodId = Convert.ToInt64(((IDictionary<string, object>)docParameters[0].Parameters)["targetdefinitionid"]);
                var providerType = ((IDictionary<string, object>)docParameters[0].Parameters)["breakuptenureid"].ToString();
                // In this branch the ranges are not taken from the request but computed by the
                // manager from the doc parameters' fromdate, todate, definition id and
                // breakuptenureid.
                data = await schemamanager.GetBreakupDatesAsync(selectRequest, fromDate, toDate, periodId, providerType);
                var breakupdata = "";
                var achieveddata = "";
                // Grouping on id, name, from and to drops repeated ranges, and sorting by id fixes
                // the numbering. Example: results with ids 3, 1, 1 (the same range twice) and 2
                // give three ranges in the order 1, 2, 3, and achieveddata becomes
                // Achieved1,Achieved2,Achieved3.
                var breakupDates = data.Result.GroupBy(c => new { c.BreakupTenureId, c.BreakupTenureName, c.FromDate, c.Todate }).OrderBy(c => c.FirstOrDefault().BreakupTenureId).Select(c => c.First()).ToList();
                for (var i = 1; i <= breakupDates.Count; i++)
                {
                    achieveddata += $"Achieved{i},";
                }
                achieveddata = achieveddata.TrimEnd(',');
                var j = 1;
                // The same grouping and ordering as breakupDates, so the AchievedN stored with
                // each range matches that range's place in the achieved list.
                var achieverefIds = data.Result.GroupBy(c => new { c.BreakupTenureId, c.BreakupTenureName, c.FromDate, c.Todate }).OrderBy(c => c.FirstOrDefault().BreakupTenureId).Select(c => c.First()).ToList();
                
                foreach(var ids in achieverefIds)
                {
                    var refachievecolumn = $"Achieved{j++}";
                    var QUERY_INSERTOPERATIONALCOLUMNS = "galmeliotm_breakuptenuredates";
                    // __Id 0 and __IsNewEntity true, together with IsNewEntity and IsIdentity in
                    // the options, save the row as an insert whose breakuptenuredateid is
                    // generated by the database.
                    IDictionary<string, object> entity = new Dictionary<string, object>
                                    {
                                                      { "breakuptenurename", ids.BreakupTenureName },
                                                      { "breakuptenureid",Convert.ToInt32(ids.BreakupTenureId) },
                                                      { "fromdate",Convert.ToDateTime(ids.FromDate) },
                                                      { "todate",Convert.ToDateTime(ids.Todate) },
                                                      { "targetdefinitionid",peid },
                                                      { "refachievecolumn", refachievecolumn },
                                                      { "__Id", 0 },
                                                      { "__IsNewEntity", true },
                                                      { "statusid", 0 }
                                    };

                    var entityOptions = new EntityOptions
                    {
                        Id = 0,
                        IsIdentity = true,
                        IsNewEntity = true,
                        TableName = QUERY_INSERTOPERATIONALCOLUMNS,
                        PkColumn = "breakuptenuredateid",
                        IsExcludeFromAudit = false
                    };
                    // Ranges are saved one at a time through the shared repository, and each save
                    // is awaited before the next begins.
                    var savedDoc = await BaseManager._repository.SaveAsync(request, entityOptions, entity);
                }
                
                foreach(var id in breakupDates)
                {
                    if (id.BreakupTenureId != null)
                    {
                        // calculatedtype 1 totals calculatedcolumn with Sum. Any other value uses
                        // Count, and type 2 also switches to the BETWEEN form below.
                        var calculatedtype = Convert.ToInt32(providerData.Rows[0]["calculatedtype"].ToString());
                        var datacals = "";
                        if (calculatedtype == 1)
                        {
                            datacals = "Sum";
                        }
                        else
                        {
                            datacals = "Count";
                        }
                        if (calculatedtype == 2)
                        {
                            // Type 2 counts rows. The CASE yields 0 for rows whose formatted date
                            // lies inclusively between the range ends and null for the rest, and
                            // Count skips nulls. Example: a range named Q1 over date column
                            // txndate is stored as Count(CASE WHEN to_char(txndate, 'YYYY/MM/DD')
                            // BETWEEN '<from>' AND '<to>' THEN 0 END) as Q1A.
                            breakupdata = breakupdata + datacals + "(CASE WHEN to_char(" + providerData.Rows[0]["breakupdatecolumn"]?.ToString() + ", ''YYYY/MM/DD'') " + "BETWEEN ''" + LiteralText(id.FromDate) +
                                "'' AND ''" + LiteralText(id.Todate) + "'' THEN 0 END) as " + AliasName(id.BreakupTenureName) + "A,";
                        }
                        else
                        {
                            // Types other than 2 use an inclusive pair of >= tests. Matching rows
                            // give the calculated column and others give 0 under Sum (type 1), which
                            // totals the column. Under any other type it is Count, and other rows
                            // give null, so only the matching rows are counted.
                            breakupdata = breakupdata + datacals + " (CASE WHEN to_char(" + providerData.Rows[0]["breakupdatecolumn"]?.ToString() + ", ''YYYY/MM/DD'') " + ">=''" + LiteralText(id.FromDate) +
                              "'' AND ''" + LiteralText(id.Todate) + "'' >= to_char(" + providerData.Rows[0]["breakupdatecolumn"]?.ToString() + ", ''YYYY/MM/DD'') THEN " + providerData.Rows[0]["calculatedcolumn"]?.ToString() + (calculatedtype == 1 ? " ELSE 0" : "") + " END) as " + AliasName(id.BreakupTenureName) + "A,";
                        }
                    }
                }
                    // Removes the trailing comma after the last expression. With no ranges,
                    // breakupdata stays empty.
                    breakupdata = breakupdata.TrimEnd(',');
                // The expression list and the achieved list are built from the same ranges in the
                // same order and are stored together on the definition row.
                var udatesql = "update galmeliotm_targetdefinitions set breakupcolumns=@breakupcolumns,breakupachievedcolumns=@breakupachievedcolumns where targetdefinitionid=@targetdefinitionid";
                var updateParameters = new List<Parameter>();
                // Halving the doubled quotes turns the text built above into valid SQL:
                // ''YYYY/MM/DD'' becomes 'YYYY/MM/DD', and a quoted value that LiteralText wrote
                // as four quotes becomes an escaped pair.
                updateParameters.Add(new Parameter("@breakupcolumns", breakupdata.Replace("''", "'")));
                updateParameters.Add(new Parameter("@breakupachievedcolumns", achieveddata));
                updateParameters.Add(new Parameter("@targetdefinitionid", Convert.ToInt64(peid)));
                    // The update runs directly through the resolved IDbContext on the request's
                    // connection, not through the GetDataTableAsync/ExecuteAsync helpers used for
                    // the select and the delete.
                    var  executearithamtic = await dbContext.ExecuteAsync(GetConnection(request), udatesql, InstructionType.Sql, updateParameters);


            }
            else
            {
                var breakupdata = "";
                var achieveddata = "";
                // The request order is kept, with no sort, so numbering follows the order the
                // ranges arrive in. Ranges with a null id are left out of achieveddata, as the
                // insert and expression loops skip them too.
                var breakupdat = breakupTenureList.GroupBy(c => new { c.BreakupTenureId, c.BreakupTenureDateName, c.FromDate, c.Todate }).Select(c => c.First()).Where(c => c.BreakupTenureId != null).ToList();
                for (var i = 1; i <= breakupdat.Count; i++)
                {
                    achieveddata += $"Achieved{i},";
                }
                achieveddata = achieveddata.TrimEnd(',');
                var j = 1;
                // This list keeps null-id ranges, but the loop skips them before j advances, so
                // numbering lines up with breakupdat. Example: ranges A (id 5), B (null id) and C
                // (id 7) give A Achieved1 and C Achieved2, and achieveddata becomes
                // Achieved1,Achieved2.
                var achieverefIds = breakupTenureList.GroupBy(c => new { c.BreakupTenureId, c.BreakupTenureDateName, c.FromDate, c.Todate }).Select(c => c.First()).ToList();

                foreach (var ids in achieverefIds)
                {
                    if (ids.BreakupTenureId != null)
                    {
                        var refachievecolumn = $"Achieved{j++}";
                        var QUERY_INSERTOPERATIONALCOLUMNS = "galmeliotm_breakuptenuredates";
                        // Request ranges carry their name in BreakupTenureDateName, whereas the
                        // manager's results use BreakupTenureName.
                        IDictionary<string, object> entity = new Dictionary<string, object>
                                    {
                                                      { "breakuptenurename", ids.BreakupTenureDateName },
                                                      { "breakuptenureid",Convert.ToInt32(ids.BreakupTenureId) },
                                                      { "fromdate",Convert.ToDateTime(ids.FromDate) },
                                                      { "todate",Convert.ToDateTime(ids.Todate) },
                                                      { "targetdefinitionid",peid },
                                                      { "refachievecolumn", refachievecolumn },
                                                      { "__Id", 0 },
                                                      { "__IsNewEntity", true },
                                                      { "statusid", 0 }
                                    };

                        var entityOptions = new EntityOptions
                        {
                            Id = 0,
                            IsIdentity = true,
                            IsNewEntity = true,
                            TableName = QUERY_INSERTOPERATIONALCOLUMNS,
                            PkColumn = "breakuptenuredateid",
                            IsExcludeFromAudit = false
                        };
                        var savedDoc = await BaseManager._repository.SaveAsync(request, entityOptions, entity);
                    }
                }

                foreach (var id in breakupdat)
                {
                    if (id.BreakupTenureId != null)
                    {
                        // The provider row and its calculatedtype are the same for every range, so
                        // every expression in one save uses the same form.
                        var calculatedtype = Convert.ToInt32(providerData.Rows[0]["calculatedtype"].ToString());
                        var datacals = "";
                        if (calculatedtype == 1)
                        {
                            datacals = "Sum";
                        }
                        else
                        {
                            datacals = "Count";
                        }
                        if (calculatedtype == 2)
                        {
                            // Same counting expression as the portability branch: the alias is the
                            // range name plus A, and rows outside the range add nothing to the
                            // count.
                            breakupdata = breakupdata + datacals + "(CASE WHEN to_char(" + providerData.Rows[0]["breakupdatecolumn"]?.ToString() + ", ''YYYY/MM/DD'') " + "BETWEEN ''" + LiteralText(id.FromDate) +
                                "'' AND ''" + LiteralText(id.Todate) + "'' THEN 0 END) as " + AliasName(id.BreakupTenureDateName) + "A,";
                        }
                        else
                        {
                            // Same inclusive pair of tests as the portability branch, with ELSE 0
                            // only under Sum.
                            breakupdata = breakupdata + datacals + " (CASE WHEN to_char(" + providerData.Rows[0]["breakupdatecolumn"]?.ToString() + ", ''YYYY/MM/DD'') " + ">=''" + LiteralText(id.FromDate) +
                              "'' AND ''" + LiteralText(id.Todate) + "'' >= to_char(" + providerData.Rows[0]["breakupdatecolumn"]?.ToString() + ", ''YYYY/MM/DD'') THEN " + providerData.Rows[0]["calculatedcolumn"]?.ToString() + (calculatedtype == 1 ? " ELSE 0" : "") + " END) as " + AliasName(id.BreakupTenureDateName) + "A,";
                        }
                    }
                }
                // Trims the final comma, so the stored list is comma-separated with no trailing
                // separator.
                breakupdata = breakupdata.TrimEnd(',');
                var udatesql = "update galmeliotm_targetdefinitions set breakupcolumns=@breakupcolumns,breakupachievedcolumns=@breakupachievedcolumns where targetdefinitionid=@targetdefinitionid";
                var updateParameters = new List<Parameter>();
                updateParameters.Add(new Parameter("@breakupcolumns", breakupdata.Replace("''", "'")));
                updateParameters.Add(new Parameter("@breakupachievedcolumns", achieveddata));
                updateParameters.Add(new Parameter("@targetdefinitionid", Convert.ToInt64(peid)));
                var executearithamtic = await dbContext.ExecuteAsync(GetConnection(request), udatesql, InstructionType.Sql, updateParameters);
            }

            // The response returns the request object, cast to ExpandoObject, and the provider
            // object's default primary key value, so the form keeps the record it just saved.
            FormActionResponse formActionResponse = new FormActionResponse();
            formActionResponse.Obj = obj as ExpandoObject;
            formActionResponse.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formActionResponse);

        }

        // Quotes in the expression are written doubled and halved afterwards, so a quote inside a value becomes four here and an escaped quote after halving.
        private static string LiteralText(object value)
        {
            // Each quote becomes four so that the later Replace("''", "'") on the whole expression
            // leaves two, an escaped quote inside the SQL literal. Example: O'Neil becomes
            // O''''Neil here and O''Neil once stored. A computed range end (a DateTime) is written
            // as YYYY/MM/DD, the text the expression's to_char compares it with.
            var text = value is DateTime date ? date.ToString("yyyy'/'MM'/'dd") : Convert.ToString(value);
            return (text ?? string.Empty).Replace("'", "''''");
        }

        /// <summary>
        /// Names become column aliases written unquoted into the expression text, so only letters,
        /// digits and underscores are accepted. An empty or null name passes and yields the alias
        /// A. The check runs while expressions are built, after the old ranges are deleted and the
        /// new ones inserted, so those writes have already been made when it throws.
        /// </summary>
        private static string AliasName(object value)
        {
            var name = Convert.ToString(value) ?? string.Empty;
            if (!name.All(c => char.IsLetterOrDigit(c) || c == '_'))
            {
                throw new ArgumentException("Breakup tenure name must contain only letters, digits or underscores.", nameof(value));
            }
            return name;
        }

        /// <summary>
        /// Each read builds a new list holding only this action's key.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get { return new List<UniqueKey> { Resources.Actions.TargetSaveBreakupTenureDates };
            }
        }
    }
}
