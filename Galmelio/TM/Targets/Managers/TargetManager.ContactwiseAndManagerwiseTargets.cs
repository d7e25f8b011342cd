/*
 * Builds target-versus-achievement reports for the targets module and supplies the single-record
 * lookups they rely on. The contact-wise report finds each target definition the contact has
 * targets under, keeping those whose stage status has refstatusid 2 or 3. For each it pairs
 * per-breakup-tenure target sums with achieved sums unpivoted from the Achieved1 to Achieved31
 * columns of galmeliotm_targetsvsachieve, matched by position. The manager-wise report picks a
 * starting user, swapping an admin caller for the first admin-role user, and emits a flat list of
 * EmployeesTarget rows linked by ParentId. The lookup methods each set a filter on the passed
 * SelectRequest, so the request object carries that filter after the call.
 */
using System.Threading.Tasks;
using Unibase.Platform.Objects;
using Galmelio.TM.Targets.Infos;
using Unibase.Platform.Membership.Managers;
using Unibase.Platform.Data;
using System.Data.Common;
using System.Data;
using System.Collections.Generic;
using Unibase.Data.Expressions;
using Unibase.Platform.Managers;
using Galmelio.TM;
using Unibase.Platform.DataSources.Attributes;
using System.Linq;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using System;
using Unibase.Dependency;
using Unibase.Platform.Membership.Infos;
using System.Text.Json;
using System.Text.Json.Serialization;

using Galmelio.CRM;
using Galmelio.CRM.Contacts;
using Galmelio.CRM.Contacts.Managers;

using Newtonsoft.Json;
using Unibase.Helpers;

using Galmelio.TM.Objects.Targets.Infos;
using TenureType = Galmelio.TM.Objects.Targets.Infos.TenureType;

namespace Galmelio.TM.Targets.Managers
{
    partial class TargetManager : BaseManager, ITargetManager
    {
        /// <summary>
        /// Returns one EmployeeTargets item per qualifying target definition of the contact. When
        /// the first query finds no definitions, the result is a success response with a null
        /// result and the message No Targets Found. When definitions exist but none yields an item,
        /// the result is an empty list. Each item holds parallel lists indexed by breakup tenure
        /// (target, achieved, percent achieved) plus totals.
        /// </summary>
        [SelectMethod(ApiName = "getcontactwisetargetdetails", ParamName1 = "Contactid", AppName = "tm", Description = "to get contact wise target details", UniqueName = "galmelio_tm_targets_getcontactwisetargetdetails", MethodName = "getcontactwisetargetdetails", ModuleName = "targets", PackageName = "galmelio")]
        public async Task<SelectResponse<List<EmployeeTargets>>> GetContactwiseTargetDetailsAsync(SelectRequest srequest, long ContactId)
        {
            // Distinct keeps one row per definition even when the contact has several target rows
            // under it. Because refstatusid is tested in the WHERE clause, a stage with no
            // matching status row from the left join is dropped as well.
            string select = "select distinct (galmeliotm_contacttargets.targetdefinitionid) as targetdefinitionid from galmeliotm_contacttargets inner join galmeliotm_targetdefinitions on galmeliotm_targetdefinitions.targetdefinitionid=galmeliotm_contacttargets.targetdefinitionid inner join unibase_stages on galmeliotm_targetdefinitions.stageid = unibase_stages.stageid left join unibase_stagestatus on unibase_stages.stagestatusid = unibase_stagestatus.stagestatusid where contactid=@ContactId and unibase_stagestatus.refstatusid in (2,3)";
            List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
            parameters.Add(new Unibase.Data.Parameter("@contactid", ContactId));
            DataTable targetdefinitionList = await this.GetDataTableAsync(srequest, select, parameters);
            List<EmployeeTargets> models = new List<EmployeeTargets>();

            if (targetdefinitionList.Rows.Count > 0)
            {
                for (int k = 0; k < targetdefinitionList.Rows.Count; k++)
                {
                    Int64 TargetDefinitionId = Convert.ToInt64(targetdefinitionList.Rows[k]["targetdefinitionid"]);
                    var targetslist = await this.GetTargetDefinitionAsync(srequest, TargetDefinitionId);
                    // A definition the lookup cannot load is skipped without adding an item.
                    if (targetslist.Result != null)
                    {
                    var contactManager = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IContactManager>();
                    EmployeeTargets item = new EmployeeTargets();
                    //Get TargetDefinitionInfo
                    var targetDefinitionInfo = await this.GetTargetDefinitionAsync(srequest, TargetDefinitionId);
                    //Get BreakupTenurenameslist 

                    var qry = new Select("galmeliotm_breakuptenuredates")
                        .Columns("galmeliotm_breakuptenuredates.breakuptenurename")
                        .Where("targetdefinitionid", TargetDefinitionId);
                    // The tenure-name query has no ORDER BY, so the names in breakupList need not
                    // follow the breakuptenureid order used for the target values below.
                    var parameter = new List<Unibase.Data.Parameter>();
                    parameter.Add(new Unibase.Data.Parameter("@targetdefinitionid", TargetDefinitionId));
                    var breakupTenureNamesList = await _dbContext.GetTableAsync(GetConnectionAsync(srequest), qry.ToString(), InstructionType.Text, parameter);
                    
                    List<DataRow> BreakUpList = breakupTenureNamesList.AsEnumerable().ToList();
                    // Produces a comma-separated string such as Q1,Q2,Q3, or an empty string when
                    // the definition has no breakup tenures. DataRow name lookup falls back to a
                    // case-insensitive match, so BreakupTenureName resolves to the lowercase
                    // selected column.
                    string breakupList = string.Join(",", BreakUpList.Select(p => p["BreakupTenureName"]));

                    //Get ContactInfo
                    var contactInfo = await contactManager.GetContactAsync(srequest, ContactId);
                    DataTable stageResult = await this.GetStageStatusAsync(srequest, TargetDefinitionId);
                    // An item is built only when GetStageStatusAsync returns at least one row for
                    // the definition; otherwise the definition is skipped.
                    if (stageResult.Rows.Count > 0)
                    {
                        long tagId = 0;

                        var targets = await this.GetTargetAsync(srequest, targetDefinitionInfo.Result.TargetDefinitionId, 0, ContactId);

                        // Yields one row per breakup tenure of the definition, in breakuptenureid
                        // order. Its target is the sum of this contact's targetvalue for that
                        // tenure, or 0 when the contact has none. This order fixes the position i
                        // that pairs each tenure with its AchievedN label below, so changing the
                        // ORDER BY changes which achieved value each tenure receives.
                        string tqry = "select * from (select btd.breakuptenureid, btd.breakuptenurename, coalesce((select sum(ct.targetvalue) from galmeliotm_contacttargets ct where contactid = @contactid and targetdefinitionid = btd.targetdefinitionid and breakuptenureid = btd.breakuptenureid), 0) as target, targetdefinitionid, fromdate, todate from galmeliotm_breakuptenuredates btd )q where targetdefinitionid = @targetdefinitionid order by breakuptenureid asc ";
                        List<Unibase.Data.Parameter> tparameter = new List<Unibase.Data.Parameter>();
                        tparameter.Add(new Unibase.Data.Parameter("@targetdefinitionid", TargetDefinitionId));
                        tparameter.Add(new Unibase.Data.Parameter("@contactid", ContactId));
                        System.Data.DataTable targetsList = await this.GetDataTableAsync(srequest, tqry, tparameter);
                        // column1 and column2 are PostgreSQL's default names for the VALUES
                        // columns built below. The outer select renames them to Achived (the
                        // value) and target (the label), and the loop reads those two aliases, so
                        // they must stay in step.
                        string sql = "select column1 as Achived, column2 as target, * from(SELECT TargetDefinitionId,";

                        // AllowOtherContacts chooses the grouping and filter column. 1 uses
                        // SalespersonId and 2 uses contactid. With any other value no column is
                        // added and the WHERE clause filters on the definition only.
                        if (targetDefinitionInfo.Result.AllowOtherContacts == 1)
                        {
                            sql += "SalespersonId,";
                        }
                        if (targetDefinitionInfo.Result.AllowOtherContacts == 2)
                        {
                            sql += "contactid,";
                        }

                        sql += "  unpvt.* FROM ( SELECT TargetDefinitionId, ";



                        if (targetDefinitionInfo.Result.AllowOtherContacts == 1)
                        {
                            sql += "SalespersonId,";
                        }
                        if (targetDefinitionInfo.Result.AllowOtherContacts == 2)
                        {
                            sql += "contactid,";
                        }

                        // Each AchievedN column is summed per definition, and also per salesperson
                        // or contact when AllowOtherContacts adds that column. The column is added
                        // both to the select list and to the GROUP BY, and the two must match for
                        // the query to be valid SQL.
                        sql += " sum(Achieved1) as Achieved1, sum(Achieved2) as Achieved2, sum(Achieved3) as Achieved3, sum(Achieved4) as Achieved4, sum(Achieved5) as Achieved5, sum(Achieved6) as Achieved6, sum(Achieved7) as Achieved7, sum(Achieved8) as Achieved8, sum(Achieved9) as Achieved9," +
     " sum(Achieved10) as Achieved10, sum(Achieved11) as Achieved11, sum(Achieved12) as Achieved12, sum(Achieved13) as Achieved13, sum(Achieved14) as Achieved14, sum(Achieved15) as Achieved15, sum(Achieved16) as Achieved16," +
     " sum(Achieved17) as Achieved17, sum(Achieved18) as Achieved18, sum(Achieved19) as Achieved19, sum(Achieved20) as Achieved20," +
     " sum(Achieved21) as Achieved21, sum(Achieved22) as Achieved22, sum(Achieved23) as Achieved23, sum(Achieved24) as Achieved24," +
     " sum(Achieved25) as Achieved25, sum(Achieved26) as Achieved26, sum(Achieved27) as Achieved27, sum(Achieved28) as Achieved28," +
     " sum(Achieved29) as Achieved29, sum(Achieved30) as Achieved30, sum(Achieved31) as Achieved31" +
    " FROM " +
    " galmeliotm_targetsvsachieve group by TargetDefinitionId ";

                        if (targetDefinitionInfo.Result.AllowOtherContacts == 1)
                        {
                            sql += ", SalespersonId ";
                        }
                        if (targetDefinitionInfo.Result.AllowOtherContacts == 2)
                        {
                            sql += ", contactid ";
                        }


                        // The lateral VALUES list turns each group's 31 summed columns into 31
                        // rows of (value, label). The definition id and ContactId are appended as
                        // literal text rather than bound, and the query runs without a parameter
                        // list.
                        sql += " ) p cross join lateral( values ( p.Achieved1, 'Achieved1') , (p.Achieved2, 'Achieved2') , (p.Achieved3, 'Achieved3') , (p.Achieved4, 'Achieved4') ,(p.Achieved5, 'Achieved5'), (p.Achieved6, 'Achieved6'), (p.Achieved7, 'Achieved7') , (p.Achieved8, 'Achieved8') , (p.Achieved9, 'Achieved9') , (p.Achieved10, 'Achieved10') , (p.Achieved11, 'Achieved11') , (p.Achieved12, 'Achieved12') , " +
" (p.Achieved13, 'Achieved13') , (p.Achieved14, 'Achieved14') , (p.Achieved15, 'Achieved15') , (p.Achieved16, 'Achieved16') , (p.Achieved17, 'Achieved17') , (p.Achieved18, 'Achieved18') , (p.Achieved19, 'Achieved19') , (p.Achieved20, 'Achieved20') , (p.Achieved21, 'Achieved21') , (p.Achieved22, 'Achieved22') , (p.Achieved23, 'Achieved23') , (p.Achieved24, 'Achieved24') , (p.Achieved25, 'Achieved25') , (p.Achieved26, 'Achieved26') , (p.Achieved27, 'Achieved27') , (p.Achieved28, 'Achieved28') , (p.Achieved29, 'Achieved29') , (p.Achieved30, 'Achieved30') , (p.Achieved31, 'Achieved31') ) as unpvt where targetdefinitionid = " + targetDefinitionInfo.Result.TargetDefinitionId.ToString() + " ";

                        if (targetDefinitionInfo.Result.AllowOtherContacts == 1)
                        {
                            sql += " and salespersonid = " + ContactId.ToString() + " ";
                        }
                        if (targetDefinitionInfo.Result.AllowOtherContacts == 2)
                        {
                            sql += " and contactid = " + ContactId.ToString() + " ";
                        }

                        // Dropping rows where column1 is null removes slots whose sum is null, for
                        // example when no source row holds a value for that slot.
                        sql += "   )t where column1 is not null ";

                        System.Data.DataTable achivedTargets = await this.GetDataTableAsync(srequest, sql);
                        // Breakupdatalist, AchivedList and AchieveStatus are filled in the same
                        // loop, so index i in each refers to the same tenure.
                        item.Breakupdatalist = new List<decimal>();
                        item.TargetDefinitionname = targetDefinitionInfo.Result.TargetDefinitionName;
                        item.AchivedList = new List<decimal>();
                        item.AchieveStatus = new List<decimal>();

                        if (targetsList.Rows.Count > 0)
                        {
                            // Only the first 31 tenures can find an achieved row, since labels
                            // stop at Achieved31; any later tenure keeps 0 achieved.
                            for (int i = 0; i < targetsList.Rows.Count; i++) //target loop
                            {

                                decimal target = Convert.ToDecimal(targetsList.Rows[i]["target"]);
                                item.Breakupdatalist.Add(target);
                                item.TotalT = item.TotalT + target;
                                decimal achiveTarget = new decimal();
                                // The ContactId filter, or the definition-only grouping, leaves a
                                // single group, so at most one row carries each label and
                                // FirstOrDefault finds it.
                                var achiveRow = achivedTargets.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToString(r["target"]) == "Achieved" + (i + 1).ToString());
                                if (achiveRow != null)
                                {
                                    // Achieved values are matched to breakup tenures by their
                                    // AchievedN label, the tenure's position plus one. A tenure
                                    // whose achieved row was dropped as null counts as 0 achieved.
                                    achiveTarget = Convert.ToDecimal(achiveRow["Achived"]);
                                }
                                item.AchivedList.Add(achiveTarget);
                                item.TotalA = item.TotalA + achiveTarget;
                                decimal percentage = new decimal();
                                // A tenure with a target of 0 reports 0 percent instead of
                                // dividing by zero. Example: target 50 and achieved 60 give 120,
                                // since values above target are not capped.
                                if (target > 0)
                                {
                                    percentage = (achiveTarget / target) * 100;
                                }

                                item.AchieveStatus.Add(percentage);
                            }

                        }

                        // Example: targets 100 and 50 with achieved 80 and 60 give TotalT 150,
                        // TotalA 140, PendingTarget 10 and AchievePercentage about 93.33,
                        // unrounded. PendingTarget goes negative when achievement exceeds target.
                        item.PendingTarget = item.TotalT - item.TotalA;
                        item.AchievePercentage = item.TotalT != 0 ? item.TotalA / item.TotalT * 100 : 0;
                        item.TagId = tagId;
                        item.TagName = targetDefinitionInfo.Result.TagName;
                        item.ParentId = 0;
                        // contactInfo.Result is read without a null check, so GetContactAsync must
                        // find the contact.
                        item.ContactName = contactInfo.Result.ContactName;
                        item.breakuplist = breakupList;
                        // The dates come from the first definition lookup, targetslist, while the
                        // name and tag come from the second lookup of the same id.
                        item.FromDate = targetslist.Result.FromDate;
                        item.ToDate = targetslist.Result.ToDate;
                        models.Add(item);
                    }
                    }
                }
                var AchievedTargets = JsonConvert.SerializeObject(models);

                return new SelectResponse<List<EmployeeTargets>>
                {
                    Result = models
                };
            }
            return SelectResponse<List<EmployeeTargets>>.CreateSuccessResponse("No Targets Found", null, 0);
        }
        /// <summary>
        /// Returns a flat list of EmployeesTarget nodes rooted at the current user, or at an
        /// admin-role user when the caller is an admin. The root and each employee for whom the
        /// sub-lookup below returns entries appear twice. A node whose id has a p suffix carries
        /// figures from the false variant of GetEmployeeTargetAsync and GetContactTargetAsync. A
        /// node with the plain id carries the true-variant figures.
        /// </summary>
        [SelectMethod(ApiName = "getemployeetargetvsachive", ParamName1 = "authToken", ParamName2 = "targetdefinitionid", AppName = "tm", Description = "to get employee target and achive details", UniqueName = "galmelio_tm_targets_getemployeetargetvsachive", MethodName = "getemployeetargetvsachive", ModuleName = "targets", PackageName = "galmelio")]
        public async Task<SelectResponse<List<EmployeesTarget>>> GetManagerwiseTargetvsAchiveAsync(SelectRequest srequest, string authToken, long TargetDefinitionId)
        {
            long pId = 0;
            List<EmployeesTarget> models = new List<EmployeesTarget>();
            decimal TotalTarget = new decimal();
            decimal achievedTarget = new decimal();
            decimal Percentage = new decimal();
            // pId starts as the caller's user id and is then used as the employee id in
            // GetEmployeeAsync and in the target calls.
            pId = srequest.Identity.UserId;
            var _identityManager = DependencyConfig.Resolve<IIdentityManager>();

            var userRoles = await _identityManager.GetUserRolesAsync(srequest, pId);

            // Matching is on the exact role name Admin. For such callers the report is built for
            // the first user the admin-role query returns, ordered by userid. At least one such
            // user must exist, because row 0 is read without a check.
            if (userRoles.Result.Exists(a => a.RoleName == "Admin"))
            {
                var parameter = new List<Unibase.Data.Parameter>();
                bool isadmin = true;
                var sql = new Select("unibasecmn_users u")
                    .Columns("u.userid")
                    .InnerJoin("unibasepermissions_userroles ur", Exp.EqColumns("ur.userid", "u.userid"))
                    .InnerJoin("unibasepermissions_roles r", Exp.EqColumns("r.roleid", "ur.roleid"))
                    .Where(Exp.Eq("r.isadminrole", isadmin)).OrderBy("u.userid", true);
                parameter.Add(new Unibase.Data.Parameter("@r.isadminrole", isadmin));
                var superAdmindt = await _dbContext.GetTableAsync(GetConnectionAsync(srequest), sql.ToString(), InstructionType.Text, parameter);
                pId = Convert.ToInt64(superAdmindt.Rows[0]["userid"].ToString());
            }
            // targetdef is used only to supply LobId to the employee query below.
            var targetdef = await this.GetTargetDefinitionAsync(srequest, TargetDefinitionId);

            // GetEmployeeAsync limits this to OnBoard employees. When it has no result, neither
            // root node is added, but the employee rows are still listed.
            var cuserinfo = await GetEmployeeAsync(srequest, pId);

            if (TargetDefinitionId != 0)
            {
                TotalTarget = await GetEmployeeTargetAsync(srequest, pId, TargetDefinitionId, false);
                achievedTarget = 0;
                Percentage = 0;

                // The achieved figure is fetched only for a nonzero target, so a zero target
                // leaves achieved and percentage at 0. Example: target 60 and achieved 45 give 75,
                // and 1 of 3 gives 33.33 after rounding to two places.
                if (TotalTarget != 0)
                {
                    achievedTarget = await GetContactTargetAsync(srequest, pId, TargetDefinitionId, false);
                    Percentage = TotalTarget != 0 ? Math.Round((achievedTarget / TotalTarget) * 100, 2) : 0;
                }
            }
            if (cuserinfo.Result != null)
            {
                // The p suffix gives the root's false-variant node an id distinct from its
                // plain-id node. ParentId null marks it as the top of the list.
                models.Add(new EmployeesTarget { EmployeeId = cuserinfo.Result.EmployeeId + "p", EmployeeName = cuserinfo.Result.EmployeeName, ParentId = null, TargetValue = TotalTarget, AchievedTarget = achievedTarget, Percentage = Percentage });
            }
            if (TargetDefinitionId != 0)
            {
                TotalTarget = await GetEmployeeTargetAsync(srequest, pId, TargetDefinitionId, true);
                achievedTarget = 0;
                Percentage = 0;

                if (TotalTarget != 0)
                {
                    achievedTarget = await GetContactTargetAsync(srequest, pId, TargetDefinitionId, true);
                    Percentage = TotalTarget != 0 ? Math.Round((achievedTarget / TotalTarget) * 100, 2) : 0;
                }
            }
            if (cuserinfo.Result != null)
            {
                // This node's ParentId is the root's own EmployeeId.
                models.Add(new EmployeesTarget { EmployeeId = cuserinfo.Result.EmployeeId.ToString(), EmployeeName = cuserinfo.Result.EmployeeName, ParentId = cuserinfo.Result.EmployeeId, TargetValue = TotalTarget, AchievedTarget = achievedTarget, Percentage = Percentage });
            }
            // When no target definition is found, the default LobId is passed.
            var Groupdt = await GetEmployeesAsync(srequest, pId, targetdef.Result != null ? targetdef.Result.LobId : default, null);

            // Each row must have non-null employeeid and managerid values, because Convert.ToInt64
            // throws on DBNull.
            for (int i = 0; i < Groupdt.Rows.Count; i++)
            {
                Int64 EmployeeId = Convert.ToInt64(Groupdt.Rows[i]["employeeid"]);
                string EmployeeName = Convert.ToString(Groupdt.Rows[i]["employeename"]);
                long ManagerId = Convert.ToInt64(Groupdt.Rows[i]["managerid"]);

                // When TargetDefinitionId is 0, this block is skipped. TotalTarget, achievedTarget
                // and Percentage then keep the values left by the previous row or by the root, and
                // the else branch reports those values.
                if (TargetDefinitionId != 0)
                {
                    TotalTarget = await GetEmployeeTargetAsync(srequest, EmployeeId, TargetDefinitionId, true);
                    achievedTarget = 0;
                    Percentage = 0;

                    if (TotalTarget != 0)
                    {
                        achievedTarget = await GetContactTargetAsync(srequest, EmployeeId, TargetDefinitionId, true);
                        Percentage = TotalTarget != 0 ? Math.Round((achievedTarget / TotalTarget) * 100, 2) : 0;
                    }
                }
                var emplist = await this.GetEmployeesAsync(srequest, EmployeeId);
                // Employees for whom this lookup returns at least one entry get two nodes, like
                // the root. All others get a single plain-id node under ManagerId with the
                // true-variant figures computed above.
                if (emplist.Result.Count > 0)
                {
                    // These calls run even when TargetDefinitionId is 0, unlike the root's calls
                    // and the block above.
                    TotalTarget = await GetEmployeeTargetAsync(srequest, EmployeeId, TargetDefinitionId, false);
                    achievedTarget = 0;
                    Percentage = 0;

                    if (TotalTarget != 0)
                    {
                        achievedTarget = await GetContactTargetAsync(srequest, EmployeeId, TargetDefinitionId, false);
                        Percentage = TotalTarget != 0 ? Math.Round((achievedTarget / TotalTarget) * 100, 2) : 0;
                    }
                    // The p node sits under ManagerId, and the plain-id node added next has
                    // ParentId equal to this employee's own id.
                    models.Add(new EmployeesTarget { EmployeeId = Convert.ToString(Groupdt.Rows[i]["employeeid"]) + "p", EmployeeName = EmployeeName, ParentId = ManagerId, TargetValue = TotalTarget, AchievedTarget = achievedTarget, Percentage = Percentage });

                    TotalTarget = await GetEmployeeTargetAsync(srequest, EmployeeId, TargetDefinitionId, true);
                    achievedTarget = 0;
                    Percentage = 0;

                    if (TotalTarget != 0)
                    {
                        achievedTarget = await GetContactTargetAsync(srequest, EmployeeId, TargetDefinitionId, true);
                        Percentage = TotalTarget != 0 ? Math.Round((achievedTarget / TotalTarget) * 100, 2) : 0;
                    }
                    models.Add(new EmployeesTarget { EmployeeId = EmployeeId.ToString(), EmployeeName = EmployeeName, ParentId = EmployeeId, TargetValue = TotalTarget, AchievedTarget = achievedTarget, Percentage = Percentage });
                }
                else
                {
                    models.Add(new EmployeesTarget { EmployeeId = EmployeeId.ToString(), EmployeeName = EmployeeName, ParentId = ManagerId, TargetValue = TotalTarget, AchievedTarget = achievedTarget, Percentage = Percentage });
                }

            }
            var json = JsonConvert.SerializeObject(models);
            return new SelectResponse<List<EmployeesTarget>>
            {
                Result = models
            };
        }
        /// <summary>
        /// The TargetDefinitionId string is compared for equality with TargetDefinitionName. Only
        /// this condition is passed to srequest.Filter, whereas the breakup-date and employee
        /// lookups read the current filter and AND their conditions onto it.
        /// </summary>
        [SelectMethod(ApiName = "gettargetdefinitiondetailsbytargetname", ParamName1 = "targetdefinitionname", AppName = "tm", Description = "get targetdefinition details by target name", UniqueName = "galmelio_tm_targets_gettargetdefinitiondetailsbytargetname", MethodName = "gettargetdefinitiondetailsbytargetname", ModuleName = "targets", PackageName = "galmelio")]
        public async Task<SelectResponse<TargetDefinition>> GetTargetDefinitionAsync(SelectRequest srequest, string TargetDefinitionId)
        {
            srequest.Filter(Exp.Eq(TargetDefinition.Property.TargetDefinitionName.ToString(), TargetDefinitionId));
            return await this.GetSingleAsync<TargetDefinition>(srequest);
        }
        /// <summary>
        /// Returns all columns of every unibasecmn_tags row whose tagname equals TagName. The table
        /// is empty when none match and can hold several rows if names repeat.
        /// </summary>
        public async Task<DataTable> GetTagByTagNameAsync(SelectRequest srequest, string TagName)
        {
            List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
            Select sql = new Select("unibasecmn_tags")
                .AllColumns()
                .Where("unibasecmn_tags.tagname", TagName);
            parameters.Add(new Unibase.Data.Parameter("@unibasecmn_tags.tagname", TagName));
            DataTable tagsDataTable = await this.GetDataTableAsync(srequest, sql, parameters);
            return tagsDataTable;
        }
        public async Task<SelectResponse<AliasManager>> GetAliasManagerAsync(SelectRequest srequest, long AliasManagerId)
        {
            // Sets the AliasManagerId condition as the request's filter, then loads a single
            // AliasManager record through GetSingleAsync.
            srequest.Filter(Exp.Eq(AliasManager.Property.AliasManagerId.ToString(), AliasManagerId));
            return await this.GetSingleAsync<AliasManager>(srequest);
        }
        public async Task<SelectResponse<TenureType>> GetTenureTypeAsync(SelectRequest srequest, long TenureTypeId)
        {
            // Builds the TenureTypeId condition and passes it to srequest.Filter before the
            // single-record load.
            Exp exp = Exp.Eq(TenureType.Property.TenureTypeId.ToString(), TenureTypeId);
            srequest.Filter(exp);
            return await this.GetSingleAsync<TenureType>(srequest);
        }
        public async Task<SelectResponse<BreakupTenures>> GetBreakupTenureTypeAsync(SelectRequest srequest, long BreakupTenureId)
        {
            // Loads the BreakupTenures record with the given BreakupTenureId, passing only that
            // condition to srequest.Filter.
            Exp exp = Exp.Eq(BreakupTenures.Property.BreakupTenureId.ToString(), BreakupTenureId);
            srequest.Filter(exp);
            return await this.GetSingleAsync<BreakupTenures>(srequest);
        }

        public async Task<SelectResponse<List<BreakupTenuresDates>>> GetBreakupTenureDatesAsync(SelectRequest srequest, long TargetDefinitionId)
        {

            // Starts from the request's current filter and ANDs the definition condition onto it,
            // so any filter the caller already set also narrows the list.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(BreakupTenuresDates.Property.TargetDefinitionId.ToString(), TargetDefinitionId);
            srequest.Filter(exp);
            var breakupTenureDatesInfo = await this.GetListAsync<BreakupTenuresDates>(srequest);
            return breakupTenureDatesInfo;
        }
        public async Task<SelectResponse<BreakupTenuresDates>> GetBreakupTenureDateAsync(SelectRequest srequest, long TargetDefinitionId, string BreakupTenureName)
        {

            // ANDs both the definition id and the exact tenure name onto the existing filter,
            // which selects one dated tenure of one definition.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(BreakupTenuresDates.Property.TargetDefinitionId.ToString(), TargetDefinitionId);
            exp &= Exp.Eq(BreakupTenuresDates.Property.BreakupTenureName.ToString(), BreakupTenureName);
            srequest.Filter(exp);
            return await this.GetSingleAsync<BreakupTenuresDates>(srequest);
        }
        public async Task<SelectResponse<EmployeeTarget>> GetEmployeeAsync(SelectRequest srequest, long EmployeeId)
        {

            // Only employees whose StageStatusName is exactly OnBoard match, combined with the
            // request's existing filter. GetManagerwiseTargetvsAchiveAsync relies on this result
            // to decide whether to add its root nodes.
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(EmployeeTarget.Property.StageStatusName.ToString(), "OnBoard");
            exp &= Exp.Eq(EmployeeTarget.Property.EmployeeId.ToString(),EmployeeId);
            srequest.Filter(exp);
            return await this.GetSingleAsync<EmployeeTarget>(srequest);
        }
    }
}
