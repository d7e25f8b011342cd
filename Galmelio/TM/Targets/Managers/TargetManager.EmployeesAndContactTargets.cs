/*
 * Reads employees, target providers, contact targets and tags, and saves per-contact target values
 * for the target manager. Filtered lookups AND extra equality conditions onto the caller's
 * SelectRequest filter and then hand it to the base list or single loaders. Raw-SQL methods build
 * query text, some walking the manager hierarchy recursively, and run it through
 * base.GetDataTableAsync or _dbContext. SaveContactTargetAsync first calls CheckContactTargetAsync
 * on the tag, tenure, definition and contact key, so saving the same key again updates the
 * existing row instead of adding one. GetEmployeesByManagerIdAsync turns the DataTable overload of
 * GetEmployeesAsync into autocomplete options.
 */
using Unibase.Platform.Data;
using Unibase.Platform.Objects;
using Unibase.Platform.Managers;
using Galmelio.TM.Targets.Infos;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Exp = Unibase.Data.Expressions.Exp;
using DataExp = Unibase.Data.Expressions;
using System.Data;
using DAL = Unibase.Data;
using Newtonsoft.Json;
using Galmelio.TM.Objects.Targets.Entities;
using Newtonsoft.Json.Linq;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.DataSources.Attributes;
using System.Dynamic;
using Unibase.Core.Helpers.AutoComplete;
using Unibase.Platform.Membership.Managers;
using Unibase.Platform.Membership.Infos;
using Unibase.Dependency;
using Galmelio.TM.Objects.Targets.Requests;
using Galmelio.CRM.Contacts.Infos;
using System.Text.Json;
using Unibase.Core.Helpers;
using ContactTarget = Galmelio.TM.Targets.Infos.ContactTarget;

namespace Galmelio.TM.Targets.Managers
{
    internal partial class TargetManager : BaseManager, ITargetManager
    {
        /// <summary>
        /// Combines the caller's existing filter with the ManagerId and "OnBoard" stage-status
        /// conditions using AND, so caller filters can only narrow the result. The combined filter
        /// is written back into the passed request, so the caller's object still carries it after
        /// the call.
        /// </summary>
        public async Task<SelectResponse<List<EmployeeTarget>>> GetEmployeesAsync(SelectRequest srequest, long ManagerId)
        {
            Exp filternew = srequest.Filter();
            filternew &= Exp.Eq(Infos.EmployeeTarget.Property.ManagerId.ToString(), ManagerId);
            filternew &= Exp.Eq(Infos.EmployeeTarget.Property.StageStatusName.ToString(), "OnBoard");

            srequest.Filter(filternew);

            var employeeInfo = await base.GetListAsync<EmployeeTarget>(srequest);

            return employeeInfo;
        }
        /// <summary>
        /// Paging, sorting and filtering come entirely from the caller's request, which is passed
        /// through unchanged.
        /// </summary>
        public async Task<SelectResponse<List<TargetProvider>>> GetTargetProvidersListAsync(SelectRequest srequest)
        {
            var targetProvidersList = await base.GetListAsync<TargetProvider>(srequest);

            return targetProvidersList;
        }
        /// <summary>
        /// Sets only the id condition on the request, without first reading the existing filter as
        /// the other lookups here do.
        /// </summary>
        public async Task<SelectResponse<TargetProvider>> GetTargetProviderAsync(SelectRequest srequest, long TargetlProviderId)
        {
            srequest.Filter(Exp.Eq(TargetProvider.Property.TargetProviderId.ToString(), TargetlProviderId));

            return await base.GetSingleAsync<TargetProvider>(srequest);
        }
        /// <summary>
        /// No BreakupTenureId condition is added, so one row per breakup tenure can come back for
        /// the same definition, tag and contact.
        /// </summary>
        public async Task<SelectResponse<List<ContactTarget>>> GetTargetAsync(SelectRequest srequest, long TargetDefinitionId, long TagId, long ContactId)
        {
            Exp filternew = srequest.Filter();
            filternew &= Exp.Eq(ContactTarget.Property.TargetDefinitionId.ToString(), TargetDefinitionId);
            filternew &= Exp.Eq(ContactTarget.Property.TagId.ToString(), TagId);
            filternew &= Exp.Eq(ContactTarget.Property.ContactId.ToString(), ContactId);
            srequest.Filter(filternew);

            return await base.GetListAsync<ContactTarget>(srequest);
        }
        /// <summary>
        /// Matches on the same four-part key that SaveContactTargetAsync uses to detect an existing
        /// row. Returns null, not an empty response, when nothing matches, and only the first row
        /// when several do, so callers must check for null.
        /// </summary>
        public async Task<SelectResponse<ContactTarget>> CheckContactTargetAsync(SelectRequest srequest, long TagId, int BreakupTenureId, long TargetDefinitionId, long ContactId)
        {
            Exp filternew = srequest.Filter();
            filternew &= Exp.Eq(ContactTarget.Property.TagId.ToString(), TagId);
            filternew &= Exp.Eq(ContactTarget.Property.BreakupTenureId.ToString(), BreakupTenureId);
            filternew &= Exp.Eq(ContactTarget.Property.TargetDefinitionId.ToString(), TargetDefinitionId);
            filternew &= Exp.Eq(ContactTarget.Property.ContactId.ToString(), ContactId);
            srequest.Filter(filternew);

            var contactTargetsListInfo = await base.GetListAsync<ContactTarget>(srequest);
            if (contactTargetsListInfo.Result.Count > 0)
            {
                return new SelectResponse<ContactTarget>
                {
                    Result = contactTargetsListInfo.Result[0]
                };
            }
            else return null;

        }

        public async Task<DataTable> GetEmployeesAsync(SelectRequest srequest, long ManagerId, long LoBId, string Term = null)
        {

            // The inner subquery builds full names from first and last name and joins the employee
            // table to itself to get the manager's name. Because that self join is a left join,
            // employees without a matching manager row are kept. The distinct on EmployeeId
            // removes the duplicates that arise when an employee matches several tag or LoB rows.
            string sql = @"select employeeid,employeename,managerid,managername,code from (select * from (WITH RECURSIVE subordinates AS(
	SELECT
*
FROM(select galmeliocrm_employees.employeeid, concat(galmeliocrm_employees.firstname, ' ', galmeliocrm_employees.lastname) AS  EmployeeName, galmeliocrm_employees.managerid as managerid, concat(managers.firstname, ' ', managers.lastname) AS managername, galmeliocrm_employees.code as code,galmeliocrm_employees.stageid from galmeliocrm_employees left join galmeliocrm_employees managers on managers.employeeid = galmeliocrm_employees.managerid)GalmelioCrm_Employees
    WHERE
        managerid = @managerid
UNION
    all 
    SELECT
        e.*
    FROM(select galmeliocrm_employees.employeeid, concat(galmeliocrm_employees.firstname, ' ', galmeliocrm_employees.lastname) AS  EmployeeName, galmeliocrm_employees.managerid as managerid, concat(managers.firstname, ' ', managers.lastname) AS managername, galmeliocrm_employees.code as code,galmeliocrm_employees.stageid from galmeliocrm_employees left join galmeliocrm_employees managers on managers.employeeid = galmeliocrm_employees.managerid) e
    INNER JOIN subordinates e2   
    on e.ManagerId = e2.EmployeeId inner join unibasecmn_groupwisetags t on e2.EmployeeId = t.RefId inner join galmeliocmn_lobs on galmeliocmn_lobs.taggroupid = t.taggroupid)
SELECT distinct(EmployeeId), EmployeeName, ManagerId, ManagerName, code,stageid
from subordinates inner join unibasecmn_groupwisetags t on t.RefId = EmployeeId inner join galmeliocmn_lobs on galmeliocmn_lobs.taggroupid = t.taggroupid
) as q 
join unibase_stages as stgs on q.stageid = stgs.stageid
join unibase_stagestatus stus on stus.stagestatusid = stgs.stagestatusid where stus.stagestatusname = 'OnBoard')qq";
            // The term condition is appended after the outer alias qq, so it filters on the final
            // employeename column. ilike makes the match case-insensitive, so "jo" matches both
            // "John" and "Major". The literal string "undefined" is handled the same as an empty
            // term.
            if (!string.IsNullOrEmpty(Term) && Term != "undefined")
                sql = sql + @" where employeename ilike '%' || @term || '%' ";
            // A null Term is bound as an empty string. The @term value only matters when the where
            // clause above was appended.
            List<DAL.Parameter> parameters = new List<DAL.Parameter>
            {
                new DAL.Parameter("@managerid", ManagerId),
                new DAL.Parameter("@lobid", LoBId),
                new DAL.Parameter("@term", Term ?? string.Empty)
            };

            var employeesdt = await base.GetDataTableAsync(srequest, sql, parameters);
            return employeesdt;
        }
        /// <summary>
        /// Registers the method as the "getemployeesbymanageridautocomplete" select API, whose
        /// managerid, term and authtoken parameters map onto the method arguments.
        /// </summary>
        [SelectMethod(ApiName = "getemployeesbymanageridautocomplete", AppName = "tm", Description = "get employees by managerid autocomplete", UniqueName = "galmelio_tm_targets_employeesbymanageridautocomplete", MethodName = "getemployeesbymanageridautocomplete", ModuleName = "targets", PackageName = "galmelio", ParamName1 = "managerid", ParamName2 = "term", ParamName3 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> GetEmployeesByManagerIdAsync(SelectRequest srequest, long ManagerId, string term, string authToken)
        {
            var responseResult = new SelectResponse<List<Option>>();

            // The identity manager is resolved from the dependency container on every call.
            var _identityManager = DependencyConfig.Resolve<IIdentityManager>();

            // Roles are read for the user whose id is ManagerId, not for the identity on the
            // request.
            var userRoles = await _identityManager.GetUserRolesAsync(srequest, ManagerId);

            // When that user holds a role named "Admin", ManagerId is replaced by a user id taken
            // from users holding a role with isadminrole set. The hierarchy walk below then starts
            // from that user instead.
            if (userRoles.Result.Exists(a => a.RoleName == "Admin"))
            {
                List<DAL.Parameter> parameter = new List<DAL.Parameter>();
                bool isadmin = true;
                var sql =
                      new Select("unibasecmn_users u")
                      .Columns("u.userid")
                      .InnerJoin("unibasepermissions_userroles ur", Exp.EqColumns("ur.userid", "u.userid"))
                      .InnerJoin("unibasepermissions_roles r", Exp.EqColumns("r.roleid", "ur.roleid"))
                      .Where(Exp.Eq("r.isadminrole", isadmin))
                      .OrderBy("u.userid", true);
                parameter.Add(new DAL.Parameter("@r.isadminrole", isadmin));

                var superAdmindt = await _dbContext.GetTableAsync(
                            GetConnectionAsync(srequest), sql.ToString(),
                            DAL.Enums.InstructionType.Sql, parameter);

                // Uses the first row of the result ordered by u.userid.
                ManagerId = Convert.ToInt64(superAdmindt.Rows[0]["userid"].ToString());
            }

            // Passes LoBId as 0 and forwards the search term unchanged.
            var autoRes = await GetEmployeesAsync(srequest, ManagerId, 0, term);

            long employeeId = 0;
            string employeeName = "";

            List<Option> options = new List<Option>();
            // Each row becomes an option whose text is the employee name and whose value is the id
            // as a string. Zero rows produce a single "Employee not found" option with an empty
            // value. TotalRecords is therefore 3 for three matches but 1 when nothing matches. A
            // null table leaves the list empty, giving a count of 0.
            if (autoRes != null)
            {
                if (autoRes.Rows.Count > 0)
                {
                    for (int i = 0; i < autoRes.Rows.Count; i++)
                    {
                        DataRow dr = autoRes.Rows[i];
                        employeeId = Convert.ToInt64(dr["employeeid"].ToString());
                        employeeName = dr["employeename"].ToString();

                        options.Add(new Option(employeeName, employeeId.ToString()));
                    }
                }
                else
                {
                    options.Add(new Option("Employee not found", ""));
                }
            }

            responseResult.Result = options;
            responseResult.TotalRecords = options.Count;

            return responseResult;
        }
        /// <summary>
        /// Inserts or updates the target value for one tag, tenure, definition and contact
        /// combination.
        /// </summary>
        public async Task<ActionResponse<ContactTarget>> SaveContactTargetAsync(ActionRequest arequest, global::Galmelio.TM.Objects.Targets.Requests.ContactTarget obj)
        {
            // The lookup shares the action's transaction and identity, so it sees rows already
            // written within the same transaction.
            var srequest = new SelectRequest(arequest.Transaction) { Identity = arequest.Identity };
            var contactTargetInfo = await CheckContactTargetAsync(srequest, obj.TagId, obj.BreakupTenureId, obj.TargetDefinitionId, obj.ContactId);

            // When a row with the same key exists, its id replaces whatever ContactTargetId the
            // caller sent, so the same key never gets a second row.
            if (contactTargetInfo != null)
            {
                if (contactTargetInfo.Result.ContactTargetId != 0)
                {
                    obj.ContactTargetId = contactTargetInfo.Result.ContactTargetId;
                }
            }

            // With no existing row and a zero value there is nothing to store, so success is
            // returned without writing. An existing row saved with zero is still updated to zero,
            // not removed.
            if (obj.ContactTargetId == 0 && obj.TargetValue == decimal.Zero)
            {
                return ActionResponse<ContactTarget>.CreateSuccessResponse("Target Saved Successfully",null);
            }
            else
            {

                ContactTargetEntity entity;

                // A new entity is flagged with __IsNewEntity so the repository inserts it.
                // Otherwise the stored entity is loaded first and then updated.
                if (obj.ContactTargetId == 0)
                {
                    entity = new ContactTargetEntity
                    {
                        __IsNewEntity = true
                    };
                }
                else
                {
                    entity = await _repository.GetAsync<ContactTargetEntity>(
                                        srequest, obj.ContactTargetId);
                }

                // All five key and value fields are overwritten from the request, whether the
                // entity is new or loaded.
                entity.TagId = obj.TagId;
                entity.BreakupTenureId = obj.BreakupTenureId;
                entity.TargetDefinitionId = obj.TargetDefinitionId;
                entity.TargetValue = obj.TargetValue;
                entity.ContactId = obj.ContactId;

                var eentity = await _repository.SaveAsync(
                                arequest,
                                entity);
                // A nonzero __Id after saving counts as success. Neither success path returns a
                // payload.
                if (eentity.Result.__Id != 0)
                {
                    return ActionResponse<ContactTarget>.CreateSuccessResponse("Target Saved Successfully", null);
                }
                else return ActionResponse<ContactTarget>.CreateErrorResponse("1", "Target updated failed");
            }

        }

        /// <summary>
        /// Looks up tags by exact name, binding a null name as an empty string. Each matching row
        /// yields a Tag with only TagId set. When nothing matches, the result is an empty list, not
        /// null.
        /// </summary>
        public async Task<SelectResponse<List<Tag>>> GetTagAsync(SelectRequest srequest, string TagName, long LoBId)
        {
            string sql = "select * from unibasecmn_tags where tagname = @tagname ";

            List<DAL.Parameter> parameters = new List<DAL.Parameter>
            {
                new DAL.Parameter("@tagname", TagName ?? string.Empty)
            };
            var tagsdt = await base.GetDataTableAsync(srequest, sql, parameters);
            var tagString = await _dbContext.GetTableAsync(
                              GetConnectionAsync(srequest), sql,
                              DAL.Enums.InstructionType.Sql, parameters);

            List<Tag> tagItems = new();

            if (tagString.Rows.Count > 0)
            {
                for (int i = 0; i < tagString.Rows.Count; i++)
                {
                    Tag item = new();

                    item.TagId = Convert.ToInt64(tagsdt.Rows[i]["tagid"]);
                    tagItems.Add(item);
                }
            }
            var response = new SelectResponse<List<Tag>>
            {
                Result = tagItems
            };
            return response;
        }
        /// <summary>
        /// Sums TargetValue for one target definition. When Individual is true, only the contact's
        /// own rows are counted. When it is false, the contact's rows are counted together with
        /// those of every employee below it in the ManagerId chain, with ContactId treated as an
        /// employee id. For example, if A manages B and B manages C, passing A with Individual
        /// false sums the rows of A, B and C.
        /// </summary>
        public async Task<decimal> GetEmployeeTargetAsync(SelectRequest srequest, long ContactId, long TargetDefinitionId, bool Individual = true)
        {
            string sql = "select sum(TargetValue) as TargetValue from galmeliotm_contacttargets where TargetDefinitionId=@TargetDefinitionId and ";
            if (Individual)
                sql = sql + " ContactId=@ContactId ";
            else sql = sql + " (ContactId in(select Employeeid from (WITH recursive EntityChildren AS ( SELECT * FROM galmeliocrm_employees WHERE ManagerId = @ContactId UNION ALL SELECT e.* FROM galmeliocrm_employees e INNER JOIN EntityChildren e2 on e.ManagerId = e2.EmployeeId ) SELECT* from EntityChildren) q ) or ContactId=@ContactId )";
            List<DAL.Parameter> parameters = new List<DAL.Parameter>
            {
                new DAL.Parameter("@ContactId", ContactId),
                new DAL.Parameter("@TargetDefinitionId", TargetDefinitionId)
            };
            var targetdt = await base.GetDataTableAsync(srequest, sql, parameters);
            decimal targetValue = default;
            // SUM over no matching rows still returns one row, holding NULL. DBNull.ToString()
            // gives an empty string, so that case yields 0 instead of failing in
            // Convert.ToDecimal.
            if (targetdt.Rows.Count > 0)
            {
                if (targetdt.Rows[0]["TargetValue"].ToString() != "")
                {
                    targetValue = Convert.ToDecimal(targetdt.Rows[0]["TargetValue"]);
                }
            }
            return targetValue;
        }
        /// <summary>
        /// Same sum as the individual case of GetEmployeeTargetAsync, with the definition id taken
        /// from the info object.
        /// </summary>
        public async Task<decimal> GetCustomerTargetAsync(SelectRequest srequest, Infos.TargetDefinition TargetDefinitionInfo, long ContactId)
        {
            string sql = "select sum(TargetValue) as TargetValue from galmeliotm_contacttargets where TargetDefinitionId=@TargetDefinitionId and  ContactId=@ContactId";
            List<DAL.Parameter> parameters = new List<DAL.Parameter>
                {
                    new DAL.Parameter("@ContactId", ContactId),
                    new DAL.Parameter("@TargetDefinitionId", TargetDefinitionInfo.TargetDefinitionId)
                };
            var targetdt = await base.GetDataTableAsync(srequest, sql, parameters);

            decimal targetValue = default;
            if (targetdt.Rows.Count > 0)
            {
                // An empty string here means the sum was NULL because no rows matched, so the
                // default of 0 is kept.
                if (targetdt.Rows[0]["TargetValue"].ToString() != "")
                {
                    targetValue = Convert.ToDecimal(targetdt.Rows[0]["TargetValue"]);
                }
            }
            return targetValue;
        }

        /// <summary>
        /// Returns contacts that are organizations tagged under the given parent root tag and whose
        /// stage status has refstatusid 3. Each contact comes with its summed target for the
        /// definition.
        /// </summary>
        public async Task<SelectResponse<List<Contact>>> GetContactsbyTagParentIdAsync(SelectRequest srequest, long ContactTagParentId, long contactid, long TargetDefintionId = 0)
        {
            var isSuperAdmin = srequest.Identity.IsAdmin;

            // The definition condition sits in the left join's ON clause rather than in WHERE.
            // Contacts with no rows, or only rows for other definitions, therefore still appear,
            // with a target of 0 through COALESCE.
            string sql = "select * from (select ct.contactid,ct.ContactName,ct.CIN,COALESCE(sum(cta.TargetValue),0) as targetvalue from galmeliocrm_contacts ct inner join unibasecmn_tagitems ti on ct.ContactId=ti.RefId left join galmeliotm_contacttargets cta on cta.ContactId=ct.ContactId and cta.targetdefinitionid=" + TargetDefintionId.ToString() + " " +
                          "inner join galmeliocrm_organizations o on ct.contactid = o.organizationid inner join unibase_stages s on o.stageid = s.stageid inner join unibase_stagestatus ss on s.stagestatusid = ss.stagestatusid ";
            // For non-admin identities, an inner join keeps only contacts whose default address
            // has a manager row with EmployeeId equal to contactid.
            if (!isSuperAdmin)
            {
                sql = sql + "inner join (SELECT max(GalmelioCrm_Managers.EmployeeId) as salespersonid, bc.ContactId " +
                          " FROM GalmelioCrm_Contacts bc INNER JOIN  GalmelioCrm_ContactAddress ON bc.ContactId = GalmelioCrm_ContactAddress.ContactId and bc.defaultaddressid= GalmelioCrm_ContactAddress.ContactAddressId inner join GalmelioCrm_Managers ON GalmelioCrm_ContactAddress.ContactAddressId= GalmelioCrm_Managers.ContactAddressId where GalmelioCrm_Managers.EmployeeId =" + contactid.ToString() + " group by bc.ContactId) q on q.contactid=ct.contactid ";
            }
            // ORDER BY (targetvalue = 0) puts false before true in PostgreSQL, so contacts with a
            // nonzero target come first, highest first, followed by those at zero. For example,
            // targets 0, 50 and 200 come back as 200, 50, 0.
            sql = sql + " where ti.TagId in(select TagId from unibasecmn_tags where ParentRootId = " + ContactTagParentId.ToString() + " ) and ss.refstatusid = 3 group by ct.ContactName,ct.CIN,ct.contactid) q ORDER BY (targetvalue = 0),targetvalue desc";

            // All values are formatted from long arguments straight into the SQL text, so the
            // parameter list is empty.
            List<DAL.Parameter> parameters = new List<DAL.Parameter>
            {
            };
            var contatInfo = await _dbContext.GetJsonAsync(
                              GetConnectionAsync(srequest), sql,
                              DAL.Enums.InstructionType.Sql, parameters);

            var jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            // The JSON from GetJsonAsync is deserialized into List<Contact>. The as-cast leaves
            // Result null if the helper returns any other type.
            var allContctInfo = JsonHelper.DeserializeJson(contatInfo.Data, typeof(List<Contact>));
            var response = new SelectResponse<List<Contact>>
            {
                Result = allContctInfo as List<Contact>
            };

            return response;
        }

        /// <summary>
        /// Unlike GetContactsbyTagParentIdAsync, the target table is inner joined, and the
        /// definition and TargetValue &gt; 0 conditions are in WHERE. Only contacts with at least
        /// one positive row for the definition are returned, and only positive rows are summed. No
        /// ordering is applied.
        /// </summary>
        public async Task<SelectResponse<List<Contact>>> GetAchievedContactsbyTagParentIdAsync(SelectRequest srequest, long ContactTagParentId, long contactid, long TargetDefintionId)
        {
            var isSuperAdmin = srequest.Identity.IsAdmin;

            string sql = "select ct.contactid,ct.ContactName,ct.CIN,COALESCE(sum(cta.TargetValue),0) as targetvalue from galmeliocrm_contacts ct inner join unibasecmn_tagitems ti on ct.ContactId=ti.RefId inner join galmeliotm_contacttargets cta on cta.ContactId=ct.ContactId " +
                          "inner join galmeliocrm_organizations o on ct.contactid = o.organizationid inner join unibase_stages s on o.stageid = s.stageid inner join unibase_stagestatus ss on s.stagestatusid = ss.stagestatusid";
            // The same salesperson restriction as in GetContactsbyTagParentIdAsync applies to
            // non-admin identities.
            if (!isSuperAdmin)
            {
                sql = sql + " inner join (SELECT  max(GalmelioCrm_Managers.EmployeeId) as salespersonid, bc.ContactId " +
                                "FROM GalmelioCrm_Contacts bc INNER JOIN  GalmelioCrm_ContactAddress ON bc.ContactId = GalmelioCrm_ContactAddress.ContactId and bc.defaultaddressid= GalmelioCrm_ContactAddress.ContactAddressId inner join GalmelioCrm_Managers ON GalmelioCrm_ContactAddress.ContactAddressId= GalmelioCrm_Managers.ContactAddressId where GalmelioCrm_Managers.EmployeeId = " + contactid.ToString() + " group by bc.ContactId)q on q.contactid=ct.contactid  ";
            }
            sql = sql + " where ti.TagId in(select TagId from unibasecmn_tags where ParentRootId = " + ContactTagParentId.ToString() + " ) and ss.refstatusid = 3 and cta.TargetValue > 0 and cta.targetdefinitionid=" + TargetDefintionId.ToString() + " group by ct.ContactName,ct.CIN,ct.contactid";

            List<DAL.Parameter> parameters = new List<DAL.Parameter>
            {
            };
            var contatInfo = await _dbContext.GetJsonAsync(
                              GetConnectionAsync(srequest), sql,
                              DAL.Enums.InstructionType.Sql, parameters);

            var jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            // Deserialized in the same way as in GetContactsbyTagParentIdAsync, so Result is null
            // if the helper returns any type other than List<Contact>.
            var allContctInfo = JsonHelper.DeserializeJson(contatInfo.Data, typeof(List<Contact>));
            var response = new SelectResponse<List<Contact>>
            {
                Result = allContctInfo as List<Contact>
            };

            return response;
        }
    }
}
