/*
 * Checks and adjusts an employee form's fields before they are saved. It returns an error response
 * at the first failed check, or a success response carrying the edited field dictionary. It edits
 * the request object in place: it resets dependent ids, enforces rules for phone, OTP, designation
 * and manager, and checks names, dates and address names. For an existing employee it records the
 * current manager, attaches the stored address id and inserts any missing user-role rows taken
 * from the designation's default roles. For a new employee it checks that the email and phone are
 * not already in use. The second overload only unpacks a provider object into the first.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Core.Helpers;
using Newtonsoft.Json;
using Galmelio.CRM.Places.Infos;
namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class EmployeePreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => this.GetType().AssemblyQualifiedName;
        public string FormActionName => "EmployeePreAction";
        public string Description => "Employee Pre Action";
        public UniqueKey UniqueId => Actions.EmployeePreAction;

        public int ActionType => 1;
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            // param is obj seen as a dictionary, so every later assignment or Add changes obj
            // itself, and the success response returns those changes.
            var param = obj as IDictionary<string, object>;
            var dbContext = DependencyConfig.Resolve<IDbContext>();
            var selectRequest = SelectRequest.FromRequest(request);

            // The reset applies only when the key is sent and its value is exactly the empty
            // string.
            if (param.ContainsKey("weburl"))
            {
                if (param["weburl"].ToString() == "")
                {
                    param["urlnameid"] = 0;
                }
            }
            // An empty email zeroes both email link ids and also skips the new-employee email
            // uniqueness check further down.
            var email = param["emailaddress"].ToString();
            if (email == null || email == "")
            {
                param["emails_contactid"] = 0;
                param["emailnameid"] = 0;
            }

            if (string.IsNullOrEmpty(param["phonenumber"].ToString()))
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse($"", "Mobile Number should mandatory.");
            }

            // The OTP rule applies only when both keys are sent. Convert.ToBoolean accepts "true"
            // or "false" in any case, and any other text throws a FormatException.
            if (param.ContainsKey("otp") && param.ContainsKey("isverified"))
            {
                if (!string.IsNullOrEmpty(param["otp"].ToString()) && !Convert.ToBoolean(param["isverified"].ToString()))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Otp Not Verified ", null);
                }
            }
            // Designation and manager are required only when the form sends those keys, and an
            // empty value is rejected.
            if (param.ContainsKey("designationid"))
            {
                if (string.IsNullOrEmpty(param["designationid"].ToString()))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse($"1", "Designation is required", null);
                }
            }
            if (param.ContainsKey("managerid"))
            {
                if (string.IsNullOrEmpty(param["managerid"].ToString()))
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse($"1", "Manager is required", null);
                }
            }

            var ContactManager = DependencyConfig.Resolve<IContactManager>();

            // A missing managerid counts as 0. employeeid must be present and numeric, and 0 takes
            // the new-employee path throughout this method.
            long managerassigneeId = param.ContainsKey("managerid") ? Convert.ToInt64(param["managerid"].ToString()) : 0;
            long employeeid = Convert.ToInt64(param["employeeid"].ToString());


            //==========Preventing same employee user to assign as manager============//
            if (employeeid != 0 && managerassigneeId != 0)
            {
                // The self-manager check runs only when both ids are non-zero; for example,
                // employeeid 42 with managerid 42 is rejected.
                if (employeeid == managerassigneeId)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "can't assign same user as manager.", null);
                }
            }
            //----------------------End------------------------------------------------//

            #region check for Duplicate Employee CheckValidation
            var FirstName = "";
            var LastName = "";
            var Name = "";
            // Name is "First Last" when a lastname key exists, otherwise just the first name. It
            // is trimmed before lookup, so firstname "Ann" with an empty lastname searches for
            // "Ann".
            if (param.ContainsKey("lastname"))
            {
                FirstName = param["firstname"].ToString();
                LastName = param["lastname"].ToString();
                Name = FirstName + ' ' + LastName;
            }
            else
            {
                FirstName = param["firstname"].ToString();
                Name = FirstName;
            }
            var employeeData = await ContactManager.GetEmployeeByNameAsync(selectRequest, Name.Trim());

            // A new employee is rejected on any name match. An existing employee with a match is
            // compared with its own stored record instead. Because && binds tighter than ||, a
            // change to the first name is rejected, while a last-name change is rejected only when
            // the stored last name is not null. An unchanged name passes even though the lookup
            // finds the employee itself.
            if (employeeid == 0 && employeeData.Result != null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", FirstName + "  " + LastName + " Already Exist.", null);
            }
            else if (employeeid != 0 && employeeData.Result != null)
            {

                var employeeData1 = await ContactManager.GetEmployeeAsync(selectRequest, employeeid);
                if (FirstName != employeeData1.Result.FirstName || LastName != employeeData1.Result.LastName && employeeData1.Result.LastName != null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", FirstName + "  " + LastName + " Already Exist.", null);
                }
            }
            #endregion check for Duplicate Employee
            var gendob = param["dob"].ToString();
            var joindate = param["joindate"].ToString();
            
            // The check is skipped when both dates are "1901/01/01" or both are "0001/01/01", and
            // also when either value is empty or the join date is one of the 1901 values. Parsing
            // uses the current culture. For example, dob "1990/05/01" with join "1985/01/01" fails
            // as greater, and identical values fail as equal.
            if ((gendob == "1901/01/01" && joindate == "1901/01/01") != true && (joindate == "0001/01/01" && gendob == "0001/01/01") != true)
            {
                if (gendob != "" && joindate != "" && joindate != "01-01-1901 00:00:00" && joindate != "1901/01/01")
                {
                    if (Convert.ToDateTime(gendob) > Convert.ToDateTime(joindate) == true)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse($"", "Date of Birth cannot be greater than Date of Join");
                    }
                    if (Convert.ToDateTime(gendob) == Convert.ToDateTime(joindate) == true)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse($"", "Date of Birth cannot be equal to Date of Join");
                    }
                }
            }


            string addresslist = "";
            // Addresses arrive as a JSON array. Names are grouped case-insensitively, so "Home"
            // and "home" form a group of two, which is rejected.
            if (param.ContainsKey("Address"))
            {
                addresslist = param["Address"].ToString();
            }
            if (addresslist != "")
            {


                var finaladdress = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Address>>(addresslist);
                var lstRes = finaladdress.GroupBy(u => u.AddressName.ToLower()).Select(grp => grp.ToList()).ToList();
                for (int i = 0; i < lstRes.Count; i++)
                {
                    if (lstRes[i].Count > 1)
                    {

                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Address Name Already exists ", null);

                    }
                }
            }

            // For an existing employee with contactid 0, contactid takes the employee id.
            // contactid must be present in that case, and contactemailid is added as 0 only if it
            // is absent.
            if (param.ContainsKey("employeeid"))
            {
                var designation = Convert.ToInt64(param["employeeid"].ToString());
                var designation1 = Convert.ToInt64(param["contactid"].ToString());
                if (designation != 0 && designation1 == 0)
                {
                    param["contactid"] = (Convert.ToInt64(param["employeeid"]));
                    if (!param.ContainsKey("contactemailid"))
                    {
                        param.Add("contactemailid", 0);
                    }

                }
            }


            #region Employee reporting manager
            var empuserid = Convert.ToInt64(param["employeeid"].ToString());

            if (Convert.ToInt64(empuserid) != 0)
            {
                var employeeResponse = await ContactManager.GetEmployeeAsync(selectRequest, Convert.ToInt64(empuserid));
                // Dictionary Add throws if oldManagerUserId is already present, so the form must
                // not send that key.
                if (employeeResponse.Result.ManagerId != 0)
                {
                    param.Add("oldManagerUserId", employeeResponse.Result.ManagerId);
                }
                //-----Address reporting manager------//
                if (param.ContainsKey("Address"))
                {

                    if (param["Address"].ToString() != "")
                    {
                        // Only the first address is used. tt is its field dictionary, and Address
                        // is rewritten below as a one-element array holding just that entry.
                        var des1 = JsonHelper.DeserializeJson(param["Address"].ToString(), typeof(List<object>)) as List<object>;
                        dynamic dydes = des1.Count > 0 ? JsonHelper.DeserializeJson(des1[0].ToString(), typeof(ExpandoObject)) : null;
                        var tt = dydes as IDictionary<String, Object>;
                        var custFields1 = new List<IDictionary<string, object>>();
                        if (des1.Count > 0)
                        {
                            var eId = Convert.ToInt64(param["employeeid"].ToString());

                            // The filter is cleared and then set on selectRequest, and the same
                            // expression builds the Select. This query passes its own @contactid
                            // parameter, while the later queries use Select.GetParameters().
                            selectRequest.Filter(null);

                            var exp = Exp.Eq("contactid", eId);

                            //query it.
                            var p1 = new List<Parameter>();
                            var p2 = new Parameter("@contactid", eId);
                            p1.Add(p2);

                            // Select list 

                            selectRequest.Filter(exp);
                            Select Select = new Select("galmeliocrm_contactaddress").Columns("contactaddressid").Where(exp);
                            string sql1 = Select.ToString();

                            // ExecuteScalarAsync yields the first column of the first row. When
                            // the employee has a stored address row, its id is copied into the
                            // first entry as a string before the entry is re-serialized with
                            // System.Text.Json.
                            var res = await dbContext.ExecuteScalarAsync<object>(GetConnection(selectRequest), sql1, InstructionType.Sql, p1);


                            if (res != null) { tt["contactaddressid"] = res.ToString(); }


                            custFields1.Add(tt);
                            param["Address"] = System.Text.Json.JsonSerializer.Serialize(custFields1);
                        }
                    }
                }

                var finalstr = "";
                if (empuserid != 0)
                {
                    //-----To generate Authentication------//
                    var designationgid = param.ContainsKey("designationid") ? Convert.ToInt64(param["designationid"].ToString()) : 0;
                    selectRequest.Filter(null);

                    var exp = Exp.Eq("designationid", designationgid);

                    selectRequest.Filter(exp);
                    Select Select = new Select("galmeliocrm_designations").Columns("defaultroles").Where(exp);
                    string sql123 = Select.ToString();

                    var res = await dbContext.ExecuteScalarAsync<object>(GetConnection(selectRequest), sql123, InstructionType.Sql, Select.GetParameters());
                    finalstr = (string)res;
                }
                // defaultroles holds pipe-separated role ids; for example, "3|7|" yields roles 3
                // and 7, and the empty trailing segment is skipped. A null, empty or "0" value
                // grants nothing.
                if (!string.IsNullOrEmpty(finalstr) && finalstr != "0")
                {
                    //---designation base Enabled Authentications=
                    for (int i = 0; i < finalstr.Split('|').Length; i++)
                    {

                        if (!string.IsNullOrEmpty(finalstr.Split('|')[i]))
                        {
                            selectRequest.Filter(null);
                            // A fresh dictionary for each role keeps the Add calls below from
                            // colliding across loop passes.
                            dynamic dy3 = new Dictionary<string, object>();
                            var exp = Exp.Eq("userid", empuserid);
                            exp &= Exp.Eq("roleid", (Convert.ToInt64(finalstr.Split('|')[i])));
                            selectRequest.Filter(exp);
                            Select Select = new Select("unibasepermissions_userroles").AllColumns().Where(exp);
                            string sql12 = Select.ToString();

                            // A null result means the user has no row for this role. Existing rows
                            // are left alone, so saving the same employee again does not duplicate
                            // roles.
                            var res3 = await dbContext.ExecuteScalarAsync<object>(GetConnection(selectRequest), sql12, InstructionType.Sql, Select.GetParameters());
                            if (res3 == null)
                            {
                                bool insert = true;
                                // The options mark an insert into an identity table keyed by
                                // userroleid, and the __Id 0 and __IsNewEntity entries in dy3 mark
                                // the same new-entity state on the row itself.
                                EntityOptions entityOptions = new EntityOptions()
                                {
                                    Id = 0,
                                    IsIdentity = true,
                                    IsNewEntity = insert,
                                    TableName = "unibasepermissions_userroles",
                                    PkColumn = "userroleid",
                                    IsExcludeFromAudit = false
                                };
                                dy3.Add("roleid", Convert.ToInt64(finalstr.Split('|')[i]));
                                dy3.Add("userid", empuserid);
                                dy3.Add("issysgenerated", false);
                                dy3.Add("__Id", 0);
                                dy3.Add("__IsNewEntity", insert);
                                dy3.Add("statusid", 0);



                                // _repository is not declared in this class. It is used with the
                                // request, the options and the role row to write it.
                                var result = await _repository.SaveAsync(request, entityOptions, dy3);

                            }
                        }
                    }
                }
                //----end Authentications=
            }

            // The uniqueness checks run only for new employees; existing records skip them. An
            // email of "" or "0" is not looked up.
            if (Convert.ToInt64(empuserid) == 0)
            {
                //-----Email Validation------//
                if (String.IsNullOrEmpty(email) != true && email != "0")
                {
                    var emailRes = await ContactManager.GetEmailAsync(selectRequest, email);
                    if (emailRes.Result != null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Email Already Exists");
                    }
                }
                //-----Mobile Validation------//
                if (!string.IsNullOrEmpty(param["phonenumber"].ToString()))
                {
                    var phone = param["phonenumber"].ToString();
                    var PhoneRes = await ContactManager.GetContactNumberAsync(selectRequest, phone);
                    if (PhoneRes.Result != null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Mobile Number Already Exists");
                    }

                }
            }
            #endregion
            // The success response carries the edited dictionary and passes defaultPKValue through
            // unchanged.
            var FormActionResponse = new FormActionResponse();
            FormActionResponse.Obj = param as ExpandoObject;
            FormActionResponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", FormActionResponse);
        }

        /// <summary>
        /// This overload forwards each field of the provider object to the main method in parameter
        /// order.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            return await ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }

        /// <summary>
        /// The only key in the list is Actions.Branch.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.Branch };
    }
}
