/*
 * Synchronises one user's rows in UnibasePermissions_UserRoles with a pipe-delimited list of role
 * ids taken from a submitted form object. The public ExecuteAsync passes the request object and
 * default key to the private ExecuteAsync. That method reads roleid and userid, deletes the user's
 * rows whose role is not in the list, re-reads the roles left, and inserts only the listed roles
 * still missing. On success it sets roleid and userid to "0" and returns the object with the
 * default key. An empty role list returns an error response instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Core.Helpers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;

namespace Galmelio.CRM.Companies.ActionProviders
{
    public class RoleSettingPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.CRM.Providers.ActionProviders.RoleSettingPreActionProvider";
        public string FormActionName => "RoleSettings";
        public string Description => "Role Settings";
        public UniqueKey UniqueId => Actions.RoleSettings;
        
        public int ActionType => 1; 
        
        /// <summary>
        /// Worked example: roleid "|2|7|" for userid 10, where the user already has roles 2 and 4,
        /// deletes the role-4 row, finds role 2 already present, and inserts only role 7.
        /// </summary>
        async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, ExpandoObject obj,long defaultPKValue)
        {
            var selectRequest = SelectRequest.FromRequest(request);
            var _dbProvider = DependencyConfig.Resolve<IDbContext>();
            var tenant = GetConnection(request);
            IDictionary<string, dynamic> objInput = obj;
            
            var roles = objInput["roleid"].ToString();
            var users = objInput["userid"].ToString();
            // Strips the outer pipes before splitting, so "|3|5|" gives ["3","5"]. A blank value
            // or "||" gives [""], which the next check rejects. Doubled pipes leave empty entries,
            // which the later steps skip.
            var roleIds = roles.TrimStart('|').TrimEnd('|').Replace('|', ',').Split(',');
            if (roleIds[0].ToString() != "")
            {
                var filter = selectRequest.Filter();

                // Adds "role not in the list" and "same user" to the request's own filter, so the
                // select returns the rows to delete.
                filter = filter & !Exp.In("RoleId", roleIds);
                filter = filter & Exp.Eq("userid", Convert.ToInt64(users));
                var query = new Select().AllColumns().From("UnibasePermissions_UserRoles").Where(filter);
                var k = new List<Parameter>();
                k.Add(new Parameter("userid",
                Convert.ToInt64(users)));
                // Parameter names use the position in roleIds, so skipped empty entries leave gaps
                // in the numbering.
                for (int i = 0; i < roleIds.Length; i++)
                {
                    if (roleIds[i].ToString() != "")
                    {
                        k.Add(new Parameter("@RoleId_" + i, Convert.ToInt64(roleIds[i])));
                    }
                }
                DataTable data =await  GetDataTableAsync(selectRequest, query, k);
                var rows = data.ToJson();
                // Deletes one row per statement by its userroleid key; the affected-row count is
                // not checked.
                for(int i =0;i< rows.Count;i++)
                {
                    var id = "UnibasePermissions_UserRoles";
                    var key = "UserRoleId";
                  
                    string query1 = $"DELETE FROM {id} WHERE {key}=@PkId";
                    k = new List<Parameter>();
                    k.Add(new Parameter("@PkId", rows[i]["userroleid"]));
                    int rowsAffected =   await _dbProvider.ExecuteAsync(tenant, query1, InstructionType.Sql, k);
                    var result =  rowsAffected;
                }

                // Replaces the filter rather than adding to it, so the re-read sees every role the
                // user still has after the deletes.
                filter = Exp.Eq("userid", Convert.ToInt64(users));
                query = new Select().Columns("roleid").From("UnibasePermissions_UserRoles").Where(filter);
                k = new List<Parameter>();
                k.Add(new Parameter("UserId",
                Convert.ToInt64(users)));
                DataTable data1 = await GetDataTableAsync(selectRequest, query, k);
                rows = data1.ToJson();
                if (rows.Count > 0)
                {
                    // foreach keeps going through the original array even though roleIds is
                    // reassigned inside the loop. IndexOf removes the first match each time, so
                    // both copies of a duplicated id such as "3|3" are dropped when role 3 already
                    // exists.
                    foreach (var strArray in roleIds) 
                    {
                        for (int j = 0;j<rows.Count;j++)
                        {
                            var roleId = rows[j]["roleid"].ToString();
                            if (strArray == roleId)
                            {
                                int index = Array.IndexOf(roleIds, roleId);
                                var list = new List<string>(roleIds);
                                list.RemoveAt(index);
                                roleIds = list.ToArray();
                                
                            }
                        }
                    }
                }
                if (roleIds.Length != 0)
                {
                    foreach (var r in roleIds)
                    {
                        if (r != "")
                        {
                            // Each missing role is saved as a new identity row with id 0 and
                            // statusid 0, one SaveAsync call per non-empty id.
                            var isNewEntity = true;
                            var entityOptions = new EntityOptions
                            {
                                Id = 0,
                                IsIdentity = true,
                                IsNewEntity = isNewEntity,
                                TableName = "unibasepermissions_userroles",
                                PkColumn = "userroleid",
                                IsExcludeFromAudit = false
                            };
                            dynamic fields = new Dictionary<string, object>();
                            fields.Add("roleid",
                                Convert.ToInt64(r));
                            fields.Add("userid",
                                Convert.ToInt64(users));
                            fields.Add("__Id", 0);
                            fields.Add("__IsNewEntity", isNewEntity);
                            fields.Add("statusid", 0);

                            var result = await BaseManager._repository.SaveAsync(request, entityOptions, fields);
                        }
                    }
                }
            }
            else
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("", "Please select atleast one Role");
            }
            if (objInput.ContainsKey("roleid"))
            {
                // Converts "0" to long and back, so both fields end up as the string "0".
                objInput["roleid"] = Convert.ChangeType("0".ToString(), typeof(long)).ToString();
            }
            if (objInput.ContainsKey("userid"))
            {
                objInput["userid"] = Convert.ChangeType( "0".ToString(), typeof(long)).ToString();
            }
            var response = new FormActionResponse();
            response.Obj = objInput as ExpandoObject;
            response.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", response);
        }
        
        /// <summary>
        /// Entry point for the form framework; passes the provider object's RequestObject and
        /// DefaultPKValue through unchanged.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,FormActionProviderObject providerObject)
        {
            return await  ExecuteAsync(request, providerObject.RequestObject,providerObject.DefaultPKValue);
        }


        /// <summary>
        /// Limits the action to the Customers app key.
        /// </summary>
        public List<UniqueKey> AppliedApps => new() { Actions.Customers};
        
    }
}
