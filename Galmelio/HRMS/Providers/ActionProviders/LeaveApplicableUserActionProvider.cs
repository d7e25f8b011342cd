/*
 * Keeps the yearly leave rows of one leave policy in galmeliohrms_userleaves in line with the
 * employees the form selects. ExecuteAsync reads the policy's leave types and their day counts.
 * For each leave type it builds the set of matching employee ids from the form criteria and reads
 * the ids that already have a row for this policy, leave type and year. It deletes rows whose
 * users are no longer selected and inserts rows for newly selected users. Reads go through
 * GetDataTableAsync with the select request built from the incoming request, and writes go through
 * _repository.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using Unibase.Platform.Forms.Providers;
using Galmelio.HRMS;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Keys;
using Unibase.Data.Sql;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Apps.Managers;
using Unibase.Dependency;
using Unibase.Data;
using Unibase.Platform.Managers;
using Unibase.Data.Expressions;
using System.Linq;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    /// <summary>
    /// Form action that keeps galmeliohrms_userleaves in step with one leave policy. For each leave
    /// type of the policy it adds rows for newly matched employees and deletes rows for employees
    /// who no longer match.
    /// </summary>
    internal class LeaveApplicableUserActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Returns the assembly-qualified name of the runtime type, so a subclass would report its
        /// own name rather than this class's.
        /// </summary>
        public string ControllerClass
        {
            get
            {
                return this.GetType().AssemblyQualifiedName;
            }
        }

        public string FormActionName
        {
            get
            {
                return "Leave Applicable User";
            }
        }

        public string Description
        {
            get
            {
                return "Leave Applicable Users";
            }
        }
        /// <summary>
        /// The key comes from the shared Resources.Actions table rather than being built here.
        /// </summary>
        public UniqueKey UniqueId
        {
            get
            {
                return Resources.Actions.LeaveApplicableUsers;
            }
        }
        public int ActionType
        {
            get
            {
                return 2;
            }
        }
        /// <summary>
        /// Returns a success response that carries the incoming request object and DefaultPKValue,
        /// unless a save fails. It also returns success when the policy has no leave types, in
        /// which case nothing is changed.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            var srequest = SelectRequest.FromRequest(request);
            IDictionary<string, object> dictObj = obj;
            // The form values sit under the RequestObj key. If that entry is not a string-keyed
            // dictionary, the as cast gives null and the first lookup below throws.
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            IAppManager appmanager = DependencyConfig.Resolve<IAppManager>();


            // Only the exact text "true" takes the all-employees path. Any other text, including
            // "True", goes to the criteria path.
            dynamic AllEmployees = requestObj["allemployees"].ToString();
            long leavePolicyId = Convert.ToInt64(Convert.ToInt64(requestObj["leavepolicyid"].ToString()));


            // Each row gives one leave type of the policy and the number of days granted for it.
            // Every later step runs once per row.
            var pselect = new Select("galmeliohrms_policyleavetypes")
                 .Columns("leavetypeid", "days")
                .Where("leavePolicyid", (object)leavePolicyId);

            DataTable leavetypeidres = await GetDataTableAsync(srequest, pselect, (List<Parameter>)pselect.GetParameters(SqlDialect.Default()));
            // Every employee query except the custom-id and stage ones keeps only employees whose
            // stage status has refstatusid 3 or 4.
            int[] RefStatusIds = { 4, 3 };
            // The year is taken once from local server time and stamped on every row read or
            // written for this run.
            int current_year = DateTime.Now.Year;
            if (leavetypeidres.Rows.Count > 0)
            {
                // The loop runs one pass past the last row, and the check below makes that final
                // pass do nothing.
                for (int l = 0; l <= leavetypeidres.Rows.Count; l++)
                {
                    if (l < leavetypeidres.Rows.Count)
                    {
                        // Both values are parsed from their text form, so a null or non-numeric
                        // days value throws here.
                        long leavetypeid = Convert.ToInt64(leavetypeidres.Rows[l]["leavetypeid"].ToString());
                        decimal totaldays = Convert.ToDecimal(leavetypeidres.Rows[l]["days"].ToString());

                        // These lists are rebuilt for each leave type. The employee selection does
                        // not depend on the leave type, so each pass yields the same employee set.
                        List<long> totalSelectedEmployees = new List<long>(); // Initialize an empty list
                        List<long> dbList = new List<long>();
                        List<long> existingpolicydbList = new List<long>();
                        // This path ignores every other criterion and takes all employees in the
                        // allowed stage statuses.
                        if (AllEmployees == "true")
                        {
                            var select = new Select("galmeliocrm_employees e ")
   .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "e.stageid"))
   .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
   .Where(Exp.In("ss.refstatusid", RefStatusIds))
   .Columns("e.employeeid");

                            DataTable dbAllEmployees = await GetDataTableAsync(srequest, select, (List<Parameter>)select.GetParameters(SqlDialect.Default()));
                            if (dbAllEmployees != null && dbAllEmployees.Rows.Count > 0)
                            {
                                // Concat then ToList builds a new list. Ids from this and later
                                // queries can repeat until the Distinct call further down.
                                totalSelectedEmployees = totalSelectedEmployees.Concat(dbAllEmployees.AsEnumerable().Select(row => Convert.ToInt64(row["employeeid"]))).ToList();
                            }

                        }
                        else
                        {
                            // Each criterion key is read directly and must hold numeric text. A
                            // missing key or empty text throws before any query runs, and 0 means
                            // the criterion is not used.
                            int genderId = Convert.ToInt32(Convert.ToString(requestObj["genderid"]));
                            int maritalStatusId = Convert.ToInt32(Convert.ToString(requestObj["maritalstatusid"]));
                            string designationIds = Convert.ToString(requestObj["designations"].ToString());
                            string branchIds = Convert.ToString(requestObj["branches"].ToString());
                            string employeeIds = Convert.ToString(requestObj["customemployees"].ToString());
                            string employeestageIds = Convert.ToString(requestObj["employeestages"].ToString());
                            decimal employeeduration = Convert.ToDecimal(Convert.ToString(requestObj["employeeduration"]));
                            int effectiveafter = Convert.ToInt32(Convert.ToString(requestObj["effectiveafter"]));
                            List<string> userList = new List<string>();
                            // Gender and marital status form one filter. With both nonzero, an
                            // employee must match both; with only one nonzero, only that one is
                            // checked. For example, genderid 2 with maritalstatusid 0 runs just
                            // the gender query.
                            if (genderId != 0 && maritalStatusId != 0)
                            {
                                var select = new Select("galmeliocrm_employees e ")
                                    .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("e.employeeid", "c.contactid"))
                                    .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "e.stageid"))
                                    .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
                                    .Where(Exp.In("ss.refstatusid", RefStatusIds))
                                    .Where(Exp.Eq("c.genderid", genderId))
                                    .Where(Exp.Eq("c.maritalstatusid", maritalStatusId))
                                    .Columns("e.employeeid");

                                DataTable gendermaritalstatusEmployees = await GetDataTableAsync(srequest, select, (List<Parameter>)select.GetParameters(SqlDialect.Default()));
                                if (gendermaritalstatusEmployees != null && gendermaritalstatusEmployees.Rows.Count > 0)
                                {
                                    totalSelectedEmployees = totalSelectedEmployees.Concat(gendermaritalstatusEmployees.AsEnumerable().Select(row => Convert.ToInt64(row["employeeid"]))).ToList();
                                }

                            }
                            else if (genderId != 0)
                            {
                                var select = new Select("galmeliocrm_employees e ")
  .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("e.employeeid", "c.contactid"))
  .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "e.stageid"))
  .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
  .Where(Exp.In("ss.refstatusid", RefStatusIds))
  .Where(Exp.Eq("c.genderid", genderId))
  .Columns("e.employeeid");

                                DataTable genderEmployees = await GetDataTableAsync(srequest, select, (List<Parameter>)select.GetParameters(SqlDialect.Default()));
                                if (genderEmployees != null && genderEmployees.Rows.Count > 0)
                                {
                                    totalSelectedEmployees = totalSelectedEmployees.Concat(genderEmployees.AsEnumerable().Select(row => Convert.ToInt64(row["employeeid"]))).ToList();
                                }
                            }

                            else if (maritalStatusId != 0)
                            {
                                var select = new Select("galmeliocrm_employees e ")
 .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("e.employeeid", "c.contactid"))
 .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "e.stageid"))
 .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
 .Where(Exp.In("ss.refstatusid", RefStatusIds))
 .Where(Exp.Eq("c.maritalstatusid", maritalStatusId))
 .Columns("e.employeeid");
                                DataTable maritalstatusEmployees = await GetDataTableAsync(srequest, select, (List<Parameter>)select.GetParameters(SqlDialect.Default()));
                                if (maritalstatusEmployees != null && maritalstatusEmployees.Rows.Count > 0)
                                {
                                    totalSelectedEmployees = totalSelectedEmployees.Concat(maritalstatusEmployees.AsEnumerable().Select(row => Convert.ToInt64(row["employeeid"]))).ToList();
                                }

                            }





                            // Each criterion adds its matches to the same list, so the criteria
                            // are combined as a union, not an intersection. For example, genderid
                            // 2 plus designations "5" selects employees of gender 2 together with
                            // employees of designation 5, even when they share neither value.
                            if (!string.IsNullOrEmpty(designationIds) && designationIds != "0")
                            {
                                // The ids are pipe-separated, as in "5|7". Every piece must parse
                                // as a long, so an empty piece such as the one after a trailing
                                // "|" throws.
                                List<string> user = designationIds.Split("|").ToList();
                                List<long> designationList = user.Select(s => Convert.ToInt64(s)).ToList();

                                var select = new Select("galmeliocrm_employees e ")
 .InnerJoin("galmeliocrm_designations d", Exp.EqColumns("e.designationid", "d.designationid"))
 .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "e.stageid"))
 .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
 .Where(Exp.In("ss.refstatusid", RefStatusIds))
 .Where(Exp.In("e.designationid", designationList))
 .Columns("e.employeeid");
                                DataTable designationEmployees = await GetDataTableAsync(srequest, select, (List<Parameter>)select.GetParameters(SqlDialect.Default()));
                                if (designationEmployees != null && designationEmployees.Rows.Count > 0)
                                {
                                    totalSelectedEmployees = totalSelectedEmployees.Concat(designationEmployees.AsEnumerable().Select(row => Convert.ToInt64(row["employeeid"]))).ToList();
                                }

                            }
                            // Branch membership comes from galmeliocrm_userbranches. An employee
                            // linked to several listed branches returns several rows; the Distinct
                            // call below removes the repeats.
                            if (!string.IsNullOrEmpty(branchIds) && branchIds != "0")
                            {
                                string[] branches = branchIds.Split("|");
                                List<long> branchList = branches.Select(s => Convert.ToInt64(s)).ToList();
                                var select = new Select("galmeliocrm_employees e ")
 .InnerJoin("galmeliocrm_userbranches ub", Exp.EqColumns("e.employeeid", "ub.userid"))
 .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "e.stageid"))
 .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
 .Where(Exp.In("ss.refstatusid", RefStatusIds))
 .Where(Exp.In("ub.branchid", branchList))
 .Columns("e.employeeid");



                                DataTable dbEmployees = await GetDataTableAsync(srequest, select, (List<Parameter>)select.GetParameters(SqlDialect.Default()));
                                if (dbEmployees != null && dbEmployees.Rows.Count > 0)
                                {
                                    totalSelectedEmployees = totalSelectedEmployees.Concat(dbEmployees.AsEnumerable().Select(row => Convert.ToInt64(row["employeeid"]))).ToList();
                                }

                            }
                            // Custom ids are checked only for existence in galmeliocrm_employees.
                            // No stage-status filter is applied to them.
                            if (!string.IsNullOrEmpty(employeeIds) && employeeIds != "0")
                            {
                                string[] empList = employeeIds.Split('|');
                                List<long> SelectedEmployees = empList.Select(s => Convert.ToInt64(s)).ToList();
                                // Ids that match no employee row are dropped, because only the
                                // returned ids are added.
                                var select = new Select("galmeliocrm_employees")
.Where(Exp.In("employeeid", SelectedEmployees))
.Columns("employeeid");



                                DataTable CustomEmployeesList = await GetDataTableAsync(srequest, select, (List<Parameter>)select.GetParameters(SqlDialect.Default()));
                                if (CustomEmployeesList != null && CustomEmployeesList.Rows.Count > 0)
                                {
                                    totalSelectedEmployees = totalSelectedEmployees.Concat(CustomEmployeesList.AsEnumerable().Select(row => Convert.ToInt64(row["employeeid"].ToString()))).ToList();
                                }

                            }


                            // Matches employees by their own stage id alone. The stage-status
                            // joins remain, but no refstatusid filter is applied.
                            if (!string.IsNullOrEmpty(employeestageIds) && employeestageIds != "0")
                            {
                                string[] stages = employeestageIds.Split("|");
                                List<long> stageList = stages.Select(s => Convert.ToInt64(s)).ToList();
                                // The joins here drop employees whose stage has no stage-status
                                // row, even though no status is checked.
                                var select = new Select("galmeliocrm_employees e ")
 .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "e.stageid"))
 .InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))
 .Where(Exp.In("e.stageid", stageList))

.Columns("e.employeeid");

                                DataTable StagesEmployees = await GetDataTableAsync(srequest, select, (List<Parameter>)select.GetParameters(SqlDialect.Default()));
                                if (StagesEmployees != null && StagesEmployees.Rows.Count > 0)
                                {
                                    totalSelectedEmployees = totalSelectedEmployees.Concat(StagesEmployees.AsEnumerable().Select(row => Convert.ToInt64(row["employeeid"]))).ToList();
                                }

                            }


                            // Service length filters only when both values are nonzero. An
                            // effectiveafter value other than 1 or 2 adds no one.
                            if (employeeduration != 0 && effectiveafter != 0)
                            {
                                // Value 1 compares whole years since the join date. Value 2
                                // compares whole months.
                                if (effectiveafter == 1)
                                {

                                    // Experience is the year part of AGE from the join date to
                                    // today. Partial years do not count, so someone who joined 2
                                    // years and 11 months ago has experience 2 and fails a
                                    // duration of 3. Rows whose join date equals either listed
                                    // date are skipped.
                                    string select = "select employeeid from (SELECT employeeid,EXTRACT('YEAR' FROM AGE(CURRENT_DATE, joindate)) AS experience FROM galmeliocrm_employees e inner join galmeliocrm_contacts c on e.employeeid=c.contactid inner join unibase_stages s on s.stageid=e.stageid inner join unibase_stagestatus ss on ss.stagestatusid=s.stagestatusid  where JOINDATE::date != '0001-01-01' and JOINDATE::date !='1901-01-01' and ss.refstatusid in (3,4))t where experience::int >=" + employeeduration.ToString();

                                    List<Parameter> parameters = new List<Parameter>();
                                    DataTable yearwiseEmployees = await GetDataTableAsync(srequest, select, parameters);
                                    if (yearwiseEmployees != null && yearwiseEmployees.Rows.Count > 0)
                                    {
                                        totalSelectedEmployees = totalSelectedEmployees.Concat(yearwiseEmployees.AsEnumerable().Select(row => Convert.ToInt64(row["employeeid"]))).ToList();
                                    }

                                }
                                else if (effectiveafter == 2)
                                {
                                    // Months are years times 12 plus the month part of AGE. For
                                    // example, 2 years 5 months gives 29, which passes a duration
                                    // of 24 but fails one of 30.
                                    string select = "select employeeid from (select JOINDATE,employeeid,current_date,extract(year from age(current_date,JOINDATE)) as years,extract(year from age(current_date,JOINDATE)) * 12 + extract(month from age(current_date,JOINDATE)) as monthsexperience from GALMELIOCRM_CONTACTS  inner join galmeliocrm_employees e on e.employeeid=GALMELIOCRM_CONTACTS.contactid inner join unibase_stages s on s.stageid=e.stageid inner join unibase_stagestatus ss on ss.stagestatusid=s.stagestatusid where JOINDATE::date != '0001-01-01' and JOINDATE::date !='1901-01-01' and ss.refstatusid in (3,4))t where monthsexperience >=" + employeeduration.ToString();

                                    List<Parameter> parameters = new List<Parameter>();
                                    DataTable monthwiseEmployees = await GetDataTableAsync(srequest, select, parameters);
                                    if (monthwiseEmployees != null && monthwiseEmployees.Rows.Count > 0)
                                    {
                                        totalSelectedEmployees = totalSelectedEmployees.Concat(monthwiseEmployees.AsEnumerable().Select(row => Convert.ToInt64(row["employeeid"]))).ToList();
                                    }

                                }
                            }
                        }
                        // Existing allowances are matched by policy, leave type and the current
                        // year. A user with a row from this year is therefore not inserted
                        // again.
                        Exp cond = Exp.Eq("leavepolicyid", leavePolicyId);
                        cond &= Exp.Eq("leavetypeid", leavetypeid);
                        cond &= Exp.Eq("applicableyear", current_year);

                        // Every user with a row for this policy, leave type and current year goes
                        // into the existing set, whatever that row's status.
                        var sel = new Select("galmeliohrms_userleaves")
                          .Columns("userid")
                          .Where(cond);

                        DataTable dbData = await GetDataTableAsync(srequest, sel, (List<Parameter>)sel.GetParameters(SqlDialect.Default()));

                        // If no rows are found, dbList stays empty, so every selected employee is
                        // treated as new.
                        if (dbData != null && dbData.Rows.Count > 0)
                            dbList = dbData.AsEnumerable().Select(row => Convert.ToInt64(row["userid"].ToString())).ToList();
                        // Repeats must go before the comparison below, otherwise the same user
                        // would get more than one inserted row. For example, selected {10, 11, 12}
                        // against stored {11, 13} gives existing {11}, removable {13} and new {10,
                        // 12}.
                        totalSelectedEmployees = totalSelectedEmployees.Distinct().ToList();

                        // Compare totalSelectedEmployees with dblist to find existing and removable users
                        List<long> existingList = dbList.Where(x => totalSelectedEmployees.Contains(x)).ToList();
                        // Stored users missing from the current selection are removed. With an
                        // empty selection, every stored row of this leave type for the year is
                        // deleted.
                        List<long> removableList = dbList.Where(x => !totalSelectedEmployees.Contains(x)).ToList();

                        // To find users in totalSelectedEmployees not in dblist
                        List<long> finalList = totalSelectedEmployees.Where(x => !existingList.Contains(x)).ToList();
                        // Deletions run before inserts. Since finalList already excludes every
                        // stored user, the two sets never overlap.
                        if (removableList != null && removableList.Count > 0)
                        {
                            // This lookup is limited to the current year and to this leave type,
                            // so it returns only the user's rows for this leave type of the
                            // policy.
                            var select = new Select("galmeliohrms_userleaves")
                                         .Columns("userleaveid")
                                         .Where(Exp.In("userid", removableList))
                                         .Where(Exp.Eq("leavepolicyid", leavePolicyId))
                                         .Where(Exp.Eq("leavetypeid", leavetypeid))
                                        .Where(Exp.Eq("applicableyear", DateTime.Now.Year));
                            DataTable geofencinguserid = await GetDataTableAsync(srequest, select, (List<Parameter>)select.GetParameters(SqlDialect.Default()));
                            // Walks the rows returned by the lookup and deletes each of them.
                            for (int j = 0; j < geofencinguserid.Rows.Count; j++)
                            {
                                // Only the table, key column and row id are given. Each delete
                                // targets one row by its userleaveid.
                                EntityOptions opts = new EntityOptions();
                                opts = new EntityOptions
                                {
                                    TableName = "galmeliohrms_userleaves",
                                    PkColumn = "userleaveid",
                                    Id = Convert.ToInt64(geofencinguserid.Rows[j]["userleaveid"].ToString()),
                                };
                                // The delete result is not checked, so a failed delete does not
                                // stop the loop or the later inserts.
                                var dResult = await _repository.DeleteAsync(request, opts);
                            }
                        }
                        // New users get one row each for this leave type. Users who already have a
                        // row keep it unchanged, including its days, even if the policy's days
                        // were edited.
                        if (finalList.Count > 0)
                        {
                            for (int i = 0; i < finalList.Count; i++)
                            {
                                EntityOptions options = new EntityOptions();
                                Dictionary<string, object> parameters = new Dictionary<string, object>();
                                long user = finalList[i];

                                // IsIdentity with Id 0 marks a new row whose userleaveid the
                                // database assigns. IsExcludeFromAudit keeps these bulk inserts
                                // out of the audit.
                                options = new EntityOptions
                                {
                                    IsIdentity = true,
                                    IsNewEntity = true,
                                    TableName = "galmeliohrms_userleaves",
                                    PkColumn = "userleaveid",
                                    IsExcludeFromAudit = true,
                                    Id = 0
                                };

                                // These double-underscore entries repeat the new-entity flag and
                                // zero id among the saved values.
                                parameters.Add("__IsNewEntity", true);
                                parameters.Add("__Id", 0);
                                // Each new row starts with statusid 1.
                                parameters.Add("statusid", 1);
                                parameters.Add("userid", finalList[i]);
                                parameters.Add("leavepolicyid", leavePolicyId);
                                parameters.Add("leavetypeid", leavetypeid);
                                // The allowance starts full: total and available leaves both equal
                                // the policy's days for this leave type.
                                parameters.Add("totalleaves", totaldays);
                                parameters.Add("availableleaves", totaldays);
                                parameters.Add("applicableyear", current_year);

                                var response = await _repository.SaveAsync(request, options, parameters);
                                // The first failed save ends the whole call with an error carrying
                                // the save message. The remaining users and leave types are
                                // skipped, and changes already made by this run stay in place.
                                if (response.Status == ResponseStatus.Error)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("404", response.Message);
                                }
                            }
                        }
                    }
                }
            }
            // The response echoes the original request object rather than any data produced by the
            // sync.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }

        /// <summary>
        /// Returns a new empty list on each read, so the action is tied to no app.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { };
            }
        }
    }
}
